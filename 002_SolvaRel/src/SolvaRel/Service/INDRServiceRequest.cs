using System;
using Cysharp.Threading.Tasks;

namespace SolvaRel.Service
{
    /// <summary>
    /// Service request layer that turns HTTP responses into typed objects.
    /// </summary>
    internal interface INDRServiceRequest
    {
        /// <summary>
        /// 请求超时时间
        /// </summary>
        int RequestTimeout { get; set; }

        /// <summary>
        /// <para>服务请求</para>
        /// <para>Automatic object 自动识别返回类型</para>
        /// </summary>
        /// <param name="request">NDRequest</param>
        /// <param name="response">response callback, T is automatic object type</param>
        void Request<T>(Io.Http.HttpRequest request, Action<T> response) where T : class;

        /// <summary>
        /// <para>服务请求</para>
        /// <para>Automatic object 自动识别返回类型</para>
        /// </summary>
        /// <param name="request">NDRequest</param>
        UniTask<T> RequestAsync<T>(Io.Http.HttpRequest request) where T : class;
    }
}
