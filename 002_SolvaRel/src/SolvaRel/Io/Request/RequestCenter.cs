using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace SolvaRel.Io.Request
{
    /// <summary>
    /// Runs requests in the order they come, at most RequestMaxCount at a time.
    /// </summary>
    internal class RequestCenter : IRequestCenter
    {
        private const int DefaultRequestMaxCount = 16;
        private readonly List<IRequest> _waitingQueue = new List<IRequest>();
        private int _runningCount;

        public int RequestMaxCount { get; set; } = DefaultRequestMaxCount;

        public async UniTask Request(IRequest request)
        {
            _waitingQueue.Add(request);
            // Waits until it is first in the queue and a slot is free.
            await UniTask.WaitUntil(() => _waitingQueue[0] == request && _runningCount < RequestMaxCount);
            _waitingQueue.RemoveAt(0);
            _runningCount++;
            try
            {
                await request.SendRequestAsync();
            }
            finally
            {
                _runningCount--;
            }
        }
    }
}
