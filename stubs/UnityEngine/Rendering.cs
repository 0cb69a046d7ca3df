// Stand-in for the Unity engine (not the engine): the namespace UnityEngine.Rendering, which the code
// imports but takes nothing from.
namespace UnityEngine.Rendering
{
    internal static class NamespaceMarker
    {
    }
}
