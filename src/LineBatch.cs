/*
 * Draws one-pixel lines as a line list, where every line adds two coloured vertices. Polygons and
 * rectangle frames are built from single lines. Every overload ends in the two-colour DrawLine,
 * which flushes when the array cannot hold another pair. Rectangle frames come in a plain style
 * and two bevelled styles, in which two sides use a darkened copy of the colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace SyreVel
{
   public class LineBatch : BaseBatch
    {
        public LineBatch(GraphicsDevice graphics) : base(graphics)
        {
        }

        public void DrawLine(Vector2 from, Vector2 to, Color color)
        {
            DrawLine(from.X, from.Y, to.X, to.Y, color);
        }

        public void DrawLine(Vector2 from, Vector2 to, Color color1, Color color2)
        {
            DrawLine(from.X, from.Y, to.X, to.Y, color1, color2);
        }

        public void DrawPolygon(Vector2[] vertices, Color color)
        {
            // The outline is closed: the last vertex connects back to the first, so n vertices
            // give n lines.
            for (int i = 0; i < vertices.Length; ++i)
            {
                Vector2 v1 = vertices[i];
                Vector2 v2;
                if (i < vertices.Length - 1)
                {
                    v2 = vertices[i + 1];
                }
                else
                {
                    v2 = vertices[0];
                }

                DrawLine(v1.X, v1.Y, v2.X, v2.Y, color);
            }
        }

        public void DrawRect(Vector2 topLeft, Vector2 bottomRight, Color color, RectangleFrameType frameType = RectangleFrameType.Normal)
        {
            DrawRect(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y, color, frameType);
        }

        public void DrawRect(Vector2 topLeft, float width, float height, Color color, RectangleFrameType frameType = RectangleFrameType.Normal)
        {
            // Width and height become an inclusive last pixel. Top-left (10, 10) with width 5
            // gives x2 = 14.
            DrawRect(topLeft.X, topLeft.Y, topLeft.X + width - 1, topLeft.Y + height - 1, color, frameType);
        }

        public void DrawRect(float x1, float y1, float x2, float y2, Color color, RectangleFrameType frameType = RectangleFrameType.Normal)
        {
            switch (frameType)
            {
                case RectangleFrameType.Normal:
                    DrawLine(x1, y1, x2, y1, color);
                    // The left side starts one below y1, so the top-left corner is not drawn by
                    // both the top and left sides.
                    DrawLine(x1, y1 + 1, x1, y2, color);
                    DrawLine(x1, y2, x2, y2, color);
                    DrawLine(x2, y1, x2, y2, color);
                    break;
                case RectangleFrameType.Raised:
                    // The top and left sides are drawn in full colour, and each runs one unit
                    // further so it reaches the far corner.
                    DrawLine(x1, y1, x2 + 1, y1, color);
                    DrawLine(x1, y1 + 1, x1, y2 + 1, color);
                    {
                        // Multiplying a Color scales alpha too. Alpha is saved and restored so
                        // that only the RGB channels drop to 40%.
                        byte a = color.A;
                        color *= 0.4f;
                        color.A = a;
                    }

                    DrawLine(x1, y2, x2, y2, color);
                    DrawLine(x2, y1, x2, y2 + 1, color);
                    break;
                case RectangleFrameType.Lowered:
                    // This is the reverse of Raised: the bottom and right sides are in full
                    // colour, and the top and left are darkened.
                    DrawLine(x1, y2, x2 + 1, y2, color);
                    DrawLine(x2, y1, x2, y2, color);
                    {
                        byte a = color.A;
                        color *= 0.4f;
                        color.A = a;
                    }
                    DrawLine(x1, y1, x2 + 1, y1, color);
                    DrawLine(x1, y1 + 1, x1, y2 + 1, color);
                    break;
            }
        }

        public void DrawLine(float x1, float y1, float x2, float y2, Color color)
        {
            DrawLine(x1, y1, x2, y2, color, color);
        }

        public void DrawLine(float x1, float y1, float x2, float y2, Color color1, Color color2)
        {
            // Keeps room for two more vertices. Vertices always arrive in pairs, so the count
            // stays even and a flush happens once it reaches 512.
            if (_vertexCount > MAX_VERTICES - 2)
                Flush();

            _vertexArray[_vertexCount++] = new VertexPositionColor(new Vector3(x1, y1, 0.0f), color1);
            _vertexArray[_vertexCount++] = new VertexPositionColor(new Vector3(x2, y2, 0.0f), color2);
        }

        protected override void DrawPrimitives()
        {
            // Each line uses two vertices, so the primitive count is half the vertex count.
            _graphics.DrawUserPrimitives(PrimitiveType.LineList, _vertexArray, 0, _vertexCount / 2);
        }
    }
}
