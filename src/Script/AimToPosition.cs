/*
 * Base for scripts that turn an object toward an angle supplied by a subclass through
 * GetAngleToTarget, at a limited speed and optionally within an arc. No aim angle is stored
 * between frames. Each update, GetAimAngle reads it back from the object and adds the north
 * offset. The angle is then stepped toward the clamped target and written out by SetAimAngle. For
 * a non-main part, both conversions add or remove the parent's world rotation. They reverse its
 * sign when the main part is mirrored by a negative X scale.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    /// <summary>
    /// Rotuje objekt tak aby smeroval na cil
    /// </summary>
	public abstract class AimToPosition : BehaviorScript
	{
        protected float _aimSpeed;
        protected float _angleDelta;
        /// <summary>
        /// Offset in degrees between the object's rotation and its aim direction: it is added when
        /// reading and subtracted when writing.
        /// </summary>
        protected float _northAngle;

        protected IntRange _aimAngleRange;
        protected bool _fullCircle;
        protected bool _aimCounterClockwise;

		/// <summary>
		/// The value -999 means none; otherwise InitValues applies it through SetAimAngle, which
		/// also subtracts the north offset.
		/// </summary>
		protected float _startAngle = -999; /* Zacinaci uhel */

        #region Vypocet polohy a smeru cile

        protected abstract float GetAngleToTarget();

		#endregion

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
            _northAngle = ParamInt("north", 0);
            _fullCircle = ParamBool("full_circle", false);
            if (!_fullCircle)
            {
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
            if (_startAngle != -999)
            {
                SetAimAngle(_startAngle);
            }
        }

		#endregion

		#region Funkce vlastni funkce pro AimToPosition

        /// <summary>
        /// Vraci aktualni absolutni uhel pod kterym je objekt otoceny
        /// </summary>
        /// <returns></returns>
        private float GetAimAngle()
		{
            float ret;
            // A non-main part's local spine or rotation angle becomes world degrees by adding the
            // parent's world rotation, or subtracting it when mirrored. Local 10 under parent 30
            // gives 40.
            if (!MyObject.IsMainPart)
			{
                if (MyObject.SpineConnector != null)
                {
                    ret = MyObject.SpineConnector.GetAngle();
                }
                else
                {
                    ret = MyObject.Rotation.RadToDeg();
                }
                if (MyObject.GetMainPart().Scale.X < 0)
                {
                    ret -= MyObject.ParentObject.WorldRotation.RadToDeg();
                }
                else
                {
                    ret += MyObject.ParentObject.WorldRotation.RadToDeg();
                }
			} else
			{
                // Je to hlavni objekt
                ret = MyObject.Rotation.RadToDeg();
            }
            // Wrapped into -180..180: 350 becomes -10 and -190 becomes 170.
            ret = ret % 360;
            if (ret >= 180)
            {
                ret -= 360;
            }
            else if (ret <= -180)
            {
                ret += 360;
            }
            return ret;
		}

        /// <summary>
        /// Nastavi rotaci objektu
        /// </summary>
        /// <param name="angle"></param>
		private void SetAimAngle(float angle)
		{
            // Inverse of GetAimAngle: it removes the north offset and the parent rotation,
            // reversing the parent term's sign for a mirrored main part.
            angle -= _northAngle;
			if (MyObject.IsMainPart)
			{
				MyObject.SetRotation(angle.DegToRad());
			} else
			{
				if (MyObject.SpineConnector != null)
				{
					if (MyObject.GetMainPart().Scale.X < 0)
					{
                        MyObject.SpineConnector.SetAngle(angle + MyObject.ParentObject.WorldRotation.RadToDeg(), false);
                    } else
					{
						MyObject.SpineConnector.SetAngle(angle - MyObject.ParentObject.WorldRotation.RadToDeg(), false);
                    }
				} else
				{
					if (MyObject.GetMainPart().Scale.X < 0)
					{
						MyObject.SetRotation(angle.DegToRad() + MyObject.ParentObject.WorldRotation);
                    } else
					{
						MyObject.SetRotation(angle.DegToRad() - MyObject.ParentObject.WorldRotation);
                    }
				}
			}
		}

		#endregion

		#region Update Tick objektu

		protected virtual void OnUpdate(float elapsedTime)
		{
			// Nothing turns while aim speed is zero or negative or the main part is not trigger
			// free.
			if (_aimSpeed <= 0 || !MyObject.GetMainPart().IsTriggerFree)
			{
				return;
			}
            float objectAngle = GetAimAngle() + _northAngle;
			float angleToHero = GetAngleToTarget();

            IntRange arc;
            float parentRotation = MyObject.IsMainPart ? 0 : MyObject.GetMainPart().WorldRotation.RadToDeg();

            // When the main part is mirrored, the target angle is negated and the arc is shifted
            // by minus the main part's rotation instead of plus.
            if (MyObject.GetMainPart().WorldScale.X < 0)
            {
                angleToHero *= -1;
                arc = _aimAngleRange - parentRotation;
            }
            else
            {
                arc = _aimAngleRange + parentRotation;
            }

            bool cw = false;

            if (_fullCircle)
            {
                // Picks clockwise when the target is less than 180 degrees below the object angle,
                // or above it by more than 180. For example, object 30 and target 0 give
                // clockwise.
                if (angleToHero <= objectAngle && objectAngle - angleToHero < 180 || angleToHero > objectAngle && objectAngle - angleToHero < -180)
                {
                    cw = true;
                }
            } else
            {
                int middleArcValue = arc.GetMidValue();
				// d1 and d2 are the target and object angles relative to the arc middle, wrapped
				// into -180..180.
				float d1 = angleToHero - middleArcValue;
				float d2 = objectAngle - middleArcValue;
				if (d1 > 180)
				{
					d1 -= 360;
				} else if (d1 < -180)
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

                IntRange range = arc - middleArcValue;
                if (_aimCounterClockwise)
				{
					// For a swapped arc, a target inside the lower half of the range is snapped to
					// arc.From counter-clockwise, and one inside the upper half to arc.To
					// clockwise. Otherwise the direction is chosen by wrapped difference.
					if (d1 > range.From && d1 <= 0)
					{
						angleToHero = arc.From;
						cw = false;
					} else if (d1 < range.To && d1 >= 0)
					{
						angleToHero = arc.To;
						cw = true;
					} else if (d1 <= d2 && d2 - d1 < 180 || d1 > d2 && d2 - d1 < -180)
					{
						cw = true;
					}
                } else
				{
					// The target is clamped to the arc edges; the turn is counter-clockwise when
					// the object is at or below the clamped target.
					if (d1 < range.From)
					{
                        angleToHero = arc.From;
                        d1 = range.From;
                    } else if (d1 > range.To)
					{
                        angleToHero = arc.To;
                        d1 = range.To;
                    }
					if (d2 <= d1)
					{
						cw = false;
                    } else
					{
						cw = true;
					}
                }
            }
            // Edges shifted by rotation can leave the target outside -180..180, so it is wrapped
            // here.
            if (angleToHero > 180)
            {
                angleToHero -= 360;
            }
            else if (angleToHero < -180)
            {
                angleToHero += 360;
            }

            // objectAngle is a local, so the step only lasts through SetAimAngle; the next update
            // reads it back from the object.
            objectAngle.ChangeAngleToTarget(angleToHero, _aimSpeed * elapsedTime, cw);
			SetAimAngle(objectAngle);
		}

		#endregion
	}
}
