// Stand-in for the Unity engine (not the engine): AsyncOperation, which a coroutine can yield.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;
        private volatile bool m_IsDone;

        public virtual bool isDone => m_IsDone;

        public virtual float progress { get; internal set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                    value(this);
                else
                    m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        /// <summary>Marks the operation done and raises completed on the main thread.</summary>
        internal void SetDone()
        {
            progress = 1f;
            m_IsDone = true;
            StandIn.Player.Post(() =>
            {
                var handler = m_Completed;
                m_Completed = null;
                handler?.Invoke(this);
            });
        }
    }
}
