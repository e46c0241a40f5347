namespace SyreVel.JnG
{
    /// <summary>
    /// Defines how the level will be finished.
    /// </summary>
    public enum FinishLevelModeEnum
    {
        /// <summary>
        /// None finish mode. Never set.
        /// </summary>
        None,

        /// <summary>
        /// Win level, hero will make fly out unconditionally.
        /// </summary>
        WinAndFlyOut,

        /// <summary>
        /// Player winning level game instantly return to dock.
        /// </summary>
        WinToShop,

        /// <summary>
        /// Win level, hero will make black hole out unconditionally.
        /// </summary>
        WinAndBlackHole,

        /// <summary>
        /// Player failed, destroyed, game instantly return to dock.
        /// </summary>
        Failed,
    }
}
