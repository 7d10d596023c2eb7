// Stand-ins for namespaces of third-party assets that the game only imports (SimpleJSON, EnhancedScroller):
// nothing from them is used; a namespace needs one type to be seen from another assembly.
namespace SimpleJSON
{
    class Marker
    {
    }
}

namespace EnhancedUI.EnhancedScroller
{
    class Marker
    {
    }
}
