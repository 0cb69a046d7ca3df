// Stand-in for UniTask (not the real library): awaiting Unity's async operations and coroutines, and
// running a UniTask as a coroutine. An operation is checked once a frame on the player loop; a web
// request that ends in an HTTP or network error does not throw: the caller reads isHttpError.
using System;
using System.Collections;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) =>
            new UniTask(PlayerLoop.Until(() => asyncOperation.isDone, true)).GetAwaiter();

        public static UniTask<AssetBundle>.Awaiter GetAwaiter(this AssetBundleCreateRequest asyncOperation) =>
            new UniTask<AssetBundle>(PlayerLoop.Until(() => asyncOperation.isDone, () => asyncOperation.assetBundle, true)).GetAwaiter();

        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation) =>
            asyncOperation.ToUniTask().GetAwaiter();

        /// <summary>Waits for the request, reporting its progress each frame. When the token is cancelled
        /// first, the request is aborted and the task ends in OperationCanceledException.</summary>
        public static UniTask<UnityWebRequest> ToUniTask(this UnityWebRequestAsyncOperation asyncOperation,
            IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return new UniTask<UnityWebRequest>(PlayerLoop.Until(() => asyncOperation.isDone, () => asyncOperation.webRequest, false,
                progress == null ? (Action)null : () => progress.Report(asyncOperation.progress),
                cancellationToken, () => asyncOperation.webRequest.Abort()));
        }

        /// <summary>Runs the enumerator as a coroutine; the await ends when it has finished (an exception
        /// in it is logged by the coroutine runner, as in Unity).</summary>
        public static UniTask.Awaiter GetAwaiter(this IEnumerator enumerator)
        {
            var routine = CoroutineRunner.Instance.StartCoroutine(enumerator);
            var finished = false;
            CoroutineRunner.Instance.StartCoroutine(WaitFor(routine, () => finished = true));
            return new UniTask(PlayerLoop.Until(() => finished, true)).GetAwaiter();
        }

        private static IEnumerator WaitFor(Coroutine routine, Action onFinished)
        {
            yield return routine;
            onFinished();
        }

        /// <summary>A coroutine that waits, a frame at a time, for the task to end, then gives its exception if any.</summary>
        public static IEnumerator ToCoroutine(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            while (!awaiter.IsCompleted)
                yield return null;
            awaiter.GetResult();
        }

        /// <summary>The hidden object whose behaviour runs awaited coroutines.</summary>
        private sealed class CoroutineRunner : MonoBehaviour
        {
            private static CoroutineRunner s_Instance;

            internal static CoroutineRunner Instance
            {
                get
                {
                    if (s_Instance == null)
                    {
                        var go = new GameObject("UniTask CoroutineRunner") { hideFlags = HideFlags.HideAndDontSave };
                        DontDestroyOnLoad(go);
                        s_Instance = go.AddComponent<CoroutineRunner>();
                    }
                    return s_Instance;
                }
            }
        }
    }
}
