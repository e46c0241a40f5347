// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using AetherCircleShape = nkast.Aether.Physics2D.Collision.Shapes.CircleShape;
using AetherEdgeShape = nkast.Aether.Physics2D.Collision.Shapes.EdgeShape;
using AetherPolygonShape = nkast.Aether.Physics2D.Collision.Shapes.PolygonShape;
using AetherShape = nkast.Aether.Physics2D.Collision.Shapes.Shape;
using AetherShapeType = nkast.Aether.Physics2D.Collision.Shapes.ShapeType;

namespace FarseerPhysics.Collision.Shapes
{
    /// <summary>
    /// The kinds of shape the game builds; the values are Aether's.
    /// </summary>
    public enum ShapeType
    {
        Circle = (int)AetherShapeType.Circle,
        Edge = (int)AetherShapeType.Edge,
        Polygon = (int)AetherShapeType.Polygon
    }

    /// <summary>
    /// A collision shape: a Farseer face on an Aether shape.
    /// </summary>
    public abstract class Shape
    {
        internal readonly AetherShape Aether;

        internal Shape(AetherShape shape)
        {
            Aether = shape;
        }

        public ShapeType ShapeType => (ShapeType)Aether.ShapeType;

        public Shape Clone()
        {
            return Of(Aether.Clone());
        }

        /// <summary>
        /// Wraps an Aether shape in the Farseer shape of its kind.
        /// </summary>
        internal static Shape Of(AetherShape shape)
        {
            return shape switch
            {
                AetherPolygonShape polygon => new PolygonShape(polygon),
                AetherCircleShape circle => new CircleShape(circle),
                AetherEdgeShape edge => new EdgeShape(edge),
                _ => null
            };
        }
    }
}
