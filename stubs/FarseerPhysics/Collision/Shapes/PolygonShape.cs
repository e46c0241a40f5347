// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using AetherPolygonShape = nkast.Aether.Physics2D.Collision.Shapes.PolygonShape;
using AetherVertices = nkast.Aether.Physics2D.Common.Vertices;

namespace FarseerPhysics.Collision.Shapes
{
    /// <summary>
    /// A convex polygon, held by Aether.
    /// </summary>
    public class PolygonShape : Shape
    {
        internal PolygonShape(AetherPolygonShape shape) : base(shape)
        {
        }

        /// <summary>
        /// The shape's vertex list; setting it makes Aether rebuild the normals and mass.
        /// </summary>
        public AetherVertices Vertices
        {
            get => ((AetherPolygonShape)Aether).Vertices;
            set => ((AetherPolygonShape)Aether).Vertices = value;
        }
    }
}
