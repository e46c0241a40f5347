// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using Microsoft.Xna.Framework;
using AetherEdgeShape = nkast.Aether.Physics2D.Collision.Shapes.EdgeShape;

namespace FarseerPhysics.Collision.Shapes
{
    /// <summary>
    /// A line segment with optional neighbouring vertices, held by Aether.
    /// </summary>
    public class EdgeShape : Shape
    {
        internal EdgeShape(AetherEdgeShape shape) : base(shape)
        {
        }

        private AetherEdgeShape Edge => (AetherEdgeShape)Aether;

        public Vector2 Vertex0
        {
            get => Edge.Vertex0;
            set => Edge.Vertex0 = value;
        }

        public Vector2 Vertex1
        {
            get => Edge.Vertex1;
            set => Edge.Vertex1 = value;
        }

        public Vector2 Vertex2
        {
            get => Edge.Vertex2;
            set => Edge.Vertex2 = value;
        }

        public Vector2 Vertex3
        {
            get => Edge.Vertex3;
            set => Edge.Vertex3 = value;
        }

        public bool HasVertex0 => Edge.HasVertex0;

        public bool HasVertex3 => Edge.HasVertex3;
    }
}
