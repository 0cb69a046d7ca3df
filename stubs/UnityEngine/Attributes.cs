// Stand-in for the Unity engine (not the engine): the attributes that the code uses.
using System;

namespace UnityEngine
{
    /// <summary>The player calls a static method with this attribute when it starts.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
    }

    /// <summary>The behaviour also runs in the editor; the player has no editor, so it changes nothing here.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditModeAttribute : Attribute
    {
    }

    /// <summary>Names an editor menu entry for a method; the player has no editor menus.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenuAttribute : Attribute
    {
        public ContextMenuAttribute(string itemName)
        {
            menuItem = itemName;
        }

        public readonly string menuItem;
    }

    /// <summary>A private field that JsonUtility serializes.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeFieldAttribute : Attribute
    {
    }
}

namespace UnityEngine.Scripting
{
    /// <summary>Keeps code from being stripped from a build; nothing is stripped here.</summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute
    {
    }
}
