// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using Microsoft.Xna.Framework;
using AetherTransform = nkast.Aether.Physics2D.Common.Transform;

namespace FarseerPhysics.Common
{
    public static class MathUtils
    {
        /// <summary>
        /// Moves a point from a body's local frame into the world by the body's transform.
        /// </summary>
        public static Vector2 Mul(ref Transform transform, Vector2 point)
        {
            return AetherTransform.Multiply(ref point, ref transform.Aether);
        }
    }
}
