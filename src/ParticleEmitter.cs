/*
 * Spawns particles for a parent game object on a timed schedule and places each one in a draw list
 * chosen by its ParticleSpace. Update first runs down a one-time begin delay, then a repeating
 * delay timer; each time that timer runs out it calls Emit. Emit spends one unit of a random loop
 * budget and builds a burst of particles whose offset, color, velocity and rotation come from the
 * emitter data and the parent's transform. Each particle then goes to a layer, an object part, the
 * level distortion list or a strip line. Prewarm repeats Update with a fixed step while collecting
 * the new particles so they can be advanced too. Destroy adds one final transparent particle to an
 * active strip line before destroying it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel
{
    public class ParticleEmitter
    {
        public ParticleEmitterData Data = null; //< Emitter data. Position, count, delay, etc.
        public GameObject ParentObject { get; private set; } //< Parent object
        public GameObject MainPart { get; private set; } //< Main part of parent object
        public ParticleSpace Space = ParticleSpace.MyLayerFront; //< Emitter layer
        public GameLevel MyLevel => ParentObject?.MyLayer == null ? GameCore.CurrentLevel : ParentObject.MyLayer.MyLevel; //< Emitter level
        public Layer MyLayer => ParentObject?.MyLayer == null ? MyLevel.CurrentLayer : ParentObject.MyLayer; //< Emitter layer
        public StripLine StripLine = null; //< if emitter has stripline
        /// <summary>
        /// Drawn once from BeginDelayRange in the constructor and never redrawn by Reset. While it
        /// is above zero, Update emits nothing.
        /// </summary>
        public float BeginTimer = 0; //< Timer for BeginDelay
        public bool IsDestroyed = false;
        public bool IsEnabled = true;
        public bool IsPrewarmed = false; //< if emitter is prewarmed
        public bool IsEmitedByBehavior = false; //< if emitter is emitted by behavior
        /// <summary>
        /// Holds the last mode given out under Alternate. Starting at Additive makes the first
        /// alternated particle Normal.
        /// </summary>
        private BlendModeEnum _alternateBlendMode = BlendModeEnum.Additive;
        /// <summary>
        /// Counts down in Update; when it reaches zero or below, a burst is emitted. Starting at 0
        /// means the first Update after the begin delay emits at once.
        /// </summary>
        private float _timer = 0;
        /// <summary>
        /// The remaining number of Emit calls. The constructor's Reset call overwrites the initial
        /// value, and values of 9999 or more count as neverending.
        /// </summary>
        private int _loopCount = int.MaxValue;
        /// <summary>
        /// Non-null only while Prewarm runs; Emit appends non-strip particles to it so Prewarm can
        /// advance them.
        /// </summary>
        private List<Particle> _prewarmedParticleList;

        /// <summary>
        /// Alternate is shared by every particle this emitter creates, across Emit calls, so the
        /// modes run Normal, Additive, Normal, and so on. Random casts the result of
        /// Utils.GetRandom with bounds 0 and 1 straight to the enum.
        /// </summary>
        public void SetParticleBlendMode(Particle particle)
        {
            if (Data.BlendMode == BlendModeEnum.Random)
                particle.BlendMode = (BlendModeEnum)Utils.GetRandom(0, 1, false);
            else if (Data.BlendMode == BlendModeEnum.Alternate)
            {
                particle.BlendMode = _alternateBlendMode == BlendModeEnum.Additive ? BlendModeEnum.Normal : BlendModeEnum.Additive;
                _alternateBlendMode = particle.BlendMode;
            }
            else
                particle.BlendMode = Data.BlendMode;
        }

        //= Constructor

        public ParticleEmitter(GameObject parentObject, ParticleEmitterData emitterData)
        {
            Data = emitterData;
            // Copied from the data so that each instance keeps its own Space.
            Space = Data.Space;
            ParentObject = parentObject;
            // Cached once, so ParentObject must be non-null when the emitter is built.
            MainPart = ParentObject.GetMainPart();
            BeginTimer = Data.BeginDelayRange.GetRandom();
            // Draws the loop budget; StripLine is still null here, so nothing is destroyed.
            Reset();
        }

        //= Methods

        /// <summary>
        /// Reset timer and loop count
        /// </summary>
        public void Reset()
        {
            _timer = 0;
            // A new loop budget is drawn, but BeginTimer keeps its current value.
            _loopCount = Data.LoopCountRange.GetRandom();
            if (StripLine != null)
            {
                // Clearing the strip line makes the next strip particle create a fresh one through
                // EnableStripLine.
                StripLine.Destroy();
                StripLine = null;
            }
        }

        /// <summary>
        /// Prewarm emitter
        /// </summary>
        public void Prewarm()
        {
            // While this list exists, Emit records each non-strip particle in it.
            _prewarmedParticleList = GameCore.Allocator.GetParticleList();
            for (var i = 0; i < Data.PrewarmRepeatCount; i++)
            {
                var prewarmTime = Data.PrewarmTime;
                // Each pass advances the timers by PrewarmTime and emits at most one burst. Then
                // every particle collected so far is advanced by the same step. With
                // PrewarmRepeatCount 3, the particles from the first pass are updated three times
                // and those from the last pass once. Update does nothing when the emitter is
                // disabled or emitted by behavior, so no particles are created then.
                Update(prewarmTime);
                foreach (var particle in _prewarmedParticleList)
                {
                    particle.CreateTime = -1;
                    particle.Update(prewarmTime);
                }
            }
            GameCore.Allocator.DeleteAliasingParticleList(_prewarmedParticleList);
            // Clearing the field stops later Emit calls from collecting particles into a released
            // list.
            _prewarmedParticleList = null;
            IsPrewarmed = true;
        }

        /// <summary>
        /// Enables stripline for emitter
        /// </summary>
        public void EnableStripLine(ParticleSpace space, BlendModeEnum blendType)
        {
            // Any existing strip line is destroyed before it is replaced.
            if (StripLine != null)
                StripLine.Destroy();
            StripLine = GameCore.Allocator.GetStripLine(MyLayer);
            // Uses the first entry of FrameArray as the atlas frame, or 0 when the array is null
            // or empty.
            var frame = 0;
            if (!Utils.IsNullOrEmpty(Data.FrameArray))
                frame = Data.FrameArray[0];
            StripLine.SetAtlas(Data.Atlas, frame);
            StripLine.BlendMode1 = blendType;
            StripLine.ParentTransformation = ParentObject;
            StripLine.TextureFlowSpeed1 = Data.StripTextureFlowSpeed1;
            // The second flow speed is only set when a second frame is configured, meaning
            // StripFrame2 is zero or more.
            if (Data.StripFrame2 >= 0)
                StripLine.TextureFlowSpeed2 = Data.StripTextureFlowSpeed2;
            StripLine.LightFactor = Data.LightFactor;
            StripLine.LastZeroAlpha = Data.StripLastZeroAlpha;
            // Picks the container for the strip line by space. The parent-part spaces fall back to
            // ParentObject when it has no parent of its own, and any space not listed also goes to
            // ParentObject.
            if (space == ParticleSpace.LastParticleLayerFront)
                MyLevel.LastParticleLayer.AddStripLine(StripLine, space);
            else if (space == ParticleSpace.FirstMainLayerBack)
                MyLevel.FirstMainLayer.AddStripLine(StripLine, space);
            else if (space == ParticleSpace.MyLayerFront || space == ParticleSpace.MyLayerBack)
                MyLayer.AddStripLine(StripLine, space);
            else if (space == ParticleSpace.LevelFront)
                MyLevel.FrontParticleLayer.AddStripLine(StripLine, space);
            else if (space == ParticleSpace.MainPartFront || space == ParticleSpace.MainPartBack)
                MainPart.AddStripLine(StripLine, space);
            else if (ParentObject.ParentObject != null && (space == ParticleSpace.ParentPartFront || space == ParticleSpace.ParentPartBack))
                ParentObject.ParentObject.AddStripLine(StripLine, space);
            else if (ParentObject != null)
                ParentObject.AddStripLine(StripLine, space);
        }

        /// <summary>
        /// Emit particle(s) from ParticleEmitter
        /// </summary>
        public Particle Emit(bool bIgnoreLoopCount = false)
        {
            Particle particle = null;
            // This returns before the loop budget is touched, so a layer without distortion does
            // not use up emissions.
            if (Space == ParticleSpace.Distortion && !MyLayer.UseDistortion)
                return null;
            // The budget is spent once per Emit call, not once per particle. With a loop count of
            // 2, the first two calls emit; the third takes it to -1 and returns null, and each
            // later call keeps decrementing. Destroy passes true to bypass this.
            if (!IsNeverending && !bIgnoreLoopCount)
            {
                _loopCount--;
                if (_loopCount < 0)
                    return null;
            }
            // Emits only when the data's environment flags overlap the parent's, or when the
            // parent ignores water and its environment is Water. A null layer also stops emission,
            // after the budget has already been spent.
            if (((Data.Environment & ParentObject.Environment) == 0 && (!ParentObject.IgnoreWater || ParentObject.Environment != EnvironmentEnum.Water)) || MyLayer == null)
                return null;
            var count = Data.CountRange.GetRandom();
            float radStep;
            Vector2 offsetFraction;
            // With more than one particle, the range is split into count-1 steps so the first and
            // last particles land on its ends. Rectangle example: FromX 0, ToX 100, count 5 gives
            // a step of 25 and X values 0, 25, 50, 75, 100. Circle shapes read FromX..FromY as the
            // angle range in degrees; angles 0..90 with count 4 give radStep 30.
            if (count > 1)
            {
                radStep = (Data.OffsetRange.FromY - Data.OffsetRange.FromX) / (count - 1);
                offsetFraction = new Vector2((Data.OffsetRange.ToX - Data.OffsetRange.FromX) / (count - 1), (Data.OffsetRange.ToY - Data.OffsetRange.FromY) / (count - 1));
            }
            else
            {
                radStep = 0;
                offsetFraction = Vector2.Zero;
            }
            for (var i = 0; i < count; i++)
            {
                Vector2 velocity;
                float radAngle;
                if (Data.OffsetShape == ParticleEmitterShapeEnum.Rectangle)
                {
                    // Mode 1 spaces the values evenly. Mode 2 adds jitter of up to half a step but
                    // keeps the ends inside the range; with a step of 25, particle 0 falls in
                    // 0..12.5, particle 2 in 37.5..62.5 and the last in 87.5..100. Any other mode
                    // picks a uniform random value in FromX..ToX.
                    if (Data.SpreadModeX == 1)
                        velocity.X = Data.OffsetRange.FromX + i * offsetFraction.X;
                    else if (Data.SpreadModeX == 2)
                    {
                        if (i == 0)
                            velocity.X = Data.OffsetRange.FromX + Utils.GetRandom(0f, offsetFraction.X / 2);
                        else if (i == count - 1)
                            velocity.X = Data.OffsetRange.FromX + i * offsetFraction.X + Utils.GetRandom(-offsetFraction.X / 2, 0);
                        else
                            velocity.X = Data.OffsetRange.FromX + i * offsetFraction.X + Utils.GetRandom(-offsetFraction.X / 2, offsetFraction.X / 2);
                    }
                    else
                        velocity.X = Utils.GetRandom(Data.OffsetRange.FromX, Data.OffsetRange.ToX);
                    if (Data.SpreadModeY == 1)
                        velocity.Y = Data.OffsetRange.FromY + i * offsetFraction.Y;
                    else if (Data.SpreadModeY == 2)
                    {
                        if (i == 0)
                            velocity.Y = Data.OffsetRange.FromY + Utils.GetRandom(0f, offsetFraction.Y / 2);
                        else if (i == count - 1)
                            velocity.Y = Data.OffsetRange.FromY + i * offsetFraction.Y + Utils.GetRandom(-offsetFraction.Y / 2, 0);
                        else
                            velocity.Y = Data.OffsetRange.FromY + i * offsetFraction.Y + Utils.GetRandom(-offsetFraction.Y / 2, offsetFraction.Y / 2);
                    }
                    else
                        velocity.Y = Utils.GetRandom(Data.OffsetRange.FromY, Data.OffsetRange.ToY);
                    // Only the rectangle offset is scaled by the parent's scale here; the circle
                    // offset is not.
                    if (Data.UseParentScale)
                        velocity *= ParentObject.WorldScale;
                }
                else
                {
                    // Same spread modes as the rectangle case, applied to the angle. The random
                    // mode draws the angle from FromX..FromY.
                    if (Data.SpreadModeX == 1)
                        radAngle = Utils.DegToRad(Data.OffsetRange.FromX + i * radStep);
                    else if (Data.SpreadModeX == 2)
                    {
                        if (i == 0)
                            radAngle = Utils.DegToRad(Data.OffsetRange.FromX + Utils.GetRandom(0f, radStep / 2));
                        else if (i == count - 1)
                            radAngle = Utils.DegToRad(Data.OffsetRange.FromX + i * radStep + Utils.GetRandom(-radStep / 2, 0));
                        else
                            radAngle = Utils.DegToRad(Data.OffsetRange.FromX + i * radStep + Utils.GetRandom(-radStep / 2, radStep / 2));
                    }
                    else
                        radAngle = Utils.DegToRad(Utils.GetRandom(Data.OffsetRange.FromX, Data.OffsetRange.FromY));
                    // The distance from the emitter is drawn at random from ToX..ToY and combined
                    // with the angle into the vector passed to Init.
                    velocity = Utils.GetVelocityVector2(Utils.GetRandom(Data.OffsetRange.ToX, Data.OffsetRange.ToY), radAngle);
                }
                particle = GameCore.Allocator.GetParticle();
                particle.Init(Data, velocity);
                particle.MyEmitter = this;
                particle.CreateTime = MyLevel.Timer;
                SetParticleBlendMode(particle);
                particle.Force = Data.ForceRange.GetRandom();
                // Force is always multiplied by the parent's world scale, whatever UseParentScale
                // says.
                particle.Force *= ParentObject.WorldScale;
                if (Data.ColorMode == ColorMode.ParentRGBA && ParentObject != null)
                {
                    particle.StartupColor = ParentObject.Color;
                    // The drawn alpha is scaled by the parent's alpha fraction; for example, 200
                    // with a parent alpha of 128 gives about 100.
                    particle.StartupColor.A = (byte)(Data.StartAlphaRange.GetRandom() * (ParentObject.Alpha / 255f));
                }
                else if (Data.ColorMode == ColorMode.ParentAlpha && ParentObject != null)
                    particle.StartupColor = new Color(255, 255, 255, (int)(Data.StartAlphaRange.GetRandom() * ParentObject.Alpha / 255f));
                else if (Data.ColorMode == ColorMode.ParentRGB && ParentObject != null)
                    particle.StartupColor = new Color(ParentObject.Color.R, (int)ParentObject.Color.G, (int)ParentObject.Color.B, Data.StartAlphaRange.GetRandom());
                else
                    particle.StartupColor = new Color(255, 255, 255, Data.StartAlphaRange.GetRandom());
                // For additive particles, alpha is multiplied by BlendFactor, so 200 with a factor
                // of 0.5 becomes 100. SpriteColor is copied afterward, so it includes this
                // scaling.
                if (particle.BlendMode == BlendModeEnum.Additive)
                    particle.StartupColor.A = (byte)(particle.StartupColor.A * Data.BlendFactor);
                particle.SpriteColor = particle.StartupColor;
                // A flip mode of 1 always flips. Mode 2 flips only when Utils.GetRandom(1) returns
                // 1, since && binds tighter than ||.
                if (Data.FlipVertical == 1 || Data.FlipVertical == 2 && Utils.GetRandom(1) == 1)
                    particle.SpriteEffects |= SpriteEffects.FlipVertically;
                if (Data.FlipHorizontal == 1 || Data.FlipHorizontal == 2 && Utils.GetRandom(1) == 1)
                    particle.SpriteEffects |= SpriteEffects.FlipHorizontally;
                // Parent mode links the particle to the parent's transform. ParentStart applies
                // the parent's scale, rotation and position once, at emission; a negative X scale
                // rotates the offset the other way. Any other mode adds only the parent's
                // position, plus its scale if UseParentScale is set.
                if (Data.TransformationMode == TransformationMode.Parent)
                    particle.ParentTransformation = ParentObject;
                else if (Data.TransformationMode == TransformationMode.ParentStart)
                {
                    particle.Scale *= ParentObject.WorldScale;
                    particle.Position *= ParentObject.WorldScale;
                    if (ParentObject.WorldScale.X < 0)
                        particle.Position = ParentObject.WorldPosition + Utils.RotateVector2(particle.Position, -ParentObject.WorldRotation);
                    else
                        particle.Position = ParentObject.WorldPosition + Utils.RotateVector2(particle.Position, ParentObject.WorldRotation);
                    particle.Rotation += ParentObject.WorldRotation;
                }
                else
                {
                    particle.Position += ParentObject.WorldPosition;
                    if (Data.UseParentScale)
                        particle.Scale *= ParentObject.WorldScale;
                }
                // Recorded after the parent's scaling, so it is the scale the particle actually
                // starts with.
                particle.StartupScale = particle.Scale;
                // Range uses the random velocity as drawn. So does ParentRange under Parent
                // transformation; otherwise ParentRange is handled below and rotated by the
                // parent's rotation.
                if (Data.VelocityMode == VelocityMode.Range || Data.VelocityMode == VelocityMode.ParentRange && Data.TransformationMode == TransformationMode.Parent)
                    particle.Velocity = Data.VelocityRange.GetRandom();
                else if (Data.VelocityMode == VelocityMode.Radial || Data.VelocityMode == VelocityMode.ParentRadial)
                {
                    var radial = particle.WorldPosition - ParentObject.WorldPosition;
                    // Skipping normalization for a particle sitting exactly on the parent leaves
                    // its radial velocity at zero.
                    if (radial != Vector2.Zero)
                        radial.Normalize();
                    // Under Parent transformation, the outward direction is rotated back by the
                    // parent's rotation, which expresses it in the parent's local frame.
                    if (Data.TransformationMode == TransformationMode.Parent)
                        radial = Vector2.Transform(radial, Matrix.CreateRotationZ(-ParentObject.WorldRotation));
                    particle.Velocity = radial * Data.VelocityRange.GetRandomX();
                    if (Data.VelocityMode == VelocityMode.ParentRadial)
                        particle.StartupVelocityRotation = ParentObject.WorldRotation;
                }
                else if (Data.VelocityMode == VelocityMode.ParentRange)
                {
                    particle.StartupVelocityRotation = ParentObject.WorldRotation;
                    particle.Velocity = Utils.RotateVector2(Data.VelocityRange.GetRandom(), ParentObject.WorldRotation);
                }
                else if (Data.VelocityMode == VelocityMode.ParentVelocityAngle)
                    particle.Velocity = Vector2.Transform(Data.VelocityRange.GetRandom(), Matrix.CreateRotationZ(Utils.GetRotationFromZero(ParentObject.Velocity) - 3.1415927f));
                // Outside Parent mode, the velocity is multiplied by the parent's world scale
                // here.
                if (Data.TransformationMode != TransformationMode.Parent)
                    particle.Velocity *= ParentObject.WorldScale;
                if (Data.ParentVelocityFactor != 0)
                    particle.Velocity += ParentObject.Velocity * Data.ParentVelocityFactor;
                // This includes the share of the parent's velocity added just above.
                particle.StartupVelocity = particle.Velocity;
                // ByVelocity subtracts the inherited parent velocity, so the angle follows the
                // particle's own emitted direction only.
                if (Data.RotationMode == RotationMode.ByVelocity)
                    particle.Rotation = Utils.GetRotationFromZero(particle.Velocity - ParentObject.Velocity * Data.ParentVelocityFactor) + Data.RotationRange.GetRandom();
                else if (Data.RotationMode == RotationMode.ByParentVelocity)
                    particle.Rotation = Utils.GetRotationFromZero(ParentObject.Velocity) + Data.RotationRange.GetRandom();
                else if (Data.RotationMode == RotationMode.ByVelocityContinual)
                {
                    particle.StartupRotation = Data.RotationRange.GetRandom();
                    particle.Rotation = Utils.GetRotationFromZero(particle.Velocity) + particle.StartupRotation;
                }
                else if (Data.RotationMode == RotationMode.Parent)
                {
                    if (Data.TransformationMode == TransformationMode.Parent)
                        particle.Rotation = Data.RotationRange.GetRandom();
                    else
                        particle.Rotation = ParentObject.WorldRotation + Data.RotationRange.GetRandom();
                }
                else
                    particle.Rotation = Data.RotationRange.GetRandom();
                particle.RotationSpeed = Data.RotationSpeedRange.GetRandom();
                // Reverses the spin of particles moving left, mirroring their rotation.
                if (Data.UseVelocityXToRotationDirection && particle.Velocity.X < 0)
                    particle.RotationSpeed *= -1;
                particle.Update(0);
                // The drawing space is worked out per particle. MyLayerRandom becomes front when
                // Utils.GetRandom(1) returns 0 and back otherwise.
                var space = Space;
                switch (space)
                {
                    case ParticleSpace.MyLayerRandom when Utils.GetRandom(1) == 0:
                        space = ParticleSpace.MyLayerFront;
                        break;
                    case ParticleSpace.MyLayerRandom:
                        space = ParticleSpace.MyLayerBack;
                        break;
                    default:
                        {
                            // When the parent's layer scrolls at a rate other than one and the
                            // emitter is not behavior-emitted, level-wide spaces are remapped onto
                            // the parent's own layer. Distortion particles are instead shifted by
                            // the camera offset times (1 - scroll factor); a factor of 0.5 with
                            // the camera at (100, 0) shifts them by (50, 0). ParentObject.MyLayer
                            // must be non-null here.
                            if (ParentObject.MyLayer.ScrollFactor != Vector2.One && !IsEmitedByBehavior)
                                switch (Space)
                                {
                                    case ParticleSpace.FirstMainLayerBack:
                                        space = ParticleSpace.MyLayerBack;
                                        break;
                                    case ParticleSpace.LastParticleLayerFront:
                                    case ParticleSpace.LevelFront:
                                        space = ParticleSpace.MyLayerFront;
                                        break;
                                    case ParticleSpace.Distortion:
                                        particle.Position += ParentObject.MyCamera.Position * (Vector2.One - ParentObject.MyLayer.ScrollFactor);
                                        break;
                                }

                            break;
                        }
                }

                // Strip particles go only to the strip line and are never added to the prewarm
                // list. The line is created on the first such particle, using the space resolved
                // above.
                if (Data.IsStripLine)
                {
                    if (StripLine == null)
                    {
                        EnableStripLine(space, Data.BlendMode);
                        StripLine.SetFrame2(Data.StripFrame2, Data.StripBlendMode2);
                    }
                    StripLine.AddParticle(particle, Data.SortMode);
                }
                else
                {
                    // The parent-part spaces use ParentObject when it is the main part, and
                    // otherwise its own parent.
                    switch (space)
                    {
                        case ParticleSpace.MyPartBack:
                            ParentObject.AddParticle(particle, true, Data.SortMode);
                            break;
                        case ParticleSpace.MyPartFront:
                            ParentObject.AddParticle(particle, false, Data.SortMode);
                            break;
                        case ParticleSpace.MainPartBack:
                            MainPart.AddParticle(particle, true, Data.SortMode);
                            break;
                        case ParticleSpace.MainPartFront:
                            MainPart.AddParticle(particle, false, Data.SortMode);
                            break;
                        case ParticleSpace.MyLayerBack:
                            AddParticleToLayer(particle, MyLayer, false);
                            break;
                        case ParticleSpace.MyLayerFront:
                            AddParticleToLayer(particle, MyLayer, true);
                            break;
                        case ParticleSpace.ParentPartBack:
                            if (ParentObject.IsMainPart)
                                ParentObject.AddParticle(particle, true, Data.SortMode);
                            else
                                ParentObject.ParentObject.AddParticle(particle, true, Data.SortMode);
                            break;
                        case ParticleSpace.ParentPartFront:
                            if (ParentObject.IsMainPart)
                                ParentObject.AddParticle(particle, false, Data.SortMode);
                            else
                                ParentObject.ParentObject.AddParticle(particle, false, Data.SortMode);
                            break;
                        case ParticleSpace.LastParticleLayerFront:
                            AddParticleToLayer(particle, MyLevel.LastParticleLayer, true);
                            break;
                        case ParticleSpace.FirstMainLayerBack:
                            AddParticleToLayer(particle, MyLevel.FirstMainLayer, false);
                            break;
                        case ParticleSpace.LevelFront:
                            AddParticleToLayer(particle, MyLevel.FrontParticleLayer, true);
                            break;
                        case ParticleSpace.Distortion:
                            // With the distortion shader off, the particle is placed nowhere but
                            // is still returned. With it on, its alpha is scaled by the parent's X
                            // scale and the camera zoom, then clamped to 0..255.
                            if (Options.UseDistortionShader)
                            {
                                particle.StartupColor.A = (byte)MathHelper.Clamp(particle.StartupColor.A * ParentObject.WorldScale.X * MyLevel.Camera.Zoom, 0, 255);
                                MyLevel.ParticleListDistortion.Add(particle);
                            }
                            break;
                    }
                    if (_prewarmedParticleList != null)
                        _prewarmedParticleList.Add(particle);
                }
            }
            // Returns the last particle of the burst. It is null when CountRange yields 0, since
            // the loop body never runs.
            return particle;
        }

        /// <summary>
        /// Does nothing when the layer is null or not updatable. AsFirst inserts at the head of the
        /// list. Random does the same when Utils.GetRandom(1) returns 1, and otherwise appends.
        /// </summary>
        private void AddParticleToLayer(Particle particle, Layer layer, bool bFront)
        {
            if (layer != null && layer.IsUpdatable)
            {
                if (bFront)
                {
                    if (Data.SortMode == SortModeEnum.AsFirst || (Data.SortMode == SortModeEnum.Random && Utils.GetRandom(1) == 1))
                        layer.ParticleListFront.Insert(0, particle);
                    else
                        layer.ParticleListFront.Add(particle);
                }
                else
                {
                    if (Data.SortMode == SortModeEnum.AsFirst || (Data.SortMode == SortModeEnum.Random && Utils.GetRandom(1) == 1))
                        layer.ParticleListBack.Insert(0, particle);
                    else
                        layer.ParticleListBack.Add(particle);
                }
            }
        }

        /// <summary>
        /// Loop budgets of 9999 or more are never decremented by Emit.
        /// </summary>
        public bool IsNeverending => _loopCount >= 9999;

        public void Update(float elapsedTime)
        {
            // Behavior-emitted emitters never emit from Update.
            if (!IsEnabled || Options.DebugNoParticles || IsEmitedByBehavior)
                return;
            // Any time left over after the begin delay is not carried into _timer. With BeginTimer
            // 0.3 and elapsed 0.5, it reaches -0.2, then _timer goes from 0 to -0.5 and a burst is
            // emitted in the same call.
            if (BeginTimer > 0)
            {
                BeginTimer -= elapsedTime;
                if (BeginTimer > 0)
                    return;
            }
            _timer -= elapsedTime;
            if (_timer > 0)
                return;
            // The timer restarts from a fresh delay instead of adding to the overshoot. So at most
            // one burst happens per call: with a delay of 0.1 and elapsed 0.35, only one burst is
            // emitted.
            _timer = Data.DelayRange.GetRandom();
            Emit();
        }

        /// <summary>
        /// Set Timer to 0 to emit next particles immediateley
        /// </summary>
        public void ZeroTimer()
        {
            // With the timer at 0, the next Update emits as soon as any begin delay has run out.
            _timer = 0;
        }

        /// <summary>
        /// Reset timer and loop count
        /// </summary>
        public void ResetTimerAndLoop()
        {
            // Unlike Reset, this starts with a full delay before the next burst and leaves the
            // strip line in place.
            _timer = Data.DelayRange.GetRandom();
            _loopCount = Data.LoopCountRange.GetRandom();
        }

        /// <summary>
        /// Destroy emitter
        /// </summary>
        public void Destroy()
        {
            if (StripLine != null)
            {
                if (!IsEmitedByBehavior)
                {
                    // Adds a final burst to the strip line that ignores the loop budget; the
                    // startup alpha of the returned particle is set to 0.
                    var particle = Emit(true);
                    if (particle != null)
                        particle.StartupColor.A = 0;
                }
                StripLine.Destroy();
            }
            IsDestroyed = true;
        }
    }
}
