// Stand-in for the Unity engine (not the engine): GameObject, Component and Transform.
// A GameObject holds its components; the stand-in's player runs their messages. A new GameObject
// belongs to the active scene; an asset (a prefab in a bundle or in Resources) belongs to none.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each GameObject's components in a list that starts with its Transform, registers
    /// objects made in a scene with the player, and destroys children before its own components.
    /// </summary>
    public class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal int m_Scene;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            AddComponent<Transform>();
            if (!inScene)
                return;
            m_Scene = SceneManagement.SceneManager.ActiveHandle;
            Player.Register(this);
        }

        /// <summary>A GameObject named after the primitive; nothing is rendered, so it has no mesh.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());

        public Transform transform => (Transform)m_Components[0];

        internal bool activeSelf { get; private set; } = true;

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Deactivating stops the coroutines of the behaviours below, as in Unity.</summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (!value)
                foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>())
                    Player.StopCoroutines(behaviour);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_GameObject = this;
            component.name = name;
            m_Components.Add(component);
            if (component is MonoBehaviour behaviour)
                Player.Awake(behaviour);
            return component;
        }

        internal T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

        internal T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>();

        /// <summary>A copy of this object, its components and its children, in the active scene.</summary>
        internal override Object CloneInternal() => Clone(name + "(Clone)", null);

        private GameObject Clone(string cloneName, Transform parent)
        {
            var clone = new GameObject(cloneName) { activeSelf = activeSelf, hideFlags = hideFlags };
            clone.transform.position = transform.position;
            clone.transform.parent = parent;
            foreach (var component in m_Components.Skip(1))
            {
                var copy = (Component)component.CloneFields();
                copy.m_GameObject = clone;
                copy.name = cloneName;
                clone.m_Components.Add(copy);
                if (copy is MonoBehaviour behaviour)
                    Player.Awake(behaviour);
            }
            foreach (var child in transform.m_Children)
                child.gameObject.Clone(child.gameObject.name, clone.transform);
            return clone;
        }

        internal override void OnDestroyInternal()
        {
            var t = transform;
            foreach (var child in t.m_Children.ToArray())
                Destroy(child.gameObject);
            foreach (var component in m_Components.ToArray())
                component.OnDestroyInternal();
            t.parent = null;
            base.OnDestroyInternal();
            Player.Unregister(this);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject.transform;

        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();

        /// <summary>Instantiating a component copies its whole GameObject and gives the copy's component.</summary>
        internal override Object CloneInternal()
        {
            var clone = (GameObject)Instantiate(m_GameObject);
            return clone.m_Components[m_GameObject.m_Components.IndexOf(this)];
        }

        internal override void OnDestroyInternal()
        {
            if (m_Destroyed)
                return;
            if (this is MonoBehaviour behaviour)
                Player.Destroy(behaviour);
            base.OnDestroyInternal();
            m_GameObject.m_Components.Remove(this);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Transform m_Parent;

        internal Transform parent
        {
            get => m_Parent;
            set => SetParent(value);
        }

        /// <summary>
        /// A plain stored value in this stub: unlike Unity, setting it moves no children, and a
        /// child's value does not follow its parent.
        /// </summary>
        public Vector3 position { get; set; }

        public void SetParent(Transform p)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
        }

        internal new T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>(gameObject.GetComponents<T>());
            foreach (var child in m_Children)
                list.AddRange(child.GetComponentsInChildren<T>());
            return list.ToArray();
        }
    }

    public enum PrimitiveType
    {
        Capsule,
        Cube
    }
}
