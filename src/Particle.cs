/*
 * Sorts particles into buckets by light factor and draws them, and simulates each particle from
 * spawn to destruction. Particle.Init prepares a reused particle from emitter data by choosing its
 * lifetime, scale and a static or animated atlas frame. Update then advances its timer, applies
 * time curves for color, alpha, scale and velocity, and integrates velocity and force. It destroys
 * the particle on expiry, on parent loss or, optionally, past the screen's left edge.
 * DrawParticleList passes a whole list to one static ParticleListRenderer, which orders buckets by
 * ascending light factor. That renderer opens one normal batch per bucket inside a single additive
 * batch, and clears stored references once per distinct GameCore.FrameTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel
{
    /// <summary>
    /// Draw is the entry point: it runs SplitIntoBuckets, growing the bucket array whenever that
    /// runs out, and then draws each live bucket in order.
    /// </summary>
    internal class ParticleListRenderer
    {
        /// <summary>
        /// Holds the particles of one list that share an exact light factor, in list order.
        /// </summary>
        private class ParticleBucket
        {
            /// <summary>
            /// Sized to the whole list's count in Initialize, so AddParticle cannot run past the
            /// end even if every particle lands in this one bucket.
            /// </summary>
            private Particle[] _particles;
            internal float      _lightFactor;
            private int         _count;
            /// <summary>
            /// High-water mark of slots filled since the array was allocated. It lets Clear null
            /// every slot that may still hold a reference after a later Initialize has reset
            /// _count.
            /// </summary>
            private int         _maxCount;

            /// <summary>
            /// Light factors are compared with exact float equality, so 0.5 and 0.5000001 go to
            /// different buckets. Returning false lets the caller try the next bucket.
            /// </summary>
            internal bool AddParticle(Particle p)
            {
                if (p.Data.LightFactor != _lightFactor)
                {
                    return false;
                }

                _particles[_count++] = p;

                return true;
            }

            /// <summary>
            /// The old count is folded into _maxCount before _count restarts at 1. The same bucket
            /// can be refilled several times per frame, once per list drawn, while Clear only runs
            /// when the frame changes.
            /// </summary>
            internal void Initialize(List<Particle> particleList, Particle p)
            {
                if (_particles == null || _particles.Length < particleList.Count)
                {
                    _particles = new Particle[particleList.Count];
                    _maxCount = 0;
                }
                else
                {
                    _maxCount = Math.Max(_maxCount, _count);
                }

                _particles[0] = p;
                _lightFactor = p.Data.LightFactor;

                _count = 1;
            }

            /// <summary>
            /// The normal batch is begun lazily on the first non-additive particle, so a bucket of
            /// only additive particles opens none. Additive particles go into the caller's batch,
            /// which stays open across all buckets.
            /// </summary>
            internal void Draw(Layer layer, SpriteBatch additiveBatch, SpriteBatch normalBatch)
            {
                bool normalBatchOpen = false;

                for (int i = 0; i < _count; i++)
                {
                    Particle p = _particles[i];

                    if (p.IsAdditive)
                    {
                        p.Draw(additiveBatch);
                    }
                    else
                    {
                        if (!normalBatchOpen)
                        {
                            GameCore.EffectParticle.SetLightFactor(layer, _lightFactor);

                            // A zero light factor uses SpriteBatch's built-in effect. Any other
                            // value uses the particle effect that SetLightFactor has just
                            // configured.
                            if (_lightFactor == 0)
                            {
                                normalBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, GameCore.RasterizerState, null, layer.MyLevel.Camera.WorldMatrixCurrentLayer);
                            }
                            else
                            {
                                normalBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, GameCore.RasterizerState, GameCore.EffectParticle.MyEffect, layer.MyLevel.Camera.WorldMatrixCurrentLayer);
                            }

                            normalBatchOpen = true;
                        }

                        p.Draw(normalBatch);
                    }
                }

                if (normalBatchOpen)
                {
                    // Ending per bucket flushes its deferred sprites before the next bucket sets a
                    // different light factor on the shared effect.
                    normalBatch.End();
                }
            }

            /// <summary>
            /// Nulls every slot up to the high-water mark so the shared renderer lets go of last
            /// frame's particles. Buckets fresh from Allocate have no array yet and return at once.
            /// </summary>
            internal void Clear()
            {
                if (_particles == null)
                {
                    return;
                }

                _maxCount = Math.Max(_maxCount, _count);
                Array.Clear(_particles, 0, _maxCount);
            }
        }

        /// <summary>
        /// Only the first _bucketsUsed entries are live, kept sorted by ascending light factor.
        /// </summary>
        private ParticleBucket[]  _buckets;
        private int               _bucketsUsed;
        /// <summary>
        /// A FrameTime different from this value means a new frame, so stale references are
        /// cleared.
        /// </summary>
        private float             _lastFrame;
        private SpriteBatch       _spriteBatchNormal = new SpriteBatch(GameCore.GraphicsDeviceStatic);
        private SpriteBatch       _spriteBatchAdditive = new SpriteBatch(GameCore.GraphicsDeviceStatic);

        internal ParticleListRenderer()
        {
            Allocate(16);
        }

        /// <summary>
        /// Replaces the array with new, empty buckets and drops the old ones, so each bucket
        /// reallocates its particle array on first use.
        /// </summary>
        private void Allocate(int bucketCount)
        {
            _buckets = new ParticleBucket[bucketCount];

            for (int i = 0; i < bucketCount; i++)
            {
                _buckets[i] = new ParticleBucket();
            }
        }


        /// <summary>
        /// Each particle tries the live buckets in order; if none matches its light factor, a new
        /// bucket is started and inserted in sorted position. Returns false as soon as a bucket is
        /// needed and none is left. _bucketsUsed is reset at the top so a retry starts the split
        /// over.
        /// </summary>
        private bool SplitIntoBuckets(List<Particle> particleList)
        {
            _bucketsUsed = 0;

            foreach (Particle p in particleList)
            {
                int  bucketIndex;

                for (bucketIndex = 0; bucketIndex < _bucketsUsed; bucketIndex++)
                {
                    if (_buckets[bucketIndex].AddParticle(p))
                    {
                        break;
                    }
                }

                if (bucketIndex == _bucketsUsed)
                {
                    // We need a new bucket
                    if (_bucketsUsed >= _buckets.Length)
                    {
                        return false;
                    }

                    ParticleBucket  bucket = _buckets[_bucketsUsed];

                    bucket.Initialize(particleList, p);

                    for (bucketIndex = 0; bucketIndex < _bucketsUsed; bucketIndex++)
                    {
                        // Insertion step. Example: live factors [0, 0.5, 1] and a new 0.7 bucket
                        // sitting in slot 3; the loop stops at index 2, Array.Copy moves the 1
                        // bucket into slot 3 over the new bucket's reference, and the new bucket
                        // is stored at slot 2, giving [0, 0.5, 0.7, 1] with no bucket lost. If no
                        // factor is larger, it stays at the end.
                        if (bucket._lightFactor < _buckets[bucketIndex]._lightFactor)
                        {
                            // found
                            Array.Copy(_buckets, bucketIndex, _buckets, bucketIndex + 1, _bucketsUsed - bucketIndex);
                            _buckets[bucketIndex] = bucket;
                            break;
                        }
                    }

                    _bucketsUsed++;

                    Debug.DebugInfo.CurrentLayer.AddParticleFactor(p.Data.LightFactor);
                }
            }

            return true;
        }


        /// <summary>
        /// Null or empty lists draw nothing and do not trigger the per-frame clear.
        /// </summary>
        internal void Draw(Layer layer, List<Particle> particleList)
        {
            if (particleList == null || particleList.Count == 0)
            {
                return;
            }

            if (_lastFrame != GameCore.FrameTime)
            {
                _lastFrame = GameCore.FrameTime;
                Clear();
            }

            // Example: with 16 buckets and 20 distinct light factors, the first split fails on the
            // 17th factor. Allocate(32) then replaces the buckets and the second split succeeds.
            while (!SplitIntoBuckets(particleList))
            {
                Allocate(_buckets.Length * 2);
            }

            Debug.DebugInfo.CurrentLayer.ListParticleBegins += _bucketsUsed;

            GameCore.EffectParticle.SetShadowFactor(layer.ShadowMapFactor);
            GameCore.EffectParticle.SetHitFactor(0);

            // Deferred mode queues sprites until End, so all additive particles of the list are
            // drawn after every bucket's normal batch has been flushed.
            _spriteBatchAdditive.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, GameCore.RasterizerState, null, layer.MyLevel.Camera.WorldMatrixCurrentLayer);

            for (int i = 0; i < _bucketsUsed; i++)
            {
                _buckets[i].Draw(layer, _spriteBatchAdditive, _spriteBatchNormal);
            }

            _spriteBatchAdditive.End();
        }

        internal void Clear()
        {
            foreach (ParticleBucket pb in _buckets)
            {
                pb.Clear();
            }
        }
    }

    /// <summary>
    /// Init prepares a particle object for reuse, and ClearParticle hands its sprite renderer back
    /// to the allocator.
    /// </summary>
    public class Particle : Transformation
    {
        /// <summary>
        /// One renderer is shared by every call to DrawParticleList.
        /// </summary>
        private static ParticleListRenderer ParticleListRenderer = new ParticleListRenderer();

        public float                CreateTime;
        public float                RotationSpeed;
        public Vector2              Velocity;
        public float                StartupVelocityRotation;
        public Vector2              Force;
        public Vector2              ForceVelocity;
        public string               Text;
        public float                LifeTime;
        public float                StripTextureCoordY;
        public float                StripTextureCoordY2;
        public Color                StartupColor;
        public float                StartupRotation;
        public Vector2              StartupScale;
        public Vector2              StartupVelocity;
        public bool                 IsDestroyed;
        public ParticleEmitterData  Data;
        public ParticleEmitter      MyEmitter;
        public BlendModeEnum        BlendMode = BlendModeEnum.Default;
        public SpriteEffects        SpriteEffects = SpriteEffects.None;

        /// <summary>
        /// The setter writes both the sprite renderer and Color so the two stay in step.
        /// </summary>
        public Color                SpriteColor
        {
            get { return _spriteRenderer != null ? _spriteRenderer.Color : Color; }
            set
            {
                if (_spriteRenderer != null)
                {
                    _spriteRenderer.Color = value;
                }

                Color = value;
            }
        }

        /// <summary>
        /// A BlendMode set on the particle wins, and Default defers to the emitter data. Since
        /// &amp;&amp; binds tighter than ||, the second test reads Default-and-data-Additive.
        /// </summary>
        public bool IsAdditive
        {
            get { return BlendMode == BlendModeEnum.Additive || BlendMode == BlendModeEnum.Default && Data.BlendMode == BlendModeEnum.Additive; }
        }

        private Vector2             _textSize;

        private int                 _frame;
        /// <summary>
        /// With a sprite renderer, the frame is read from it, since its animator may advance it.
        /// _frame keeps the value when there is no renderer.
        /// </summary>
        public int Frame
        {
            get { return _spriteRenderer != null ? _spriteRenderer.Frame : _frame; }
            set
            {
                _frame = value;

                if (_spriteRenderer != null)
                {
                    _spriteRenderer.Frame = _frame;
                }
            }
        }

        private SpriteRenderer      _spriteRenderer;
        protected float             _timer = 0;
        private int                 _alphaFunctionIndex = 0;
        private int                 _scaleFunctionIndex = 0;
        private int                 _speedFunctionIndex = 0;
        private int                 _colorFunctionIndex = 0;

        public Particle()
        {
        }

        /// <summary>
        /// Frame choice: a zero AnimDuration picks one random static frame from FrameArray, or
        /// frame 0 when that array is empty. Otherwise the whole FrameArray is animated.
        /// </summary>
        public void Init(ParticleEmitterData data, Vector2 position)
        {
            ClearTransformation(true);

            Data = data;
            _timer = 0;
            _alphaFunctionIndex = 0;
            _scaleFunctionIndex = 0;
            _speedFunctionIndex = 0;
            _colorFunctionIndex = 0;

            Text = null;
            _textSize = Vector2.Zero;

            StartupVelocityRotation = 0;

            StripTextureCoordY = 1;
            StripTextureCoordY2 = 1;
            SpriteEffects = SpriteEffects.None;

            Position = position;

            Force = Vector2.Zero;
            ForceVelocity = Vector2.Zero;

            LifeTime = Data.LifeTimeRange.GetRandom();

            if ( Data.SameScaleXY )
            {
                Scale.X = Scale.Y = Data.ScaleRange.GetRandomX();
            }
            else
            {
                Scale = Data.ScaleRange.GetRandom();
            }

            int[]    frameArray = null;
            int      defaultFrame = -1;

            if (Data.AnimDuration.IsZero)
            {
                if (!Data.FrameArray.IsNullOrEmpty())
                {
                    defaultFrame = Data.FrameArray.GetRandomItem();
                }
                else
                {
                    defaultFrame = 0;
                }
            }
            else
            {
                frameArray = Data.FrameArray;
            }

            // A sprite renderer is taken from the allocator only when there is an atlas and some
            // frame source. Otherwise Draw falls back to Text, if any.
            if (Data.Atlas != null)
            {
                if (frameArray != null || defaultFrame >= 0)
                {
                    float duration = 0;

                    // A positive AnimDuration is in milliseconds and is converted to seconds. As a
                    // per-frame delay, 100 ms over 4 frames gives 0.1 * 4 = 0.4 s per cycle. A
                    // negative From spans the lifetime, and a From of zero leaves duration at 0.
                    if (Data.AnimDuration.From > 0)
                    {
                        duration = Data.AnimDuration.GetRandom() / 1000;

                        if (Data.IsAnimDurationAsDelay && frameArray != null)
                        {
                            duration *= frameArray.Length;
                        }
                    }
                    else if (Data.AnimDuration.From < 0)
                    {
                        duration = LifeTime;
                    }

                    _spriteRenderer = GameCore.Allocator.GetSpriteRenderer(Data.Atlas);

                    // Animation needs a positive duration and at least two frames. Otherwise
                    // frameArray[0] is shown statically, and an empty array leaves the renderer's
                    // frame untouched.
                    if (frameArray != null && frameArray.Length != 0)
                    {
                        if (duration > 0 && frameArray.Length > 1)
                        {
                            _spriteRenderer.CreateAnimator(frameArray, duration, Data.IsLooped);
                        }
                        else
                        {
                            _spriteRenderer.Frame = frameArray[0];
                        }
                    }
                    else if (defaultFrame >= 0)
                    {
                        _spriteRenderer.Frame = defaultFrame;
                    }
                }
            }

            IsDestroyed = false;
        }

        /// <summary>
        /// The renderer reference is cleared after release so a later Update or Draw cannot touch
        /// it.
        /// </summary>
        public void ClearParticle()
        {
            ClearTransformation(false);

            if (_spriteRenderer != null)
            {
                GameCore.Allocator.DeleteSpriteRenderer(_spriteRenderer);
                _spriteRenderer = null;
            }
        }

        /// <summary>
        /// In ParentStart mode, only the parent's current world position is followed. The parent's
        /// rotation and scale do not turn or resize the particle.
        /// </summary>
        public override Matrix WorldMatrix
        {
            get
            {
                if (Data.TransformationMode == TransformationMode.ParentStart && ParentTransformation != null)
                {
                    return GetLocalMatrix() * Matrix.CreateTranslation(ParentTransformation.WorldPosition.X, ParentTransformation.WorldPosition.Y, 0);
                }

                return base.WorldMatrix;
            }
        }

        private void UpdateTimeFunctions()
        {
            // Normalized life in 0..1, because Update clamps _timer to LifeTime. For lifetimes of
            // 99.999 or more the timer never advances, so every curve stays at time 0.
            var  timeNormalized = _timer / LifeTime;  // Particle does not have time scale now.

            if (Data.TimeFunctionColorList != null && Data.TimeFunctionColorList.Count > 0)
            {
                UpdateColorTimeFunction(timeNormalized);
            }

            if (Data.TimeFunctionAlphaList != null && Data.TimeFunctionAlphaList.Count > 0)
            {
                UpdateAlphaTimeFunction(timeNormalized);
            }

            if (Data.TimeFunctionScaleList != null && Data.TimeFunctionScaleList.Count > 0)
            {
                UpdateScaleTimeFunction(timeNormalized);
            }

            if (Data.TimeFunctionVelocityList != null && Data.TimeFunctionVelocityList.Count > 0)
            {
                UpdateSpeedTimeFunction(timeNormalized);
            }
            else
            {
                // Without a velocity curve, the particle moves at StartupVelocity, which
                // StopWithParent may be decaying.
                Velocity = StartupVelocity;
            }
        }

        /// <summary>
        /// Pattern shared by the four curve updaters. Before the first segment starts, the value
        /// ramps linearly from its startup value to that segment's StartValue. Afterwards the
        /// current segment drives it. The index advances at most one segment per call, so skipped
        /// segments are caught up over later frames. Past the last segment, time is held at its
        /// end.
        /// </summary>
        private void UpdateScaleTimeFunction(float time)
        {
            _scaleFunctionIndex = Utils.Clamp(_scaleFunctionIndex, 0, Data.TimeFunctionScaleList.Count - 1);

            var  function = Data.TimeFunctionScaleList[_scaleFunctionIndex];

            // Example: StartTime 0.2 and time 0.05 give a factor of 0.25, a quarter of the way to
            // StartValue. This branch needs time below StartTime, so StartTime is positive for
            // non-negative time and the division is defined.
            if (_scaleFunctionIndex == 0 && time < function.StartTime)
            {
                var valueDelta = function.StartValue - StartupScale;

                Scale = StartupScale + valueDelta * (time / function.StartTime);
                return;
            }

            if (time >= function.StartTime + function.Duration)
            {
                if (_scaleFunctionIndex < Data.TimeFunctionScaleList.Count - 1)
                {
                    _scaleFunctionIndex++;
                    function = Data.TimeFunctionScaleList[_scaleFunctionIndex];
                }
                else
                {
                    time = function.StartTime + function.Duration;
                }
            }

            var  timeValue = function.GetValue(time);

            Scale = StartupScale * timeValue;
        }

        private void UpdateSpeedTimeFunction(float time)
        {
            _speedFunctionIndex = Utils.Clamp(_speedFunctionIndex, 0, Data.TimeFunctionVelocityList.Count - 1);

            var    function = Data.TimeFunctionVelocityList[_speedFunctionIndex];
            Vector2  timeValue;

            if (_speedFunctionIndex == 0 && time < function.StartTime)
            {
                var valueDelta = function.StartValue - StartupVelocity;

                Velocity = StartupVelocity + valueDelta * (time / function.StartTime);
                return;
            }

            if (time >= function.StartTime + function.Duration)
            {
                if (_speedFunctionIndex < Data.TimeFunctionVelocityList.Count - 1)
                {
                    _speedFunctionIndex++;
                    function = Data.TimeFunctionVelocityList[_speedFunctionIndex];
                }
                else
                {
                    time = function.StartTime + function.Duration;
                }
            }

            timeValue = function.GetValue(time);

            // The velocity is rotated back by StartupVelocityRotation, scaled per axis, then
            // rotated forward again. This makes the x and y multipliers act along the unrotated
            // axes.
            if (StartupVelocityRotation != 0)
            {
                Velocity = Utils.RotateVector2(Utils.RotateVector2(StartupVelocity, -StartupVelocityRotation) * timeValue, StartupVelocityRotation);
            }
            else
            {
                Velocity = StartupVelocity * timeValue;
            }
        }

        /// <summary>
        /// The segment value multiplies StartupColor.A and the result is capped at 255. Example: A
        /// 200 with a value of 0.5 gives 100, while 1.5 gives 300, capped to 255.
        /// </summary>
        private void UpdateAlphaTimeFunction(float time)
        {
            // Sentinel: a negative result leaves Alpha unchanged instead of wrapping in the byte
            // cast.
            var    newAlpha = -1.0f;

            _alphaFunctionIndex = Utils.Clamp(_alphaFunctionIndex, 0, Data.TimeFunctionAlphaList.Count - 1);

            var  function = Data.TimeFunctionAlphaList[_alphaFunctionIndex];

            if (_alphaFunctionIndex == 0 && time < function.StartTime)
            {
                var  valueDelta = function.StartValue - StartupColor.A;

                newAlpha = StartupColor.A + valueDelta * (time / function.StartTime);
            }
            else
            {
                if (time >= function.StartTime + function.Duration)
                {
                    if (_alphaFunctionIndex < Data.TimeFunctionAlphaList.Count - 1)
                    {
                        _alphaFunctionIndex++;
                        function = Data.TimeFunctionAlphaList[_alphaFunctionIndex];
                    }
                    else
                    {
                        time = function.StartTime + function.Duration;
                    }
                }

                newAlpha = MathHelper.Min(255.0f, StartupColor.A * function.GetValue(time));
            }

            if (newAlpha >= 0)
            {
                Alpha = (byte)newAlpha;

                if (_spriteRenderer != null)
                {
                    _spriteRenderer.Color = Color;
                }
            }
        }

        /// <summary>
        /// Predicts the color the curves give at time 0 without running them. RGB comes from the
        /// first color segment when it starts at 0. Alpha is StartupColor.A scaled by the first
        /// alpha segment when that starts at 0, clamped to 0..255.
        /// </summary>
        public Color GetZeroTimeColor()
        {
            Color  zeroTimeColor;

            if (Data.TimeFunctionColorList == null || Data.TimeFunctionColorList.Count == 0 || Data.TimeFunctionColorList[0].StartTime > 0)
            {
                zeroTimeColor = StartupColor;
            }
            else
            {
                zeroTimeColor = Data.TimeFunctionColorList[0].GetValue(0);
            }

            zeroTimeColor.A = StartupColor.A;

            if (Data.TimeFunctionAlphaList != null && Data.TimeFunctionAlphaList.Count > 0 && Data.TimeFunctionAlphaList[0].StartTime == 0)
            {
                zeroTimeColor.A = (byte)Utils.Clamp(zeroTimeColor.A * Data.TimeFunctionAlphaList[0].GetValue(0), 0f, 255f);
            }

            return zeroTimeColor;
        }

        /// <summary>
        /// StartupScale is multiplied by the first scale segment's value only when that segment
        /// starts at time 0.
        /// </summary>
        public Vector2 GetZeroTimeScale()
        {
            if (Data.TimeFunctionScaleList == null || Data.TimeFunctionScaleList.Count == 0 || Data.TimeFunctionScaleList[0].StartTime > 0)
            {
                return StartupScale;
            }
            else
            {
                return StartupScale * Data.TimeFunctionScaleList[0].GetValue(0);
            }
        }

        /// <summary>
        /// Unlike scale, R, G and B are ramped separately, and the segment's color is applied as-is
        /// rather than as a multiplier. Alpha is left to the alpha curve.
        /// </summary>
        private void UpdateColorTimeFunction(float time)
        {
            _colorFunctionIndex = Utils.Clamp(_colorFunctionIndex, 0, Data.TimeFunctionColorList.Count - 1);

            var  function = Data.TimeFunctionColorList[_colorFunctionIndex];

            if (_colorFunctionIndex == 0 && time < function.StartTime)
            {
                var   rDelta = function.StartR - StartupColor.R;
                var   gDelta = function.StartG - StartupColor.G;
                var   bDelta = function.StartB - StartupColor.B;

                // Example: startup red 100, StartR 200, at half of StartTime gives 100 + 100 * 0.5
                // = 150.
                var  timeFactor = (time / function.StartTime);

                SetColorRGB((byte)(StartupColor.R + rDelta * timeFactor), (byte)(StartupColor.G + gDelta * timeFactor), (byte)(StartupColor.B + bDelta * timeFactor));

                if (_spriteRenderer != null)
                {
                    _spriteRenderer.Color = Color;
                }

                return;
            }
          

            if (time >= function.StartTime + function.Duration)
            {
                if (_colorFunctionIndex < Data.TimeFunctionColorList.Count - 1)
                {
                    _colorFunctionIndex++;
                    function = Data.TimeFunctionColorList[_colorFunctionIndex];
                }
                else
                {
                    time = function.StartTime + function.Duration;
                }
            }

            var color = function.GetValue(time);

            SetColorRGB(color.R, color.G, color.B);

            if (_spriteRenderer != null)
            {
                _spriteRenderer.Color = Color;
            }
        }

        public void Destroy()
        {
            IsDestroyed = true;
        }

        /// <summary>
        /// Stays 0 for lifetimes of 99.999 or more, whose timer never advances.
        /// </summary>
        public float GetLifePercentage()
        {
            return _timer / LifeTime;
        }

        /// <summary>
        /// Applies only to parentless particles outside the editor. ParentThrowVelocity adds the
        /// main part's throw velocity. Full always adds the level scroll speed, ByLevel does so
        /// only when the level sets AlwaysCompensateScrolling, and Normal only while the emitter
        /// lives.
        /// </summary>
        public void CompensateScrolling(float elapsedTime)
        {
            if (MyEmitter != null && ParentTransformation == null && !GameCore.IsEditorEnabled)
            {
                if (Data.CompensateLevelScrollingMode == CompensateScrollingModeEnum.ParentThrowVelocity)
                {
                    Position += MyEmitter.MainPart.ParentThrowVelocity * elapsedTime;
                }
                else if (Data.CompensateLevelScrollingMode == CompensateScrollingModeEnum.Full ||
                        (Data.CompensateLevelScrollingMode == CompensateScrollingModeEnum.ByLevel && MyEmitter.MyLevel.AlwaysCompensateScrolling) ||
                        (Data.CompensateLevelScrollingMode == CompensateScrollingModeEnum.Normal && !MyEmitter.IsDestroyed))
                {
                    Position += MyEmitter.MyLevel.ScrollSpeed * elapsedTime;
                }
            }
        }

        /// <summary>
        /// Rotation uses last update's velocity, since the curves run after it. Position then gets
        /// curve velocity, scrolling compensation and force velocity, in that order. A particle
        /// that expires here still finishes the update; only parent loss with DestroyWithParent and
        /// the left-edge test return early.
        /// </summary>
        public virtual void Update(float elapsedTime)
        {
            // Lifetimes of 99.999 or more are treated as endless: expiry never destroys them.
            if (LifeTime < 99.999f)
            {
                _timer += elapsedTime;

                if (_timer > LifeTime)
                {
                    _timer = LifeTime;
                    Destroy();
                }
            }

            if (MyEmitter == null || MyEmitter.ParentObject == null || MyEmitter.ParentObject.IsDestroyed)
            {
                if (Data.DestroyMode == ParticleDestroyModeEnum.DestroyWithParent)
                {
                    Destroy();
                    return;
                }
                else if (Data.DestroyMode == ParticleDestroyModeEnum.StopWithParent)
                {
                    // Each velocity is passed a step of 10 × its length × elapsedTime toward zero;
                    // at 60 fps that step is a sixth of the current speed.
                    Utils.ChangeValueToTarget(ref Velocity, Vector2.Zero, Velocity.Length() * 10 * elapsedTime);
                    Utils.ChangeValueToTarget(ref StartupVelocity, Vector2.Zero, StartupVelocity.Length() * 10 * elapsedTime);
                }
            }

            // A particle created on the level's current tick gets zero elapsed time for the motion
            // below, so it first draws where it spawned. Its timer was already advanced above.
            if (MyEmitter != null && CreateTime == MyEmitter.MyLevel.Timer)
            {
                elapsedTime = 0;
            }

            ResetPrecalculations();

            if (Data.RotationMode == RotationMode.ByVelocityContinual)
            {
                Rotation = Utils.GetRotationFromZero(Velocity) + StartupRotation;
            }
            else
            {
                Rotation += RotationSpeed * elapsedTime;
            }

            UpdateTimeFunctions();

            Position += Velocity * elapsedTime;

            CompensateScrolling(elapsedTime);

            if (ParentTransformation != null && ParentTransformation.WorldRotation != 0)
            {
                // Force is rotated by the negative of the parent's world rotation before it is
                // integrated.
                ForceVelocity += Utils.RotateVector2(Force, -ParentTransformation.WorldRotation) * elapsedTime;
            }
            else
            {
                ForceVelocity += Force * elapsedTime;
            }

            // ForceVelocity accumulates until Init zeroes it, so a constant Force gives steadily
            // growing speed.
            Position += ForceVelocity * elapsedTime;

            // Tests the sprite's right edge: the frame width right of the pivot, scaled. Example:
            // a 64-wide frame with pivot 16 at scale 2 reaches 96 units right of Position.X. This
            // uses the current level's camera, not the layer's.
            if (Data.DestroyOnLeftEdge && _spriteRenderer != null)
            {
                if (GameCore.CurrentLevel.Camera.CurrentLayerPosToScreen(new Vector2(Position.X + (_spriteRenderer.FrameRectangle.Width - _spriteRenderer.FramePivot.X) * Scale.X, Position.Y)).X < GameCore.CurrentLevel.Camera.ViewTopLeftOnScreen.X)
                {
                    Destroy();
                    return;
                }
            }

            if (_spriteRenderer != null)
            {
                _spriteRenderer.Update(elapsedTime);
            }
        }

        /// <summary>
        /// Atlas sprites take priority over Text, and only they count toward the debug particle
        /// total.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            if (_spriteRenderer != null && _spriteRenderer.Atlas != null)
            {
                _spriteRenderer.Atlas.DrawFrameFlipable(spriteBatch, Frame, Color, WorldTransformation, _spriteRenderer.Texture, BlendMode, SpriteEffects);
                Debug.DebugInfo.CurrentLayer.Particles++;
            }
            else if (Text != null )
            {
                // The text size is measured once and cached; Init zeroes the cache when the
                // particle is reused.
                if (_textSize == Vector2.Zero)
                {
                    _textSize = GameCore.FontNoBorder.MeasureFont(Text);
                }
                
                // Y is raised by half the scaled text height so the text's middle sits on
                // Position.Y.
                GameCore.FontNoBorder.Write(spriteBatch, Text, Position.X, Position.Y - _textSize.Y * Scale.Y / 2, Scale, Color, TextAlign.Center, 0, 1f, -1f, BlendModeEnum.Normal);
            }
        }

        /// <summary>
        /// Every call goes through the one static renderer, whose buckets are rebuilt for each
        /// list.
        /// </summary>
        public static void DrawParticleList(Layer layer, List<Particle> particleList)
        {
            ParticleListRenderer.Draw(layer, particleList);
        }
    }
}
