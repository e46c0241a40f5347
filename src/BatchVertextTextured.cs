using Microsoft.Xna.Framework;

namespace SyreVel
{
    /// <summary>
    /// Defines textured vertex used by batch drawing.
    /// </summary>
    public struct BatchVertextTextured
    {
        /// <summary>
        /// Screen or world position of the vertex.
        /// </summary>
        public Vector2 Position;
        public Vector2 TextureCoordinate;
        /// <summary>
        /// Second V coordinate carried alongside the main texture coordinate.
        /// </summary>
        public float TextureCoordinateY2;
        public Color Color;
        /// <summary>
        /// Color before tinting, kept so the tint can be changed again without losing the source
        /// color.
        /// </summary>
        public Color OriginalColor;
    }
}
