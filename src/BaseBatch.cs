/*
 * Base for the untextured batches. Derived classes append VertexPositionColor vertices, and
 * indices for the indexed ones, into fixed arrays. Flush passes them to the subclass's
 * DrawPrimitives through one BasicEffect that uses vertex colours and no lighting. Begin first
 * flushes anything pending, then sets the blend state and world matrix, and End flushes what
 * remains. Coordinates are screen pixels with the origin at the top left.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SyreVel
{
    public class BaseBatch
    {
        protected const int MAX_VERTICES = 512;
        protected const int MAX_INDICES = 1024;

        BasicEffect _basicEffect;
        bool _hasBegun;

        protected VertexPositionColor[] _vertexArray;
        protected int _vertexCount;

        protected int[] _indexArray;
        protected int _indexCount;

        protected GraphicsDevice _graphics;

        public BaseBatch(GraphicsDevice graphics)
        {
            _graphics = graphics;

            _basicEffect = new BasicEffect(_graphics)
            {
                Alpha = 1.0f,
                LightingEnabled = false,
                VertexColorEnabled = true,
                FogEnabled = false
            };

            // The camera sits at z = 1 and looks at the origin, so vertices at z = 0 fall inside
            // the projection's 0 to 1 depth range.
            _basicEffect.View = Matrix.CreateLookAt(new Vector3(0, 0, 1.0f),
                                    Vector3.Zero, Vector3.Up);

            _vertexArray = new VertexPositionColor[MAX_VERTICES];

            _indexArray = new int[MAX_INDICES];
        }

        public virtual void Begin(BlendState blendState, Matrix worldMatrix)
        {
            // Pending geometry is drawn under the previous blend state and world matrix before the
            // new ones replace them.
            Flush();

            _graphics.BlendState = blendState;

            _basicEffect.World = worldMatrix;

            _vertexCount = 0;
            _indexCount = 0;
            _hasBegun = true;
        }

        protected virtual void DrawPrimitives()
        {
        }

        public void Flush()
        {
            // The projection is rebuilt on every flush, so a change of viewport size takes effect.
            // The y axis runs downward.
            _basicEffect.Projection = Matrix.CreateOrthographicOffCenter
                (0, _graphics.Viewport.Width,     // left, right
                        (float)_graphics.Viewport.Height, 0,    // bottom, top
                        0, 1);

            _basicEffect.CurrentTechnique.Passes[0].Apply();

            // With fewer than two vertices nothing is drawn, but the counters are still reset.
            if (_vertexCount > 1)
            {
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
    }
}
