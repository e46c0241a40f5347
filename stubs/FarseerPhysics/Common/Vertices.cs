// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AetherVertices = nkast.Aether.Physics2D.Common.Vertices;

namespace FarseerPhysics.Common
{
    /// <summary>
    /// A list of points in simulation units; it is Aether's vertex list, so Aether takes it as is.
    /// </summary>
    public class Vertices : AetherVertices
    {
        public Vertices()
        {
        }

        public Vertices(IList<Vector2> vertices) : base(vertices)
        {
        }
    }
}
