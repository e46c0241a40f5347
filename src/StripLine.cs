/*
 * Renders a trail of particles as one textured triangle strip. AddParticle fills the list. Each
 * Update caps the list length, advances live particles, drops destroyed particles that have no
 * live particle after them, and scrolls two texture-flow offsets. DrawByParticles emits two
 * vertices per point, perpendicular to the local direction, and accumulates V along the path,
 * writing it back into the particles so it stays stable between frames. When a second frame is
 * set, the same vertices are drawn again with that frame's U range, the second V and the second
 * blend mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel
{
    public class StripLine : Transformation
    {
        // List of particles this strip line is made of
        public List<Particle> ParticleList = null;

        // Sprite animator providing the atlas frame
        public SpriteAnimator Animator = null;

        // Texture scrolling control values
        public float TextureFlowSpeed1 = 0, TextureFlowSpeed2 = 0;

        public bool IsDestroyed { get; private set; }
        /// <summary>
        /// When true, each step between particles advances V by the previous particle's Y scale
        /// instead of by the distance travelled.
        /// </summary>
        public bool IsTextureCoordYFixed;

        /// <summary>
        /// When true, the point at index 0 is drawn fully transparent, so the strip fades out at
        /// that end.
        /// </summary>
        public bool LastZeroAlpha = false;

        public BlendModeEnum BlendMode1 = BlendModeEnum.Normal, BlendMode2 = BlendModeEnum.Normal;

        /// <summary>
        /// Accumulated scroll for the primary and secondary V coordinates; Update lowers each by
        /// its speed × elapsed time, e.g. speed 0.5 with elapsed 0.1 gives −0.05.
        /// </summary>
        private float _textureFlowOffset1 = 0, _textureFlowOffset2 = 0;

        // Stripline internal light factor
        public Layer MyLayer = null;
        public float LightFactor = 0f;

        // Atlas image for drawing
        public SpriteAtlas Atlas { get; private set; } = null;

        private int _frame = 0; // Fallback

        /// <summary>
        /// Only the X values of these UV corners are used, as the strip's left and right U; V is
        /// computed along the path.
        /// </summary>
        private Vector2 _frameUVTopLeft = Vector2.Zero, _frameUVBottomRight = Vector2.Zero;
        private bool _useFrame2 = false;
        private Vector2 _frameUVTopLeft2 = Vector2.Zero, _frameUVBottomRight2 = Vector2.Zero;

        /// <summary>
        /// Size of the current frame in pixels: X sets the strip width and Y sets how far along the
        /// path one V unit stretches.
        /// </summary>
        private Vector2 FrameSize = Vector2.Zero;

        private int _addedParticles = 0;

        /// <summary>
        /// Cap on the list length, enforced in Update; it is static, so all instances share the
        /// value that each constructor sets.
        /// </summary>
        private static int _maxStripLineParticles;

        public StripLine(Layer layer)
        {
            _maxStripLineParticles = 256;
            BlendMode1 = BlendModeEnum.Normal;
            MyLayer = layer;
        }

        /// <summary>
        /// Returns the instance to its just-constructed state for reuse. The particle list goes
        /// back to the allocator, and the field keeps whatever that call returns. MyLayer is
        /// cleared too, and Draw dereferences it when it restarts the batch.
        /// </summary>
        internal void ClearStripLine()
        {
            ClearTransformation(false);

            Animator = null;
            ParticleList = GameCore.Allocator.DeleteOwningParticleList(ParticleList);
            TextureFlowSpeed1 = 0;
            TextureFlowSpeed2 = 0;
            IsDestroyed = false;
            IsTextureCoordYFixed = false;
            LastZeroAlpha = false;
            BlendMode1 = BlendModeEnum.Normal;
            BlendMode2 = BlendModeEnum.Normal;
            MyLayer = null;
            LightFactor = 0f;
            _textureFlowOffset1 = 0;
            _textureFlowOffset2 = 0;
            Atlas = null;
            _frameUVTopLeft = Vector2.Zero;
            _frameUVBottomRight = Vector2.Zero;
            _useFrame2 = false;
            _frameUVTopLeft2 = Vector2.Zero;
            _frameUVBottomRight2 = Vector2.Zero;
            FrameSize = Vector2.Zero;
            _addedParticles = 0;
        }

        /// <summary>
        /// A null atlas falls back to the full 0..1 UV range and a one-pixel frame size, and turns
        /// off the second frame.
        /// </summary>
        public void SetAtlas(SpriteAtlas atlas, int frame)
        {
            Atlas = atlas;
            if (Atlas != null)
            {
                Atlas.GetFrameUV(frame, out _frameUVTopLeft, out _frameUVBottomRight);
                Rectangle rect = Atlas.GetFrameRectangle(frame);
                FrameSize = new Vector2(rect.Width, rect.Height);
            }
            else
            {
                _frameUVTopLeft = Vector2.Zero;
                _frameUVBottomRight = Vector2.One;
                _useFrame2 = false;
                FrameSize = Vector2.One;
            }
        }

        /// <summary>
        /// The second frame is turned on only with an atlas, a non-negative index and a non-zero
        /// bottom-right UV; otherwise any earlier second frame is turned off. BlendMode2 changes
        /// only when the frame is turned on.
        /// </summary>
        public void SetFrame2(int frame2, BlendModeEnum blendMode)
        {
            if (Atlas != null && frame2 >= 0)
            {
                Atlas.GetFrameUV(frame2, out _frameUVTopLeft2, out _frameUVBottomRight2);
                if (_frameUVBottomRight2 != Vector2.Zero)
                {
                    _useFrame2 = true;
                    BlendMode2 = blendMode;
                }
                else _useFrame2 = false;
            }
            else _useFrame2 = false;
        }

        /// <summary>
        /// The whole strip shows the frame of the particle at index 0, refreshed on every Update.
        /// </summary>
        public void UpdateParticleAnimation()
        {
            if (Atlas != null && !Utils.IsNullOrEmpty(ParticleList))
            {
                int frame = ParticleList[0].Frame;
                Atlas.GetFrameUV(frame, out _frameUVTopLeft, out _frameUVBottomRight);
                Rectangle rect = Atlas.GetFrameRectangle(frame);
                FrameSize = new Vector2(rect.Width, rect.Height);
            }
        }

        // Check if we have ready texture to draw
        public Microsoft.Xna.Framework.Graphics.Texture2D Texture => Atlas?.Texture;

        // Check if any particles are inside
        public bool HasParticles { get { return !Utils.IsNullOrEmpty(ParticleList); } }

        // Get current frame either from Animator or fallback field
        public int Frame
        {
            // While an Animator is set, the setter has no visible effect, because the getter reads
            // the animator instead.
            get { return Animator != null ? Animator.AtlasFrame : _frame; }
            set { _frame = value; }
        }

        /// <summary>
        /// Returns the distance from the last particle to currPosition in texture widths, e.g. 64
        /// units with a 128-pixel texture gives 0.5; scaleX is not used.
        /// </summary>
        internal float GetTextureCoordXByLastParticle(ref Vector2 currPosition, float scaleX)
        {
            if (Texture != null && ParticleList.Count > 0)
            {
                var lastParticle = ParticleList.Last();
                return (currPosition - lastParticle.WorldPosition).Length() / Texture.Width;
            }
            return 0;
        }

        /// <summary>
        /// Converts distance into V units by frame height, e.g. 32 units with FrameSize.Y 64 gives
        /// 0.5; callers then divide by a Y scale.
        /// </summary>
        internal float GetTextureCoordYByParticle(Particle particle, Vector2 currPosition)
        {
            if (Texture != null)
                return (currPosition - particle.WorldPosition).Length() / FrameSize.Y;
            return 0;
        }

        /// <summary>
        /// The list is taken from the allocator on first use. AsFirst puts the particle at index 0,
        /// which becomes the first point of the strip; other modes append it.
        /// </summary>
        internal void AddParticle(Particle particle, SortModeEnum sortMode)
        {
            if (ParticleList == null)
                ParticleList = GameCore.Allocator.GetParticleList();

            if (sortMode == SortModeEnum.AsFirst)
                ParticleList.Insert(0, particle);
            else
                ParticleList.Add(particle);

            _addedParticles++;
        }

        public void Update(float elapsedTime)
        {
            // Dropping the cached world transform first makes WorldPosition follow any parent
            // movement since the last frame, both here and in Draw.
            ResetPrecalculations();
            UpdateParticleAnimation();

            // The recycling loop removes indices Count − 256 down to 0, so a list of 300 loses 45
            // particles and keeps 255; lists shorter than 256 skip it.
            if (HasParticles)
            {
                // Recycling
                for (int i = ParticleList.Count - _maxStripLineParticles; i >= 0; i--)
                {
                    ParticleList[i].Destroy();
                    GameCore.Allocator.DeleteParticle(ParticleList[i]);
                    ParticleList.RemoveAt(i);
                }

                for (int i = ParticleList.Count - 1; i >= 0; i--)
                {
                    Particle particle = ParticleList[i];
                    // Destroyed particles stay in the list as strip points and only get
                    // CompensateScrolling instead of a full Update.
                    if (particle.IsDestroyed)
                        particle.CompensateScrolling(elapsedTime);
                    else
                        particle.Update(elapsedTime);

                    if (particle.IsDestroyed)
                    {
                        // A destroyed particle is removed only when it is last or its successor is
                        // already destroyed. A destroyed particle before a live one therefore
                        // stays and keeps the strip joined, while a trailing run is cleared in one
                        // pass, since each removal makes the next one last.
                        if (i == ParticleList.Count - 1 || ParticleList[i + 1].IsDestroyed)
                        {
                            GameCore.Allocator.DeleteParticle(ParticleList[i]);
                            ParticleList.RemoveAt(i);
                        }
                    }
                }

                Debug.DebugInfo.StripLineParticles += ParticleList.Count;
                _textureFlowOffset1 -= TextureFlowSpeed1 * elapsedTime;
                _textureFlowOffset2 -= TextureFlowSpeed2 * elapsedTime;
            }
        }

        public void Draw(TriangleBatchTextured triangleBatch)
        {
            // When this strip's light factor differs from the shared effect's, the shared batch is
            // restarted with alpha blending and this strip's light factor; additive strips skip
            // this.
            if (LightFactor != GameCore.EffectLightBasic.LightFactor && BlendMode1 != BlendModeEnum.Additive)
            {
                GameCore.TriangleBatchTextured.End();
                GameCore.TriangleBatchTextured.Begin(BlendState.AlphaBlend, MyLayer.MyLevel.Camera.WorldMatrixCurrentLayer, SamplerState.LinearWrap, LightFactor);
            }
            if (HasParticles) DrawByParticles(triangleBatch);
        }

        public void DrawByParticles(TriangleBatchTextured triangleBatch)
        {
            int particleCount = ParticleList.Count;
            Vector2 nextParticlePosition = Vector2.Zero;
            Particle lastParticle = particleCount > 0 ? ParticleList[particleCount - 1] : null;

            // With a parent, one extra point at the strip's own world position joins the last
            // particle to the emitter. For point-shaped emitters it is offset by the mean of the
            // offset range, rotated by the emitter parent's world rotation in ParentStart mode.
            if (ParentTransformation != null && particleCount > 0)
            {
                particleCount++;
                if (lastParticle.Data.OffsetShape == ParticleEmitterShapeEnum.Point)
                {
                    Vector2 startOffset = lastParticle.Data.OffsetRange.GetAverage();
                    if (lastParticle.MyEmitter.Data.TransformationMode == TransformationMode.ParentStart)
                        startOffset = Vector2.Transform(startOffset, Matrix.CreateRotationZ(lastParticle.MyEmitter.ParentObject.WorldRotation));

                    nextParticlePosition = WorldPosition + startOffset;
                }
                else nextParticlePosition = WorldPosition;
            }
            // At least two points are needed to span any area; a single particle without a parent
            // draws nothing.
            if (particleCount < 2) return;

            float scaleY2 = 1, scaleX2 = 1;
            float fromTextureCoordinate = 0;
            float toTextureCoordinate = 0;
            Color lastParticleColor;

            // Two vertices per point; points whose direction is zero write none, so triangleCount
            // can end below the allocated size.
            var triangleStrip = GameCore.Allocator.GetBatchVertextTextured(particleCount * 2);
            int triangleCount = 0;

            for (int particleNum = 0; particleNum < particleCount; particleNum++)
            {
                Vector2 dir, currPosition, nextPosition;
                // An index equal to ParticleList.Count is the extra parent point. It uses the last
                // particle's zero-time scale and color, and is skipped when it sits exactly on the
                // last particle.
                if (particleNum == ParticleList.Count)
                {
                    currPosition = nextParticlePosition;
                    if (lastParticle.WorldPosition == currPosition) continue;

                    Vector2 scale = lastParticle.GetZeroTimeScale();
                    scaleX2 = (scale.X / 2f) * FrameSize.X;
                    scaleY2 = scale.Y;
                    lastParticleColor = lastParticle.GetZeroTimeColor();

                    float textureCoordYStep = GetTextureCoordYByParticle(lastParticle, currPosition) / scaleY2;
                    toTextureCoordinate -= textureCoordYStep;
                    fromTextureCoordinate -= textureCoordYStep;
                    dir = lastParticle.WorldPosition - currPosition;
                }
                else
                {
                    var particle = ParticleList[particleNum];
                    currPosition = particle.WorldPosition;
                    scaleX2 = (particle.Scale.X / 2f) * FrameSize.X;
                    lastParticleColor = particle.SpriteColor;
                    // The first point takes V from the values stored in the particle plus the flow
                    // offsets. Each later point subtracts its step and stores the result minus the
                    // offsets, so when index 0 is removed, the next particle already holds a
                    // matching base.
                    if (particleNum == 0)
                    {
                        toTextureCoordinate = particle.StripTextureCoordY + _textureFlowOffset1;
                        fromTextureCoordinate = particle.StripTextureCoordY2 + _textureFlowOffset2;
                    }
                    else
                    {
                        // The step uses the previous particle's Y scale, e.g. distance 32,
                        // FrameSize.Y 64 and Y scale 2 give a V step of 0.25.
                        scaleY2 = ParticleList[particleNum - 1].Scale.Y;
                        if (IsTextureCoordYFixed)
                        {
                            toTextureCoordinate -= scaleY2;
                            fromTextureCoordinate -= scaleY2;
                        }
                        else
                        {
                            float textureCoordYStep = GetTextureCoordYByParticle(ParticleList[particleNum - 1], currPosition) / scaleY2;
                            toTextureCoordinate -= textureCoordYStep;
                            fromTextureCoordinate -= textureCoordYStep;
                        }
                        particle.StripTextureCoordY = toTextureCoordinate - _textureFlowOffset1;
                        particle.StripTextureCoordY2 = fromTextureCoordinate - _textureFlowOffset2;
                    }

                    // When parented, the last particle points toward the strip's own position;
                    // otherwise nextPosition equals currPosition and dir2 below is zero.
                    if (particleNum == ParticleList.Count - 1)
                    {
                        if (ParentTransformation != null)
                            nextPosition = WorldPosition;
                        else
                            nextPosition = currPosition;
                    }
                    else nextPosition = ParticleList[particleNum + 1].WorldPosition;

                    // Interior points use the sum of the two normalized segment directions, so the
                    // edge bends along their bisector instead of following one segment.
                    if (particleNum > 0)
                    {
                        Vector2 dir1 = ParticleList[particleNum - 1].WorldPosition - currPosition;
                        if (dir1 != Vector2.Zero) dir1.Normalize();

                        Vector2 dir2 = currPosition - nextPosition;
                        if (dir2 != Vector2.Zero) dir2.Normalize();
                        dir = dir2 + dir1;
                    }
                    else
                    {
                        dir = currPosition - nextPosition;
                        if (LastZeroAlpha) lastParticleColor = Color.Transparent;
                    }
                }

                // Neighbours that are opposite or coincident can cancel to a zero direction; such
                // points produce no vertices.
                if (dir != Vector2.Zero)
                {
                    dir.Normalize();

                    triangleStrip[triangleCount].OriginalColor = lastParticleColor;
                    triangleStrip[triangleCount].Color = Utils.GetColorByBlendMode(lastParticleColor, BlendMode1);
                    // The perpendicular (-dir.Y, dir.X) and its negation place the edge vertices
                    // scaleX2 to each side, e.g. Scale.X 2 with FrameSize.X 16 gives 16 units per
                    // side, a 32-unit wide strip.
                    triangleStrip[triangleCount].Position = currPosition + new Vector2(-dir.Y, dir.X) * scaleX2;
                    triangleStrip[triangleCount].TextureCoordinate.X = _frameUVTopLeft.X;
                    triangleStrip[triangleCount].TextureCoordinate.Y = toTextureCoordinate;
                    triangleStrip[triangleCount].TextureCoordinateY2 = fromTextureCoordinate;
                    triangleCount++;

                    triangleStrip[triangleCount].OriginalColor = lastParticleColor;
                    triangleStrip[triangleCount].Color = triangleStrip[triangleCount - 1].Color;
                    triangleStrip[triangleCount].Position = currPosition + new Vector2(dir.Y, -dir.X) * scaleX2;
                    triangleStrip[triangleCount].TextureCoordinate.X = _frameUVBottomRight.X;
                    triangleStrip[triangleCount].TextureCoordinate.Y = toTextureCoordinate;
                    triangleStrip[triangleCount].TextureCoordinateY2 = fromTextureCoordinate;
                    triangleCount++;
                }
            }

            triangleBatch.DrawStrip(triangleStrip, triangleCount, Texture);

            // The second pass reuses the positions. It recolors from OriginalColor only when the
            // blend modes differ, and sets U by vertex parity, which matches the first pass
            // because vertices are always written in left-right pairs. It then moves the second V
            // into V.
            if (_useFrame2)
            {
                if (BlendMode1 != BlendMode2)
                {
                    for (int i = triangleCount - 1; i >= 0; i--)
                        triangleStrip[i].Color = Utils.GetColorByBlendMode(triangleStrip[i].OriginalColor, BlendMode2);
                }
                for (int i = triangleCount - 1; i >= 0; i--)
                {
                    if (i % 2 == 0) triangleStrip[i].TextureCoordinate.X = _frameUVTopLeft2.X;
                    else triangleStrip[i].TextureCoordinate.X = _frameUVBottomRight2.X;

                    triangleStrip[i].TextureCoordinate.Y = triangleStrip[i].TextureCoordinateY2;
                }
                triangleBatch.DrawStrip(triangleStrip, triangleCount, Texture);
            }
            GameCore.Allocator.DeleteBatchVertextTextured(triangleStrip);
        }

        /// <summary>
        /// Only clears the parent link and sets the flag; unlike ChangeParentTransformation,
        /// Position is not converted out of parent space.
        /// </summary>
        public void Destroy()
        {
            ParentTransformation = null;
            IsDestroyed = true;
        }
    }
}
