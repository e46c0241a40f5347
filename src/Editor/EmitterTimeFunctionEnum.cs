namespace SyreVel.Editor
{
    /// <summary>
    /// Defines type of function (inside of time line).
    /// </summary>
    internal enum EmitterTimeFunctionEnum
    {
        /// <summary>
        /// Undefind (should not exists).
        /// </summary>
        None = 0,

        /// <summary>
        /// Rgb.
        /// </summary>
        RGB = 1,

        /// <summary>
        /// Alpha.
        /// </summary>
        Alpha = 2,

        /// <summary>
        /// Scale.
        /// </summary>
        Scale = 3,

        /// <summary>
        /// Velocity.
        /// </summary>
        Velocity = 4,
    }
}
