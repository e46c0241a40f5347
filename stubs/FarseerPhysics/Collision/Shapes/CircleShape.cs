// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using Microsoft.Xna.Framework;
using AetherCircleShape = nkast.Aether.Physics2D.Collision.Shapes.CircleShape;

namespace FarseerPhysics.Collision.Shapes
{
    /// <summary>
    /// A circle, held by Aether.
    /// </summary>
    public class CircleShape : Shape
    {
        internal CircleShape(AetherCircleShape shape) : base(shape)
        {
        }

        public Vector2 Position
        {
            get => ((AetherCircleShape)Aether).Position;
            set => ((AetherCircleShape)Aether).Position = value;
        }

        public float Radius
        {
            get => Aether.Radius;
            set => Aether.Radius = value;
        }
    }
}
