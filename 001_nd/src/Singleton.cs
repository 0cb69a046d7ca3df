/*
 * Lazily creates one T per closed generic type on the first read of Instance, using double-checked
 * locking so that concurrent first reads construct only one object. T needs a public parameterless
 * constructor, so new T() remains callable elsewhere despite the protected constructor, and T need
 * not derive from Singleton<T>.
 */
namespace nd
{
    /// <summary>
    /// 非Mono单例基类。
    /// 注意非MonoBehaviour单例需要显式地初始化，方法是在合适的地方调用Instance属性。
    /// </summary>
    /// <typeparam name="T">单例类。</typeparam>
    public class Singleton<T> where T : new()
    {
        protected Singleton()
        {
        }

        public static T Instance
        {
            get
            {
                if (null == s_instance)
                {
                    lock (s_synchObj)
                    {
                        if (null == s_instance)
                            s_instance = new T();
                    }
                }
                return s_instance;
            }
        }

        private static T s_instance = default(T);

        private static readonly object s_synchObj = new object();
    }
}
