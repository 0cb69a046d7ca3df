/*
 * Sends HTTP requests through an IHttpRequester and turns each response body into a typed result.
 * The callback method Request and the awaitable RequestAsync both pass the response address and
 * text to OnResponse. OnResponse stores the raw text in the static LastHttpResponse and returns it
 * unchanged when a string is asked for. Otherwise it parses the text as JSON and runs the
 * IResponseSerializeCallback hook on the result.
 */
using System;
using Cysharp.Threading.Tasks;
using SolvaRel.Io.Http;
using SolvaRel.Main;

namespace SolvaRel.Service
{
    internal class QUANONEXServiceRequest: INDRServiceRequest
    {
        private readonly IHttpRequester _httpRequester;

        public QUANONEXServiceRequest(IContext context)
        {
            _httpRequester = context.GetService<IHttpRequester>();
        }

        internal QUANONEXServiceRequest(IHttpRequester requester)
        {
            _httpRequester = requester;
        }
        
        public int RequestTimeout
        {
            set => _httpRequester.RequestTimeout = value;
            get => _httpRequester.RequestTimeout;
        }
        
        /// <summary>
        /// Static, so it holds the body of the latest response from any instance; each OnResponse
        /// call overwrites it before parsing begins.
        /// </summary>
        internal static string LastHttpResponse { get; private set; } = string.Empty;
        
        public void Request<T>(HttpRequest request, Action<T> response) where T : class
        {
            _httpRequester.Request(request, r =>
            {
                var content = OnResponse<T>(r.Address, r.Content);
                response(content);
            });
        }

        public async UniTask<T> RequestAsync<T>(HttpRequest request) where T : class
        {
            var response = await _httpRequester.RequestAsync(request);
            return OnResponse<T>(response.Address, response.Content);
        }

        private static T OnResponse<T>(Uri uri, string data) where T : class
        {
            LastHttpResponse = data;

            if (typeof(T) == typeof(string))
            {
                return (T) Convert.ChangeType(data, typeof(T));
            }

            try
            {
                var returnVal = Json.JsonUtility.FromJson<T>(data);
                
                // Lets response types such as VelnoTixMeta build their derived data once parsing
                // is done.
                if (returnVal is IResponseSerializeCallback callback)
                {
                    callback.OnDeserialized();
                }
                
                return returnVal;
            }
            catch (Exception ex)
            {
                GarreLor.MyDebug.Log($"json reader {ex.Message}url :{uri.AbsoluteUri}, json Text: [[[{data}]]]",
                    GarreLor.LogType.Error);
            }

            // Reached only when parsing throws; because T is constrained to a class, the caller
            // gets null after the error is logged.
            return default;
        }
    }
}
