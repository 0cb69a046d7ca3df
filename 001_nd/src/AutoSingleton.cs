/*
 * Lazily creates a Unity component singleton: reading Instance when none exists builds a
 * GameObject named after T and adds T to it. A second instance logs an error but stays alive, and
 * destroying the registered one clears the slot, so the next Instance read creates another.
 */
using UnityEngine;

namespace nd
{
    public class AutoSingleton<T> : MonoBehaviour
        where T : AutoSingleton<T>
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    GameObject go = new GameObject(typeof(T).ToString());
                    // AddComponent runs Awake at once, which already stores this instance, so this
                    // assignment stores the same object.
                    s_instance = go.AddComponent<T>();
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
