/*
 * A mutable polygon point holding a position and a colour, white by default, whose position can be
 * shifted in place by an offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Debug;

namespace SyreVel
{
  public class PolygonVertex
  {
    public Vector2 Position;
    public Color Color;

    public PolygonVertex(Vector2 position)
    {
      Position = position;
      Color = Color.White;
    }

    public PolygonVertex(Vector2 position, Color color)
    {
      Position = position;
      Color = color;
    }

    public void ChangePosition(Vector2 deltaPos)
    {
      Position = Position + deltaPos;
    }
  }
}
