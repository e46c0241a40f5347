namespace SyreVel.Editor
{
    /// <summary>
    /// Defines label position.
    /// </summary>
    public enum LabelPosition
    {
        /// <summary>
        /// Left, bold.
        /// </summary>
        Left,

        /// <summary>
        /// Top, normal.
        /// </summary>
        Top,
    }
}
