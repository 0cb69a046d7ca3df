/*
 * Gives static access to Unity coroutines: the first call creates a GameObject with this
 * component, kept across scene loads, and later calls reuse it.
 */
using System.Collections;
using UnityEngine;

namespace SolvaRel.Common
{
    class CoroutineCenter: MonoBehaviour
    {
        private static MonoBehaviour Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                _instance = new GameObject(nameof(CoroutineCenter)).AddComponent<CoroutineCenter>();
                return _instance;
            }
        }

        private static CoroutineCenter _instance;

        private void Awake() { DontDestroyOnLoad(gameObject); }

        /// <summary>
        /// Instance is typed MonoBehaviour, so this binds to the inherited instance method, not to
        /// this static wrapper.
        /// </summary>
        public static Coroutine StartCoroutine(IEnumerator routine) { return Instance.StartCoroutine(routine); }
        public static void StopCoroutine(Coroutine routine) { Instance.StopCoroutine(routine); }
        public static void StopAllCoroutines () { Instance.StopAllCoroutines(); }
    }
}
