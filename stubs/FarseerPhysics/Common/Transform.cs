// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using AetherTransform = nkast.Aether.Physics2D.Common.Transform;

namespace FarseerPhysics.Common
{
    /// <summary>
    /// A body's position and rotation, as Aether keeps it.
    /// </summary>
    public struct Transform
    {
        internal AetherTransform Aether;

        internal Transform(AetherTransform transform)
        {
            Aether = transform;
        }
    }
}
