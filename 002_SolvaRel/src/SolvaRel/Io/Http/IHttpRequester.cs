/*
 * Declares HTTP sending in two forms, the callback-based Request and the Task-returning
 * RequestAsync, both taking an HttpRequest and yielding a Response; HttpMethod is stored as a
 * byte.
 */
using System;
using System.Threading.Tasks;

namespace SolvaRel.Io.Http
{
    internal enum HttpMethod : byte
    {
        Get = 0,
        Post = 1
    }

    internal interface IHttpRequester
    {
        /// <summary>
        /// 请求的超时时间
        /// </summary>
        int RequestTimeout { get; set; }

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="request">请求体</param>
        /// <param name="response">回调响应体</param>
        void Request(HttpRequest request, Action<Response> response);

        Task<Response> RequestAsync(HttpRequest request);
    }
}
