/*
 * Draws filled convex shapes as separate triangle strips. DrawStripShape copies the vertices into
 * the shared array and records each shape's start offset and triangle count in _shapeList.
 * DrawPrimitives then issues one strip draw per recorded shape, through
 * GameCore.GraphicsDeviceStatic, and clears the list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SyreVel
{
    public class StripBatch : BaseBatch
    {
        List<StripShape> _shapeList;

        public StripBatch(GraphicsDevice graphics) : base(graphics)
        {
            _shapeList = new List<StripShape>();
        }

        public void DrawRect(ref Rectangle rect, Color color)
        {
            DrawRect(new Vector2(rect.Left, rect.Top), new Vector2(rect.Right, rect.Bottom), color);
        }

        public void DrawRect(Vector2 topLeft, Vector2 bottomRight, Color color)
        {
            // The corners are ordered bottom-left, top-left, bottom-right, top-right, so the
            // strip's two triangles cover the rectangle.
            Vector2[] vertices = new Vector2[]
            {
                new Vector2(topLeft.X, bottomRight.Y), topLeft, bottomRight, new Vector2(bottomRight.X, topLeft.Y)
            };

            DrawStripShape(vertices, color);
        }

        public void DrawStripShape(Vector2[] vertices, Color color)
        {
            // If the whole shape would not fit, the batch flushes first, so a shape is never split
            // across draws. The offset recorded below is taken after that reset.
            if (_vertexCount > MAX_VERTICES - vertices.Length)
                Flush();

            StripShape strip;
            strip.VertexOffset = _vertexCount;
            // A strip of n vertices gives n - 2 triangles, so four vertices give two.
            strip.TriangleCount = vertices.Length - 2;

            _shapeList.Add(strip);

            foreach (var vertex in vertices)
            {
                _vertexArray[_vertexCount++] = new VertexPositionColor(new Vector3(vertex, 0.0f), color);
            }
        }

        protected override void DrawPrimitives()
        {
            foreach (var item in _shapeList)
            {
                GameCore.GraphicsDeviceStatic.DrawUserPrimitives(PrimitiveType.TriangleStrip,
                                                                 _vertexArray, item.VertexOffset, item.TriangleCount);
            }
            _shapeList.Clear();
        }
    }
}
