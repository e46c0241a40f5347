/*
 * Holds the four padding values from a font's info record; the constructor takes left, top, right,
 * bottom, the order ToString prints.
 */
namespace SyreVel.Font.BMFont {
  public struct Padding {
    public Padding(int left, int top, int right, int bottom)
        : this() {
      Top = top;
      Left = left;
      Right = right;
      Bottom = bottom;
    }

    public int Bottom { get; set; }

    public int Left { get; set; }

    public int Right { get; set; }

    public int Top { get; set; }

    public override string ToString() {
      return string.Format("{0}, {1}, {2}, {3}", Left, Top, Right, Bottom);
    }
  }
}
