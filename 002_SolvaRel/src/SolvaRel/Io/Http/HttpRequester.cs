/*
 * Sends GET and POST requests through NDHttpRequest and turns the result into a Response for a
 * callback or a Task. Request checks the input and picks the method. Both method paths set
 * headers, body and timeouts, send, and in the completion callback build a Response from the
 * request object. Failures reach the caller as a Response with empty Content, and the error text
 * only goes to the log.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using HTTPModule;
using SolvaRel.Main;
using GarreLor;

namespace SolvaRel.Io.Http
{
    internal class HttpRequester : IHttpRequester
    {
        /// <summary>
        /// Given in seconds. SetTimeout applies both timeouts to each request.
        /// </summary>
        public int ConnectTimeout = 60;
        public int RequestTimeout { get; set; } = 60;

        public void Request(HttpRequest request, Action<Response> response)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (request.Address == null) throw new ArgumentNullException("Address");
            if (response == null) throw new ArgumentNullException(nameof(response));

            switch (request.Method)
            {
                case HttpMethod.Get:
                    Get(request, response);
                    break;
                case HttpMethod.Post:
                    Post(request, response);
                    break;
                default:
                    // Only Get and Post are handled, and any other method throws before anything
                    // is sent.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Completes with the response that Request hands to its callback, so it never faults once
        /// sent.
        /// </summary>
        public Task<Response> RequestAsync(HttpRequest request)
        {
            var completion = new TaskCompletionSource<Response>();
            Request(request, completion.SetResult);
            return completion.Task;
        }

        private void Get(HttpRequest request, Action<Response> response)
        {
            var httpRequest = new NDHttpRequest(request.Address, HTTPMethods.Get, true, false, (originalRequest, httpResponse) =>
            {
                // The Response is built from the request even when httpResponse is null. The null
                // case is only logged.
                if (httpResponse == null)
                {
                    MyDebug.Log("NDHttpResponse is null，uri: " + originalRequest.uri, LogType.Error);
                }
                response.Invoke(GetResponse(originalRequest));
            });
            ConfigHttpRequest(request, httpRequest);
            httpRequest.Send();
        }

        private void Post(HttpRequest request, Action<Response> response)
        {
            var httpRequest = new NDHttpRequest(request.Address, HTTPMethods.Post, false, false, (originalRequest, httpResponse) =>
            {
                if (httpResponse == null)
                {
                    MyDebug.Log("NDHttpRequest callback is null，uri: " + originalRequest.uri, LogType.Error);
                }
                response.Invoke(GetResponse(originalRequest));
            });
            ConfigHttpRequest(request, httpRequest);
            httpRequest.Send();
        }

        /// <summary>
        /// Status code and headers keep Response's defaults when there is no response. For repeated
        /// headers only the first value is kept. Because Headers ignores case, keys differing only
        /// in case overwrite each other.
        /// </summary>
        private static Response GetResponse(NDHttpRequest httpRequest)
        {
            var response = new Response
            {
                Address = httpRequest.CurrentUri,
                Content = GetResponseData(httpRequest, httpRequest.response)
            };
            var res = httpRequest.response;
            if (res == null) return response;
            // The numeric code is cast directly, so 404 becomes HttpStatusCode.NotFound.
            response.StatusCode = (HttpStatusCode)res.StatusCode;
            foreach (var header in res.Headers)
            {
                var values = header.Value;
                if (values.Count < 1) continue;
                response.Headers[header.Key] = values[0];
            }
            return response;
        }

        private void ConfigHttpRequest(HttpRequest request, NDHttpRequest httpRequest)
        {
            SetHeaders(request, httpRequest);
            SetPayload(request, httpRequest);
            SetTimeout(httpRequest);
        }

        private static void SetHeaders(HttpRequest request, NDHttpRequest httpRequest)
        {
            foreach (var header in request.Headers)
                httpRequest.SetHeader(header.Key, header.Value);
        }

        private static void SetPayload(HttpRequest request, NDHttpRequest httpRequest)
        {
            // A null payload leaves RawData unset.
            if (request.Payload != null) httpRequest.RawData = request.Payload;
        }

        private void SetTimeout(NDHttpRequest httpRequest)
        {
            httpRequest.ConnectTimeOut = TimeSpan.FromSeconds(ConnectTimeout);
            httpRequest.TimeOut = TimeSpan.FromSeconds(RequestTimeout);
        }

        private static string GetResponseData(NDHttpRequest request, NDHttpResponse response)
        {
            // Content is read only when HttpError finds no error, so a failed request yields empty
            // Content instead of an error body.
            return string.IsNullOrEmpty(HttpError(request)) ? response.DataAsText : string.Empty;
        }

        /// <summary>
        /// There are three cases. No response gives the exception message or generic text, a
        /// non-success status gives the code and message, and success gives an empty string. The
        /// URL is appended to any error.
        /// </summary>
        private static string HttpError(NDHttpRequest request)
        {
            var error = string.Empty;
            if (request.response == null)
            {
                if (request.Exception != null)
                    error = request.Exception.Message + ", url:" + request.CurrentUri;
                else
                    error = "service error, url:" + request.CurrentUri;
            }
            else if (!request.response.IsSuccess)
            {
                error = "error code :" + request.response.StatusCode + ", message : " + request.response.Message + ", url:" + request.CurrentUri;
            }

            if (!string.IsNullOrEmpty(error))
            {
                MyDebug.Log("HttpError!!! , Msg:" + error, LogType.Error);
            }

            return error;
        }
    }
}
