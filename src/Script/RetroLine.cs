/*
 * Draws a strip line from the object toward the virtual-screen point (960, 540) and fades it by
 * horizontal distance from x 960. Each update sets alpha, makes sure the emitter's strip has at
 * least two particles, then places its top, optional middle and bottom particles along the
 * direction to that point and colors them. The emitter is flagged as behavior-driven in Init and
 * every update. The cached top and bottom particles are destroyed on destroy, disable or
 * deactivate.
 */
using Microsoft.Xna.Framework;
using System;

namespace SyreVel.Script
{
    public class RetroLine : BehaviorScript
    {
        private Particle _topParticle;
        private Particle _bottomParticle;
        private Particle _midParticle;

        
        #region Init
        public override void Init()
        {
            if (MyObject.Emitter != null)
            {
                MyObject.Emitter.IsEmitedByBehavior = true;
            }
        }

        #endregion  // Init

        #region Events

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += OnUpdate;
            MyObject.OnDestroy += this.OnDestroy;
            MyObject.OnDisable += this.OnDestroy;
            MyObject.OnDeactivate += this.OnDestroy;

            if (DoInEditor)
            {
                MyObject.OnEditorUpdate += OnUpdate;
            }
        }

        #endregion  // Events


        #region Deconstructors

        protected void OnDestroy()
        {
            _topParticle?.Destroy();
            _bottomParticle?.Destroy();
        }

        #endregion  // Deconstructors

        #region Logic
        private void OnUpdate(float elapsedTime)
        {
            // factorX is 0 at x 960 and ±1 at x 0 or 1920; e.g. x 1440 gives 0.5, alpha 127.5,
            // which the byte cast truncates to 127.
            float factorX = (MyObject.VirtualScreenPosition.X - 960f) / 960f;
            float alpha = 255 - (255f * Math.Min(Math.Abs(factorX), 1f));

            MyObject.Alpha = (byte)alpha;

            if (MyObject.Emitter != null)
            {
                MyObject.Emitter.IsEmitedByBehavior = true;

                // A missing or too-short strip is reset and emitted again. Its parent
                // transformation is then cleared so the particle positions set below are used as
                // they are.
                if (MyObject.Emitter.StripLine == null || MyObject.Emitter.StripLine.ParticleList.Count < 2)
                {
                    MyObject.Emitter.Reset();
                    MyObject.Emitter.Emit(true);

                    MyObject.Emitter.StripLine.ParentTransformation = null;
                }

                
                // With three or more particles the second is the middle one; with exactly two
                // there is no middle.
                if (MyObject.Emitter.StripLine.ParticleList.Count > 2)
                {
                    _topParticle = MyObject.Emitter.StripLine.ParticleList[0];
                    _midParticle = MyObject.Emitter.StripLine.ParticleList[1];
                    _bottomParticle = MyObject.Emitter.StripLine.ParticleList[2];
                }
                else
                {
                    _topParticle = MyObject.Emitter.StripLine.ParticleList[0];
                    _midParticle = null;
                    _bottomParticle = MyObject.Emitter.StripLine.ParticleList[1];
                }


                _topParticle.Position = MyObject.WorldPosition;
                // The bottom sits 1200 units from the top, along the vector GetVelocityVector2
                // builds from the GetRotationTo angle between screen position and (960, 540); the
                // middle uses 300 along the same line.
                _bottomParticle.Position = _topParticle.Position - Utils.GetVelocityVector2(1200f, Utils.GetRotationTo(MyObject.VirtualScreenPosition, new Vector2(960f, 540f), 0f));

                if (_midParticle != null)
                {
                    _midParticle.Position = _topParticle.Position - Utils.GetVelocityVector2(300f, Utils.GetRotationTo(MyObject.VirtualScreenPosition, new Vector2(960f, 540f), 0f));
                }



                _bottomParticle.SpriteColor = MyObject.Color;

                // With a middle particle, the top end is transparent and the middle is at 0.8
                // alpha, so the line fades in from the object's end; otherwise both ends take the
                // object color.
                if(_midParticle != null)
                {
                    _topParticle.SpriteColor = new Color(MyObject.Color, 0);
                    _midParticle.SpriteColor = new Color(MyObject.Color, 0.8f);
                }
                else
                {
                    _topParticle.SpriteColor = MyObject.Color;
                }
            }
        }

        #endregion  // Logic
    }
}
