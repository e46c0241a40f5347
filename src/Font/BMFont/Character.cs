/*
 * Holds one glyph from a "char" record: its atlas rectangle, draw offset, horizontal advance,
 * texture page and channel.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Font.BMFont {
  public struct Character {
    public Rectangle Bounds { get; set; }

    public int Channel { get; set; }

    public char Char { get; set; }

    public Point Offset { get; set; }

    /// <summary>
    /// Zero-based
    /// </summary>
    public int TexturePage { get; set; }

    public int XAdvance { get; set; }

    public override string ToString() {
      return Char.ToString();
    }
  }
}
