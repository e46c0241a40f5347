/*
 * Draws textured geometry as an indexed triangle list on top of BaseBatchTextured. Each method
 * first calls SetTexture, which flushes when the texture differs from the last one. It flushes
 * again if the new indices or vertices would not fit, then appends vertices and triangle indices.
 * Rectangles take a UV range. Strips and fans copy position, colour and texture coordinate from
 * caller-supplied vertices, using only the first vertexCount entries. Culling is turned off when
 * drawing, so triangles of either winding are shown.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SyreVel
{
    public class TriangleBatchTextured : BaseBatchTextured
    {
        public TriangleBatchTextured(GraphicsDevice graphics) : base(graphics)
        {

        }

        public void DrawRect(ref Rectangle rect, Color color, 
            Texture2D texture)
        {
            DrawRect(new Vector2(rect.Left, rect.Top), new Vector2(rect.Right, rect.Bottom), color, texture);
        }

        public void DrawRect(Vector2 topLeft, Vector2 bottomRight,
            Color color, Texture2D texture)
        {
            // The default UVs put v = 1 at the rectangle's top edge and v = 0 at its bottom edge,
            // so texture rows run upward across the rectangle.
            DrawRect(topLeft, bottomRight, color, texture, new Vector2(0, 1), new Vector2(1, 0));
        }

        public void DrawRect(Vector2 topLeft, Vector2 bottomRight,
            Color color, Texture2D texture, Vector2 uvTopLeft, Vector2 uvBottomRight)
        {
            // SetTexture runs before the capacity check. A texture change flushes and empties the
            // buffers, so the check then sees the reset counts.
            SetTexture(texture);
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

            _vertexArray[_vertexCount++] = new VertexPositionColorTexture(
                new Vector3(topLeft.X, topLeft.Y, 0), color, uvTopLeft); //top left

            // The other two corners mix the given UVs: top right takes u from uvBottomRight and v
            // from uvTopLeft, and bottom left takes the opposite pair.
            _vertexArray[_vertexCount++] = new VertexPositionColorTexture(
                new Vector3(bottomRight.X, topLeft.Y, 0), color, new Vector2(uvBottomRight.X, uvTopLeft.Y)); //top right

            _vertexArray[_vertexCount++] = new VertexPositionColorTexture(
                new Vector3(bottomRight.X, bottomRight.Y, 0), color, uvBottomRight); //bottom right

            _vertexArray[_vertexCount++] = new VertexPositionColorTexture(
                new Vector3(topLeft.X, bottomRight.Y, 0), color, new Vector2(uvTopLeft.X, uvBottomRight.Y)); //bottom left
        }

        public void DrawStrip(BatchVertextTextured[] vertices, int vertexCount, 
            Texture2D texture)
        {
            // Fewer than three vertices form no triangle, so nothing is added and the current
            // texture is left unchanged.
            if (vertexCount < 3)
                return;

            // This counts indices: three for each of the n - 2 triangles, so 5 vertices need 9.
            int primitiveCount = (vertexCount - 2) * 3;

            SetTexture(texture);
            if (_indexCount > MAX_INDICES - primitiveCount 
                || _vertexCount > MAX_VERTICES - vertexCount)
                Flush();

            for (int i = 0; i < vertexCount; i++)
            {
                // Uses the same alternating index order as the untextured strip. For vertices 0..3
                // the triangles are 0, 2, 1 and 1, 2, 3.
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

                _vertexArray[_vertexCount++] = new VertexPositionColorTexture(
                    new Vector3(vertices[i].Position.X, vertices[i].Position.Y, 0), 
                    vertices[i].Color, vertices[i].TextureCoordinate);
            }
        }

        public void DrawFan(BatchVertextTextured[] vertices, int vertexCount, 
            Texture2D texture)
        {
            if (vertexCount < 3)
                return;

            int primitiveCount = (vertexCount - 2) * 3;

            SetTexture(texture);
            if (_indexCount > MAX_INDICES - primitiveCount
                || _vertexCount > MAX_VERTICES - vertexCount)
                Flush();

            // Taken after any flush, so it is the hub vertex's slot in the current buffer.
            int firstVertIndex = _vertexCount;

            for (int i = 0; i < vertexCount; i++)
            {
                // Every triangle shares the first vertex. Five vertices give 0, 1, 2, then 0, 2,
                // 3, then 0, 3, 4, and the last two iterations add only vertices.
                if (i < vertexCount - 2)
                {
                    _indexArray[_indexCount++] = firstVertIndex;
                    _indexArray[_indexCount++] = firstVertIndex + i + 1;
                    _indexArray[_indexCount++] = firstVertIndex + i + 2;
                }

                _vertexArray[_vertexCount++] = new VertexPositionColorTexture(
                    new Vector3(vertices[i].Position.X, vertices[i].Position.Y, 0),
                    vertices[i].Color, vertices[i].TextureCoordinate);
            }
        }

        protected override void DrawPrimitives()
        {
            // Culling is turned off on every draw, so triangles are shown whatever their winding.
            _graphics.RasterizerState = RasterizerState.CullNone;
            _graphics.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _vertexArray,
                0, _vertexCount, _indexArray, 0, _indexCount / 3);
        }
    }
}
