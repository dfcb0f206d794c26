// Stand-in for the SimpleJSON library: AdsCtrl.cs only imports its namespace, so this file gives
// the namespace and nothing else (a namespace needs one type to exist).
namespace SimpleJSON
{
    internal static class NamespaceOnly { }
}
