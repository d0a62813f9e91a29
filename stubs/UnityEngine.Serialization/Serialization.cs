// Stand-in for the Unity engine's serialization namespace (UnityEngine.Serialization): empty, as the
// game only names it in a using line. The one internal type makes the namespace exist.
namespace UnityEngine.Serialization
{
    internal static class Empty
    {
    }
}
