namespace SyreVel
{
    /// <summary>
    /// Defines texture frame and flow info of polygon surface.
    /// </summary>
    public struct PolygonSurfaceInfo
    {
        /// <summary>
        /// V range of the texture frame used by the polygon surface.
        /// </summary>
        public float FrameUVTop;
        public float FrameUVBottom;
        /// <summary>
        /// Texture offset that makes the surface appear to flow.
        /// </summary>
        public float FlowOffset;
    }
}
