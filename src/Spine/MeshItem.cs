/*
 * Holds one textured mesh: vertex and triangle-index arrays plus their counts. The arrays start
 * empty rather than null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace SyreVel.Spine
{
    public class MeshItem
    {
        public Texture2D texture;
        public VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[0];
        /// <summary>
        /// Tracked separately from vertices.Length.
        /// </summary>
        public int vertexCount;
        public int[] triangles = new int[0];
        public int triangleCount;

        public MeshItem()
        {
        }
    }
}
