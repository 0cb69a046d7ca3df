/*
 * A request exposes IsDone and a send method. The center's Request takes one request and returns a
 * UniTask, with RequestMaxCount as its limit on requests.
 */
using Cysharp.Threading.Tasks;

namespace SolvaRel.Io.Request
{
    internal interface IRequest
    {
        bool IsDone { get; }
        UniTask SendRequestAsync();
    }

    internal interface IRequestCenter
    {
        /// <summary>
        /// 请求中心请求上限数量,超过该数量，则请求队列等待 
        /// </summary>
        int RequestMaxCount { get; set; }

        UniTask Request(IRequest request);
    }
}
