/*
 * Result wrapper whose GetScene returns a Scene that is already held in its public data field.
 */
using UnityEngine.SceneManagement;

namespace GarreLor
{
    class CacheSceneLoaderData : ResLoaderData
    {
        public Scene data;

        public override Scene GetScene()
        {
            return data;
        }
    }
}
