namespace SyreVel.Editor
{
    /// <summary>
    /// Defines variable type.
    /// </summary>
    public enum VariableTypeEnum
    {
        /// <summary>
        /// Float value type.
        /// </summary>
        Float,

        /// <summary>
        /// Int value type.
        /// </summary>
        Int,

        /// <summary>
        /// string value type.
        /// </summary>
        String,
    }
}
