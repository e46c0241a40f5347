// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
// The game imports these Farseer namespaces but uses none of their types. A namespace exists in
// a compiled library only through a type, so each holds one empty internal marker.

namespace FarseerPhysics.Controllers
{
    internal static class NamespaceMarker
    {
    }
}

namespace FarseerPhysics.Common.ConvexHull
{
    internal static class NamespaceMarker
    {
    }
}

namespace FarseerPhysics.Common.Decomposition
{
    internal static class NamespaceMarker
    {
    }
}
