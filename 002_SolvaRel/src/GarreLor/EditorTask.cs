/*
 * Wraps a parameterless delegate as an IEditorTask, so it can wait in MainThreadTaskManager's
 * queue and run later.
 */
namespace GarreLor
{
    /// <summary>
    /// 编辑器回调处理代理
    /// </summary>
    public class EditorTask : IEditorTask
    {
        /// <summary>
        /// 编辑器回调代理
        /// </summary>
        public delegate void DoEditorTask();
        private DoEditorTask m_DoEditorTask;
        /// <summary>
        /// 构造
        /// </summary>
        public EditorTask(DoEditorTask doEditorTask)
        {
            m_DoEditorTask = doEditorTask;
        }

        /// <summary>
        /// 执行任务
        /// </summary>
        public void DoTask()
        {
            // A null delegate makes DoTask a no-op.
            if (m_DoEditorTask != null)
            {
                m_DoEditorTask();
            }
        }
    }
}
