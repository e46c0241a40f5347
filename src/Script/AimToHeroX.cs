/*
 * Turns an object toward the nearest hero at a limited speed, either around the full circle or
 * limited to an arc of angles. The aim angle is kept in world degrees in a field. Each update
 * picks a turn direction, clamps the target to the arc shifted by the parent's world rotation,
 * steps the stored angle and writes it back. SetRotation converts the world angle to local by
 * subtracting the parent's or main part's world rotation. It then applies the result to the spine
 * connector or to the object's rotation.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    /// <summary>
    /// Rotuje objekt tak aby smeroval na hrdinu
    /// </summary>
    public class AimToHeroX : BehaviorScript
    {
        /// <summary>
        /// World-space aim angle in degrees; it persists between updates and is stepped toward the
        /// hero.
        /// </summary>
        protected float _aimAngle;
        protected float _aimSpeed;

        protected IntRange _aimAngleRange;
        protected bool _fullCircle;
        protected bool _aimCounterClockwise;

        /// <summary>
        /// The value -999 means no start angle, so InitValues reads the current angle instead.
        /// </summary>
        protected float _startAngle = -999;
        protected bool _useSpineAngle;

        #region Zakladni inicializace a udalosti

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += OnUpdate;
            InitValues();
        }

        public override void Init()
        {
            base.Init();
            _startAngle = ParamInt("start_angle", -999);
            _useSpineAngle = ParamBool("use_spine", true);
            _fullCircle = ParamBool("full_circle", false);
            if (!_fullCircle)
            {
                // An arc given high-to-low, such as 90..-90, is swapped to -90..90 and marked
                // counter-clockwise. That changes how OnUpdate handles a hero inside the range.
                _aimAngleRange = ParamIntRange("aim_arc", -90, 90);
                if (_aimAngleRange.From > _aimAngleRange.To)
                {
                    _aimAngleRange.SwapFromTo();
                    _aimCounterClockwise = true;
                }
            }
            _aimSpeed = Param("aim_speed", 180f);
        }

        private void InitValues()
        {
            // Without a start angle the current angle is read; for a non-main part the main part's
            // world rotation is added. With a start angle, that angle is applied at once.
            if (_startAngle == -999)
            {
                if (_useSpineAngle && MyObject.SpineConnector != null)
                {
                    _aimAngle = MyObject.SpineConnector.GetWorldAngle();
                } else
                {
                    _aimAngle = MyObject.Rotation.RadToDeg();
                }
                if (!MyObject.IsMainPart)
                {
                    _aimAngle += MyObject.GetMainPart().WorldRotation.RadToDeg();
                }
            } else
            {
                _aimAngle = _startAngle;
                SetRotation();
            }
        }

        private void SetRotation()
        {
            if (_useSpineAngle && !MyObject.IsMainPart && MyObject.SpineConnector != null)
            {
                if (MyObject.ParentObject != null)
                {
                    MyObject.SpineConnector.SetAngle(_aimAngle - MyObject.ParentObject.WorldRotation.RadToDeg(), false);
                }
                else
                {
                    MyObject.SpineConnector.SetAngle(_aimAngle, false);
                }
            } else
            {
                if (MyObject.IsMainPart)
                {
                    MyObject.SetRotation(_aimAngle.DegToRad());
                }
                else
                {
                    MyObject.SetRotation(_aimAngle.DegToRad() - MyObject.GetMainPart().WorldRotation);
                }
            }
        }

        #endregion

        #region Update Tick objektu

        protected void OnUpdate(float elapsedTime)
        {
            // Nothing turns while aim speed is zero or negative or the main part is not trigger
            // free.
            if (_aimSpeed <= 0 || !MyObject.GetMainPart().IsTriggerFree)
            {
                return;
            }
            float angleToHero = MyObject.GetRotationToNearestHero().RadToDeg();
            float worldRotation = MyObject.ParentObject != null ? MyObject.ParentObject.WorldRotation.RadToDeg() : 0f;
            IntRange arc = _aimAngleRange + worldRotation;

            bool cw = false;


            if (_fullCircle)
            {
                // Picks clockwise when the hero is less than 180 degrees below the aim, or above
                // it by more than 180. For example, aim 30 and hero 0 give clockwise; aim -170 and
                // hero 170 also give clockwise.
                if (angleToHero <= _aimAngle && _aimAngle - angleToHero < 180 || angleToHero > _aimAngle && _aimAngle - angleToHero < -180)
                {
                    cw = true;
                }
            }
            else
            {
                int middleArcValue = arc.GetMidValue();
                // d1 and d2 are the hero and aim angles relative to the arc middle, wrapped into
                // -180..180. With middle 0, hero 200 gives d1 -160.
                float d1 = angleToHero - middleArcValue;
                float d2 = _aimAngle - middleArcValue;
                if (d1 > 180)
                {
                    d1 -= 360;
                }
                else if (d1 < -180)
                {
                    d1 += 360;
                }
                if (d2 > 180)
                {
                    d2 -= 360;
                }
                else if (d2 < -180)
                {
                    d2 += 360;
                }

                // The arc recentred on zero, so its edges compare directly with d1 and d2.
                IntRange range = arc - middleArcValue;
                if (_aimCounterClockwise)
                {
                    // A hero in the lower half of the swapped range is snapped to arc.From and
                    // turned toward counter-clockwise. One in the upper half is snapped to arc.To
                    // and turned toward clockwise. Otherwise the direction is chosen as in the
                    // full-circle case.
                    if (d1 > range.From && d1 <= 0)
                    {
                        angleToHero = arc.From;
                        d1 = range.From;
                        cw = false;
                    }
                    else if (d1 < range.To && d1 >= 0)
                    {
                        angleToHero = arc.To;
                        d1 = range.To;
                        cw = true;
                    }
                    else if (d1 <= d2 && d2 - d1 < 180 || d1 > d2 && d2 - d1 < -180)
                    {
                        cw = true;
                    }
                }
                else
                {
                    // The hero is clamped to the arc edges: with range -90..90, d1 120 gives
                    // arc.To. The turn is counter-clockwise only when the aim lies below the
                    // clamped target.
                    if (d1 < range.From)
                    {
                        angleToHero = arc.From;
                        d1 = range.From;
                    }
                    else if (d1 > range.To)
                    {
                        angleToHero = arc.To;
                        d1 = range.To;
                    }
                    if (d2 < d1)
                    {
                        cw = false;
                    }
                    else
                    {
                        cw = true;
                    }
                }
            }
            // Arc edges plus parent rotation can leave the target outside -180..180, so it is
            // wrapped before stepping.
            if (angleToHero > 180)
            {
                angleToHero -= 360;
            }
            else if (angleToHero < -180)
            {
                angleToHero += 360;
            }

            // Steps _aimAngle by up to aim speed times elapsed time in the chosen direction.
            _aimAngle.ChangeAngleToTarget(angleToHero, _aimSpeed * elapsedTime, cw);
            Log("AA2: {0}, parent angle: {1}", angleToHero, worldRotation);
            SetRotation();
        }

        #endregion
    }
}
