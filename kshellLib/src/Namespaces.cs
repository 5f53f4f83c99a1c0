/*
 * Namespaces that wwlantool.xaml.cs imports (Functions, kshellLib.VideoPlayer) but from which it
 * uses no type. A namespace exists only through a type, so each holds one empty internal marker.
 */
namespace Functions
{
    internal static class NamespaceMarker
    {
    }
}

namespace kshellLib.VideoPlayer
{
    internal static class NamespaceMarker
    {
    }
}
