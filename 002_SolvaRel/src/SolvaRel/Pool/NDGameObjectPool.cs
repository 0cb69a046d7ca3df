using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SolvaRel.Pool
{
    public class NDGameObjectPool<T> : INDObjectPool<T> where T : MonoBehaviour
    {
        private Scene _scene;
        private const string PoolSceneName = "GameObject Pool";

        private readonly NDObjectPool<T> _objectPool;

        /// <summary>
        /// Creates and initializes a new instance of the GameObjectPool.
        /// </summary>
        /// <param name="prefab">Prefab for this object pool.</param>
        /// <param name="maxSize">Maximum size of the pool</param>
        public NDGameObjectPool(T prefab, int maxSize)
            : this(prefab, true, maxSize)
        {
        }

        /// <summary>
        /// Creates and initializes a new instance of the GameObjectPool.
        /// </summary>
        /// <param name="prefab">Prefab for this object pool.</param>
        /// <param name="collectionCheck">Will add a check for confirm objects aren't added into the pool twice.</param>
        /// <param name="maxSize">Maximum size of the pool</param>
        public NDGameObjectPool(T prefab, bool collectionCheck = true, int maxSize = 100)
            : this(prefab, collectionCheck, 10, maxSize)
        {
        }

        /// <summary>
        /// Creates and initializes a new instance of the GameObjectPool.
        /// </summary>
        /// <param name="prefab">Prefab for this object pool.</param>
        /// <param name="collectionCheck">Will add a check for confirm objects aren't added into the pool twice.</param>
        /// <param name="defaultCapacity">Initial size of the pool.</param>
        /// <param name="maxSize">Maximum size of the pool</param>
        public NDGameObjectPool(T prefab, bool collectionCheck, int defaultCapacity, int maxSize)
        {
            // Unity's == also treats a destroyed prefab as null.
            if (prefab == null) throw new ArgumentNullException(nameof(prefab));
            _objectPool = new NDObjectPool<T>(
                () => Create(prefab),
                OnGet,
                OnReclaim,
                OnDestroy,
                collectionCheck,
                defaultCapacity,
                maxSize);
        }

        public int CountInactive => _objectPool.CountInactive;

        public T Get()
        {
            return _objectPool.Get();
        }


        public void Reclaim(T element)
        {
            _objectPool.Reclaim(element);
        }

        public void Clear()
        {
            _objectPool.Clear();
        }

        protected virtual void OnGet(T obj)
        {
            // The null checks cover objects Unity has already destroyed, which compare equal to
            // null.
            if (obj != null) obj.gameObject.SetActive(true);
        }

        protected virtual void OnReclaim(T obj)
        {
            if (obj != null) obj.gameObject.SetActive(false);
        }

        protected virtual void OnDestroy(T obj)
        {
            // Destroys the whole GameObject, not just the component.
            if (obj != null) UnityEngine.Object.Destroy(obj.gameObject);
        }

        private T Create(T prefab)
        {
            InitializePoolScene();
            // Instantiate without a parent gives a root object, which MoveGameObjectToScene
            // requires.
            var obj = UnityEngine.Object.Instantiate(prefab);
            // Pooled objects live in their own scene, apart from the scenes the game loads and
            // unloads.
            SceneManager.MoveGameObjectToScene(obj.gameObject, _scene);
            return obj;
        }

        /// <summary>
        /// Intializes the scene that holds our pool of objects,
        /// if it has not already been set up.
        /// </summary>
        private void InitializePoolScene()
        {
            // The scene is created lazily on the first Create, and only once while it stays
            // loaded.
            if (_scene.isLoaded) return;
            // Reuses any existing pool scene: another pool's, or in the editor with domain reload
            // disabled, this one's from before.
            _scene = SceneManager.GetSceneByName(PoolSceneName);
            // CreateScene throws when a scene with that name already exists, hence the lookup
            // first.
            if (!_scene.isLoaded) _scene = SceneManager.CreateScene(PoolSceneName);
        }
    }
}
