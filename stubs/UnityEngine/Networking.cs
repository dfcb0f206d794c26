// Stand-in for the game engine, written for this project: the UnityEngine.Networking namespace, which two scripts
// import without using any of its members.
namespace UnityEngine.Networking
{
    internal static class NamespaceMarker { }
}
