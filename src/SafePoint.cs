/*
 * Wraps a single Vector2 position in a mutable public field.
 */
using Microsoft.Xna.Framework;

namespace SyreVel {
    public class SafePoint {
        public Vector2 Position;
    }
}
