/*
 * Keeps a registry of daemon components and ties each one's lifetime to a SolvaRel instance: when
 * the component is destroyed it removes itself from the registry and unloads the attached
 * Resources.
 */
using System.Linq;
using UnityEngine;

namespace SolvaRel.Daemon
{
    // used to connect to a daemon script in case of user stop playing in editor causing memory leak.
    [ExecuteInEditMode]
    class SolvaRelDaemon : MonoBehaviour
    {
        public SolvaRel Resources { get; set; }

        private void Awake()
        {
            SolvaRelDaemons.Register(this);
            // In play mode the object survives scene loads and is hidden from the hierarchy; in
            // edit mode HideAndDontSave also keeps it out of saved scenes.
            if (Application.isPlaying)
            {
                DontDestroyOnLoad(gameObject);
                gameObject.hideFlags = HideFlags.HideInHierarchy;
            }
            else
            {
                gameObject.hideFlags = HideFlags.HideAndDontSave;
            }
        }

        private void OnDestroy()
        {
            SolvaRelDaemons.DeRegister(this);
            Resources?.UnLoad();
        }
    }

    static class SolvaRelDaemons
    {
        /// <summary>
        /// ToList returns a snapshot, so callers can iterate while daemons register or deregister.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<SolvaRelDaemon> Daemons => ResourcesDaemons.ToList();

        private static readonly System.Collections.Generic.List<SolvaRelDaemon> ResourcesDaemons = new System.Collections.Generic.List<SolvaRelDaemon>();

        public static void Register(SolvaRelDaemon daemon)
        {
            ResourcesDaemons.Add(daemon);
        }

        public static void DeRegister(SolvaRelDaemon daemon)
        {
            ResourcesDaemons.Remove(daemon);
        }
    }
}
