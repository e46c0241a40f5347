using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
    /// <summary>
    /// Defines type of object whose can editor get cursor.
    /// </summary>
    public enum CursorType
    {
        /// <summary>
        /// Normal arrow cursor.
        /// </summary>
        Arrow,

        /// <summary>
        /// Veritcal change arrow.
        /// </summary>
        ResizeVertical,

        /// <summary>
        /// Pointing hand.
        /// </summary>
        Hand,
    }

    /// <summary>
    /// Defines possible movement limited on single axis.
    /// </summary>
    internal enum ObjectMoverModeEnum
    {
        /// <summary>
        /// Circle around center point.
        /// </summary>
        Circle,

        /// <summary>
        /// Horizontal only.
        /// </summary>
        Horizontal,

        /// <summary>
        /// Vertical only.
        /// </summary>
        Vertical,
    }
}
