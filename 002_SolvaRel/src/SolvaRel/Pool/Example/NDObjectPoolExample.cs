/*
 * Unity component that demonstrates NDObjectPool. Awake builds a capsule template and a pool whose
 * get callback activates an object and starts a coroutine that returns it to the pool after a
 * delay. OnGUI shows the count of inactive objects and takes a batch from the pool on each button
 * press.
 */
using System;
using UnityEngine;

namespace SolvaRel.Pool.Example
{
    class NDObjectPoolExample : MonoBehaviour
    {
        private class PooledObject : MonoBehaviour
        {
            public INDObjectPool<PooledObject> Pool;

            public System.Collections.IEnumerator WaitToReclaim(float time)
            {
                yield return new WaitForSeconds(time);
                this.Pool.Reclaim(this);
            }
        }

        INDObjectPool<PooledObject> _pool;
        PooledObject _prefab;

        void Awake()
        {
            // The created primitive stays in the scene as the template, and pooled objects are
            // clones made by Instantiate.
            var go = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            _prefab = go.AddComponent<PooledObject>();

            _pool = new NDObjectPool<PooledObject>(
                createFunc: () => Instantiate(_prefab),
                actionOnGet: (obj) => {
                    obj.gameObject.SetActive(true);
                    // The pool reference is set on every get, so the coroutine can hand the object
                    // back.
                    obj.Pool = _pool;
                    // With int arguments Random.Range excludes the upper bound, so Range(1, 2)
                    // always gives 1 and each object is reclaimed after one second.
                    obj.StartCoroutine(obj.WaitToReclaim(UnityEngine.Random.Range(1, 2)));
                },
                actionOnRelease: (obj) => obj.gameObject.SetActive(false),
                actionOnDestroy: (obj) => Destroy(obj.gameObject),
                collectionCheck: true, defaultCapacity: 10, maxSize: 10000);
        }

        void OnGUI()
        {
            GUILayout.Label($"Pool size: {_pool.CountInactive}");
            if (GUILayout.Button("Create"))
            {
                // The integer Range gives 1 to 9 objects per press, each placed at a random point
                // within 10 units of the origin.
                var createCount = UnityEngine.Random.Range(1, 10);
                for (var i = 0; i < createCount; i++)
                {
                    var po = _pool.Get();
                    po.transform.position = UnityEngine.Random.insideUnitSphere * 10f;
                }
            }
        }
    }
}
