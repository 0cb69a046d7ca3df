// Stand-in for UniTask (not the real library): its player loop. Waiters hang on the Unity stand-in's
// Player.FrameUpdate, which the player raises once a frame on the main thread; each waiter is checked
// there until it is finished, and its task then completes on the main thread.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Only Update: the stand-in's player loop has one point where waiters are checked.</summary>
    public enum PlayerLoopTiming
    {
        Update
    }

    internal static class PlayerLoop
    {
        private static readonly List<Func<bool>> s_Waiters = new List<Func<bool>>();

        static PlayerLoop()
        {
            Player.FrameUpdate += Run;
        }

        private static void Run()
        {
            Func<bool>[] waiters;
            lock (s_Waiters)
                waiters = s_Waiters.ToArray();
            foreach (var waiter in waiters)
                if (waiter())
                    lock (s_Waiters)
                        s_Waiters.Remove(waiter);
        }

        /// <summary>A task that ends with result() in the first frame where done() holds (at once when
        /// checkNow and it holds already). While it waits, eachFrame runs every frame; when the token is
        /// cancelled first, onCancel runs and the task is cancelled.</summary>
        internal static Task<T> Until<T>(Func<bool> done, Func<T> result, bool checkNow = false,
            Action eachFrame = null, CancellationToken cancellation = default, Action onCancel = null)
        {
            if (checkNow && done())
                return Task.FromResult(result());
            var source = new TaskCompletionSource<T>();
            lock (s_Waiters)
                s_Waiters.Add(() =>
                {
                    try
                    {
                        if (done())
                            source.TrySetResult(result());
                        else if (cancellation.IsCancellationRequested)
                        {
                            onCancel?.Invoke();
                            source.TrySetCanceled(cancellation);
                        }
                        else
                        {
                            eachFrame?.Invoke();
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        source.TrySetException(e);
                    }
                    return true;
                });
            return source.Task;
        }

        internal static Task Until(Func<bool> done, bool checkNow = false) => Until(done, () => true, checkNow);
    }
}
