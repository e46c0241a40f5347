namespace SyreVel
{
    /// <summary>
    /// Defines mix duration between two spine animations.
    /// </summary>
    public struct SpineMix
    {
        /// <summary>
        /// Animation names as used in the Spine skeleton data.
        /// </summary>
        public string AnimNameFrom;
        public string AnimNameTo;
        /// <summary>
        /// Crossfade time between the two animations.
        /// </summary>
        public float Duration;
    }
}
