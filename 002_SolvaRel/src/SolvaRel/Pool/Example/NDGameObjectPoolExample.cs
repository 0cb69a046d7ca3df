/*
 * Demonstrates the GameObject pool in Unity. Awake turns an inactive cube into the prefab and
 * builds a pool capped at 10. Each Create click in OnGUI takes 1 to 9 cubes from the pool and
 * scatters them within 10 units of the origin. Every cube then hands itself back through a timed
 * coroutine.
 */
using UnityEngine;

namespace SolvaRel.Pool.Example
{
    internal class NDGameObjectPoolExample : MonoBehaviour
    {
        private CubePool _pool;
        private CubeObject _prefab;

        private void Awake()
        {
            var obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
            obj.SetActive(false);
            _prefab = obj.AddComponent<CubeObject>();
            _pool = new CubePool(_prefab, 10);
        }

        private void OnGUI()
        {
            GUILayout.Label("Pool size: " + _pool.CountInactive);
            if (!GUILayout.Button("Create")) return;
            var count = UnityEngine.Random.Range(1, 10);
            for (var i = 0; i < count; i++)
            {
                var obj = _pool.Get();
                obj.transform.position = UnityEngine.Random.insideUnitSphere * 10;
            }
        }

        private class CubePool : NDGameObjectPool<CubeObject>
        {
            public CubePool(CubeObject prefab, int maxSize) : base(prefab, maxSize)
            {
            }

            protected override void OnGet(CubeObject obj)
            {
                base.OnGet(obj);
                obj.pool = this;
                // base.OnGet must run first because it activates the GameObject, and Unity starts
                // no coroutine on an inactive one. The int overload of Random.Range excludes its
                // maximum, so the wait is one second.
                obj.StartCoroutine(obj.WaitToReclaim(UnityEngine.Random.Range(1, 2)));
            }
        }

        private class CubeObject : MonoBehaviour
        {
            public CubePool pool;

            public System.Collections.IEnumerator WaitToReclaim(float time)
            {
                yield return new WaitForSeconds(time);
                pool.Reclaim(this);
            }
        }
    }
}
