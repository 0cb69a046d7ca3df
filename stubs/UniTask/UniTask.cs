// Stand-in for UniTask (not the real library): UniTask, UniTask<T> and UniTaskVoid as awaitable
// return types of async methods, over System.Threading.Tasks. An await resumes on the context it was
// started on: on the player's main thread for code that runs there. The waits (Delay, DelayFrame,
// WaitUntil) are checked once a frame by the player loop (PlayerLoop.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum DelayType
    {
        /// <summary>Time as the frames see it; there is no time scale here, so it is the real time too.</summary>
        DeltaTime,
        Realtime
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task m_Task;

        internal UniTask(Task task)
        {
            m_Task = task;
        }

        /// <summary>The task under it; default(UniTask) is a completed one.</summary>
        internal Task AsTask() => m_Task ?? Task.CompletedTask;

        public Awaiter GetAwaiter() => new Awaiter(AsTask());

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly TaskAwaiter m_Awaiter;

            internal Awaiter(Task task)
            {
                m_Awaiter = task.GetAwaiter();
            }

            public bool IsCompleted => m_Awaiter.IsCompleted;

            public void GetResult() => m_Awaiter.GetResult();

            public void OnCompleted(Action continuation) => m_Awaiter.OnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation) => m_Awaiter.UnsafeOnCompleted(continuation);
        }

        public static UniTask CompletedTask => default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(Task.FromResult(value));

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) => new UniTask<T[]>(Task.WhenAll(tasks.Select(t => t.AsTask())));

        /// <summary>Ends in the first frame after the time has passed.</summary>
        public static UniTask Delay(int millisecondsDelay, DelayType delayType = DelayType.DeltaTime)
        {
            var end = Time.realtimeSinceStartup + millisecondsDelay / 1000f;
            return new UniTask(PlayerLoop.Until(() => Time.realtimeSinceStartup >= end));
        }

        /// <summary>Ends after the player has run that many frames.</summary>
        public static UniTask DelayFrame(int delayFrameCount)
        {
            var frames = 0;
            return new UniTask(PlayerLoop.Until(() => ++frames >= delayFrameCount, delayFrameCount <= 0));
        }

        /// <summary>Ends in the first frame in which the predicate holds; it is checked once a frame.</summary>
        public static UniTask WaitUntil(Func<bool> predicate) => new UniTask(PlayerLoop.Until(predicate));

        /// <summary>Runs the async function and leaves it to finish on its own.</summary>
        public static void Void(Func<UniTaskVoid> asyncAction) => asyncAction();
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> m_Task;

        internal UniTask(Task<T> task)
        {
            m_Task = task;
        }

        internal Task<T> AsTask() => m_Task ?? Task.FromResult(default(T));

        public Awaiter GetAwaiter() => new Awaiter(AsTask());

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly TaskAwaiter<T> m_Awaiter;

            internal Awaiter(Task<T> task)
            {
                m_Awaiter = task.GetAwaiter();
            }

            public bool IsCompleted => m_Awaiter.IsCompleted;

            public T GetResult() => m_Awaiter.GetResult();

            public void OnCompleted(Action continuation) => m_Awaiter.OnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation) => m_Awaiter.UnsafeOnCompleted(continuation);
        }
    }

    /// <summary>The return type of a fire-and-forget async method; its exception is logged.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
    }
}
