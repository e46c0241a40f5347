// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using Microsoft.Xna.Framework;
using AetherAABB = nkast.Aether.Physics2D.Collision.AABB;

namespace FarseerPhysics.Collision
{
    /// <summary>
    /// An axis-aligned box in simulation units, as World.QueryAABB takes it.
    /// </summary>
    public struct AABB
    {
        public Vector2 LowerBound;
        public Vector2 UpperBound;

        internal AetherAABB ToAether()
        {
            return new AetherAABB(LowerBound, UpperBound);
        }
    }
}
