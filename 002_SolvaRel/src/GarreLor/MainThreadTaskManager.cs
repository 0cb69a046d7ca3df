/*
 * Queues delegates from any thread and runs them one at a time whenever UpdateWork is called on
 * the Unity main thread. AddTask and the dequeue step share one lock, so producers and the
 * consumer may run on different threads. An optional wake-up hook fires after each enqueue, and an
 * optional sleep hook fires when an update finds the queue empty.
 */
using System.Collections.Generic;

namespace GarreLor
{
    /// <summary>
    /// Unity主线程任务处理
    /// </summary>
    public class MainThreadTaskManager
    {
        private static MainThreadTaskManager m_Instance;
        public static MainThreadTaskManager Instance
        {
            get
            {
                // Created lazily on first access, without a lock.
                if (m_Instance == null)
                {
                    m_Instance = new MainThreadTaskManager();
                }
                return m_Instance;
            }
        }
        public delegate void ControllMainUpdate();
        private ControllMainUpdate WakeUpUpdate;
        private ControllMainUpdate SleepUpdate;

        private Queue<IEditorTask> m_TaskQueue;//主线程回调队列
        private object m_TaskQueueLock;
        /// <summary>
        /// 构造
        /// </summary>
        public MainThreadTaskManager()
        {
            m_TaskQueue = new Queue<IEditorTask>();
            m_TaskQueueLock = new object();
        }

        /// <summary>
        /// 添加主线程回调任务
        /// </summary>
        public void AddTask(EditorTask.DoEditorTask task)
        {
            lock (m_TaskQueueLock)
            {
                m_TaskQueue.Enqueue(new EditorTask(task));

            }

            // Invoked after the lock is released, once per added task.
            if (WakeUpUpdate != null)
            {
                WakeUpUpdate();
            }
        }

        /// <summary>
        /// 从队列取出任务
        /// </summary>
        private IEditorTask PushTask()
        {
            IEditorTask task = null;
            lock (m_TaskQueueLock)
            {
                if (m_TaskQueue.Count != 0)
                {
                    task = m_TaskQueue.Dequeue();
                }
            }

            return task;
        }

        /// <summary>
        /// Runs at most one task per call. An empty queue triggers SleepUpdate instead.
        /// </summary>
        private void DoTask()
        {
            IEditorTask task = PushTask();
            if (task == null)
            {
                if (SleepUpdate != null)
                {
                    SleepUpdate();
                }
            }
            else
            {
                task.DoTask();
            }
        }

        public void UpdateWork()
        {
            // Always works on the shared Instance queue, whichever object this method is called
            // on.
            Instance.DoTask();
        }
    }
}
