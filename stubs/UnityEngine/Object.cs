// Stand-in for the Unity engine (not the engine): UnityEngine.Object, with Unity's null rules
// (a destroyed object compares equal to null) and Destroy/Instantiate/DontDestroyOnLoad.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextId;
        private readonly int m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextId);
        internal bool m_Destroyed;
        internal bool m_DontDestroyOnLoad;

        public virtual string name { get; internal set; }
        public HideFlags hideFlags { get; set; }

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => m_InstanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// Unity only marks the object and destroys it after the current frame's update loop, so it
        /// stays non-null until then. This stub destroys it at once, so it equals null right after
        /// the call.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
                return;
            obj.OnDestroyInternal();
        }

        internal virtual void OnDestroyInternal()
        {
            m_Destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (target is Component c)
                target = c.gameObject;
            if (!IsNull(target))
                target.m_DontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static Object Instantiate(Object original)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            return original.CloneInternal();
        }

        internal virtual Object CloneInternal()
        {
            var clone = CloneFields();
            clone.name = name + "(Clone)";
            return clone;
        }

        /// <summary>A field-by-field copy with its own instance id.</summary>
        internal Object CloneFields()
        {
            var clone = (Object)MemberwiseClone();
            typeof(Object).GetField(nameof(m_InstanceId), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(clone, System.Threading.Interlocked.Increment(ref s_NextId));
            return clone;
        }
    }

    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1,
        HideAndDontSave = 61
    }
}
