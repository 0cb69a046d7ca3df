/*
 * Registers the first instance of T to run Awake as a static singleton but never creates one, so
 * Instance returns null with a warning until a T component has woken. Later instances log an error
 * but stay alive, and destroying the registered one clears the slot.
 */
using UnityEngine;

namespace nd
{
    public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    Debug.LogWarningFormat("Instance NOT valid：{0}", typeof(T));
                }

                return s_instance;
            }
        }

        public static bool IsValid
        {
            get { return (s_instance != null); }
        }

        protected virtual void Awake()
        {
            if (s_instance != null)
            {
                Debug.LogErrorFormat(
                    "Trying to instantiate a second instance of singleton class {0}", GetType().Name);
            }
            else
            {
                // The cast holds because T is declared as a subclass of MonoSingleton<T>, so this
                // object is a T in a correctly declared subclass.
                s_instance = (T)this;
            }
        }

        protected virtual void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }
    }
}
