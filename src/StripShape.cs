namespace SyreVel
{
    /// <summary>
    /// Defines part of vertex strip.
    /// </summary>
    internal struct StripShape
    {
        /// <summary>
        /// First vertex of this part within the shared strip.
        /// </summary>
        public int VertexOffset;
        /// <summary>
        /// Number of triangles drawn from VertexOffset onward.
        /// </summary>
        public int TriangleCount;
    }
}
