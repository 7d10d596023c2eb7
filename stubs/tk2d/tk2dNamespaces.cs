// Stand-in for 2D Toolkit namespaces that the game names only in `using` directives; a namespace
// must hold a type to be seen from another assembly.
namespace tk2dRuntime.Animation
{
    internal static class NamespaceMarker
    {
    }
}

namespace tk2dLayout
{
    internal static class NamespaceMarker
    {
    }
}
