/*
 * Draws filled shapes as an indexed triangle list. Each method checks for room in both the vertex
 * and index arrays and flushes if either is short. It then writes three indices per triangle and
 * appends the vertices those indices point at. Rectangles, single triangles and strips all share
 * the same list, so one flush draws them with a single call. DrawBezierStrip samples two curves
 * and passes the points to DrawStrip.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SyreVel
{
    public class TriangleBatch : BaseBatch
    {
        public TriangleBatch(GraphicsDevice graphics) : base(graphics)
        {
        }

        public void DrawRect(float x, float y, float width, float height, Color color)
        {
            // The right edge is x + width - 1, while the bottom edge is y + height. For example,
            // (0, 0, 10, 10) becomes corners (0, 0) and (9, 10).
            DrawRect(new Vector2(x, y), new Vector2(x + width - 1, y + height), color);
        }

        public void DrawRect(Rectangle rect, Color color)
        {
            DrawRect(new Vector2(rect.Left, rect.Top),
                     new Vector2(rect.Right, rect.Bottom), color);
        }

        public void DrawRect(Vector2 topLeft, Vector2 bottomRight, Color color)
        {
            // Both arrays are checked because either can fill first. A rectangle needs six indices
            // and four vertices.
            if (_indexCount > MAX_INDICES - 6 || _vertexCount > MAX_VERTICES - 4)
                Flush();

            //triangle 1
            _indexArray[_indexCount++] = _vertexCount;
            _indexArray[_indexCount++] = _vertexCount + 1;
            _indexArray[_indexCount++] = _vertexCount + 2;

            //triangle 2
            _indexArray[_indexCount++] = _vertexCount;
            _indexArray[_indexCount++] = _vertexCount + 2;
            _indexArray[_indexCount++] = _vertexCount + 3;

            // The indices above were written from the vertex count before these four vertices are
            // appended. They therefore point at top-left, top-right, bottom-right and bottom-left,
            // in that order.
            _vertexArray[_vertexCount++] = new VertexPositionColor(new Vector3(topLeft.X, topLeft.Y, 0), color); //top left
            _vertexArray[_vertexCount++] = new VertexPositionColor(new Vector3(bottomRight.X, topLeft.Y, 0), color); //top right
            _vertexArray[_vertexCount++] = new VertexPositionColor(new Vector3(bottomRight.X, bottomRight.Y, 0), color); //bottom right
            _vertexArray[_vertexCount++] = new VertexPositionColor(new Vector3(topLeft.X, bottomRight.Y, 0), color); //bottom left
        }

        public void DrawBezierStrip(BezierPath topLine, BezierPath bottomLine, Color color)
        {
            // Twenty samples per curve, interleaved top then bottom, give 40 vertices. That makes
            // 38 triangles and 114 indices.
            int curveCount = 20;

            Vector2[] vertices = new Vector2[curveCount * 2];
            for (int i = 0; i < curveCount; ++i)
            {
                // Maps i from 0..19 onto 0..CurveCount, so the first and last samples sit at the
                // two ends of the path.
                float t = topLine.CurveCount * (i / (float)(curveCount - 1));
                vertices[i * 2] = topLine.GetPositionFast(t);

                t = bottomLine.CurveCount * (i / (float)(curveCount - 1));
                vertices[i * 2 + 1] = bottomLine.GetPositionFast(t);
            }

            DrawStrip(ref vertices, color);
        }

        public void DrawStrip(ref Vector2[] vertices, Color color)
        {
            // This counts indices, not triangles: three for each of the n - 2 triangles, so 4
            // vertices need 6.
            int primitiveCount = (vertices.Length - 2) * 3;
            int vertexCount = vertices.Length;

            if (_indexCount > MAX_INDICES - primitiveCount || _vertexCount > MAX_VERTICES - vertexCount)
                Flush();

            for (int i = 0; i < vertices.Length; i++)
            {
                // From the third vertex on, each vertex closes a triangle with the previous two.
                // The index order alternates so that every triangle keeps the strip's winding. For
                // vertices 0..3, i = 2 gives 0, 2, 1 and i = 3 gives 1, 2, 3.
                if (i > 1)
                {
                    if (i % 2 != 0)
                    {
                        _indexArray[_indexCount++] = _vertexCount - 2;
                        _indexArray[_indexCount++] = _vertexCount - 1;
                        _indexArray[_indexCount++] = _vertexCount;
                    }
                    else
                    {
                        _indexArray[_indexCount++] = _vertexCount - 2;
                        _indexArray[_indexCount++] = _vertexCount;
                        _indexArray[_indexCount++] = _vertexCount - 1;
                    }
                }

                _vertexArray[_vertexCount++] = new VertexPositionColor(
                    new Vector3(vertices[i].X, vertices[i].Y, 0), color);
            }
        }

        public void DrawTrinangle(Vector2 v1, Vector2 v2, Vector2 v3, Color color)
        {
            // A single triangle needs room for three indices and three vertices.
            if (_indexCount > MAX_INDICES - 3 || _vertexCount > MAX_VERTICES - 3)
                Flush();

            _indexArray[_indexCount++] = _vertexCount;
            _indexArray[_indexCount++] = _vertexCount + 1;
            _indexArray[_indexCount++] = _vertexCount + 2;

            _vertexArray[_vertexCount++] = new VertexPositionColor(new Vector3(v1.X, v1.Y, 0), color);
            _vertexArray[_vertexCount++] = new VertexPositionColor(new Vector3(v2.X, v2.Y, 0), color);
            _vertexArray[_vertexCount++] = new VertexPositionColor(new Vector3(v3.X, v3.Y, 0), color);
        }

        protected override void DrawPrimitives()
        {
            // The whole buffer is drawn in one call, with three indices per triangle.
            _graphics.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _vertexArray,
                0, _vertexCount, _indexArray, 0, _indexCount / 3);
        }
    }
}
