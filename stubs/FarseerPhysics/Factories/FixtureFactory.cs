// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    /// <summary>
    /// Attaches fixtures to a body; Aether builds the shapes. Sizes are in simulation units.
    /// </summary>
    public static class FixtureFactory
    {
        /// <summary>
        /// A width by height box centred on offset from the body's origin.
        /// </summary>
        public static Fixture AttachRectangle(float width, float height, float density, Vector2 offset, Body body)
        {
            return body.Attach(aetherBody => aetherBody.CreateRectangle(width, height, density, offset));
        }

        public static Fixture AttachCircle(float radius, float density, Body body, Vector2 offset)
        {
            return body.Attach(aetherBody => aetherBody.CreateCircle(radius, density, offset));
        }

        public static Fixture AttachEdge(Vector2 start, Vector2 end, Body body)
        {
            return body.Attach(aetherBody => aetherBody.CreateEdge(start, end));
        }

        /// <summary>
        /// A convex polygon; Aether may drop vertices that are not on the hull.
        /// </summary>
        public static Fixture AttachPolygon(Vertices vertices, float density, Body body)
        {
            return body.Attach(aetherBody => aetherBody.CreatePolygon(vertices, density));
        }
    }
}
