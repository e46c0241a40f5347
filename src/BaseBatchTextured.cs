/*
 * Base for the textured batches. They store VertexPositionColorTexture data and draw through the
 * shared GameCore.EffectLightBasic effect rather than an effect of their own. Begin can set the
 * sampler state, records the world matrix in CurrentMatrix and starts the lighting effect for the
 * current level layer. Derived draw methods call SetTexture first. It flushes whenever the texture
 * changes, so each draw call uses a single texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel
{
   public class BaseBatchTextured
    {
        internal const int MAX_VERTICES = 512;
        internal const int MAX_INDICES = 1530;

        Texture2D _lastTexture;
        bool _hasBegun;

        protected VertexPositionColorTexture[] _vertexArray;
        protected int _vertexCount;

        protected int[] _indexArray;
        protected int _indexCount;

        public Matrix CurrentMatrix;

        protected GraphicsDevice _graphics;

        public BaseBatchTextured(GraphicsDevice graphics)
        {
            _graphics = graphics;
            _vertexArray = new VertexPositionColorTexture[MAX_VERTICES];
            _indexArray = new int[MAX_INDICES];
        }

        public virtual void Begin(BlendState blendState, Matrix worldMatrix, SamplerState samplerState = null, float lightFactor = 1.0f)
        {
            // A null sampler keeps whatever sampler state slot 0 already holds.
            if (samplerState != null)
                _graphics.SamplerStates[0] = samplerState;

            CurrentMatrix = worldMatrix;
            _graphics.BlendState = blendState;

            GameCore.EffectLightBasic.Begin(blendState, worldMatrix,
                GameCore.CurrentLevel.CurrentLayer, lightFactor);

            _vertexCount = 0;
            _indexCount = 0;
            _hasBegun = true;
        }

        protected virtual void DrawPrimitives()
        {
        }

        protected void Flush()
        {
            if (_vertexCount > 1)
            {
                // The texture is bound only at draw time, so it has to be the one all buffered
                // vertices were added with. SetTexture keeps that true by flushing before each
                // switch.
                GameCore.EffectLightBasic.SetTexture(_lastTexture);
                GameCore.EffectLightBasic.Apply();
                DrawPrimitives();
            }
            _vertexCount = 0;
            _indexCount = 0;
        }

        public void End()
        {
            Flush();
            _hasBegun = false;
        }

        protected void SetTexture(Texture2D texture)
        {
            // Textures are compared by reference. On a switch, the old texture's geometry is
            // flushed before the new texture is recorded.
            if (_lastTexture != texture)
            {
                Flush();
                _lastTexture = texture;
            }
        }
    }
}
