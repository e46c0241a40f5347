/*
 * Aims at the nearest live object of a primary target class within a radius, falling back to a
 * secondary class when none is found. The search is throttled: a found target is reused until the
 * find timer, set to the find delay and counted down each update, expires or the target dies. With
 * no target found, 90 degrees is returned.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	/// <summary>
	/// Rotuje objekt tak aby smeroval na cil
	/// </summary>
	public class AimToTarget : AimToPosition
	{
        private float _maxRadius;
        private TargetClass _primaryTargetClass;
        private TargetClass _secondaryTargetClass;
        private float _findTargetTimer;
        private float _lastAngle;
        private float _findDelay;
        private GameObject _lastTarget;

        public override void Init()
        {
            base.Init();
            _maxRadius = Param("max_radius", 1000);
            _primaryTargetClass = DataUtils.GetTargetClassByStringArray(ParamStringArray("target_class"));

            // The find_delay value is divided by 1000: 500 becomes 0.5.
            _findDelay = Param("find_delay", 500) / 1000;
            if (HasParam("secondary_target_class"))
            {
                _secondaryTargetClass = DataUtils.GetTargetClassByStringArray(ParamStringArray("secondary_target_class"));
            }
            else
            {
                // TargetClass.None disables the fallback search in GetAngleToTarget.
                _secondaryTargetClass = TargetClass.None;
            }
        }

        public override void RegisterEvents()
        {
            base.RegisterEvents();
            _lastTarget = null;
            _findTargetTimer = 0;
        }

        #region Update objektu

        protected override void OnUpdate(float elapsedTime)
        {
            base.OnUpdate(elapsedTime);
            // Counted down after the base update has used the timer through GetAngleToTarget.
            _findTargetTimer.ChangeValueToTarget(0, elapsedTime);
        }

		#endregion

		#region Vypocet polohy a smeru cile

		protected override float GetAngleToTarget()
		{
            // A missing or dead target forces a new search this frame.
            if (_lastTarget == null || !_lastTarget.IsAlive)
            {
                _findTargetTimer = 0;
            }
            if (_findTargetTimer <= 0)
            {
                _lastTarget = MyObject.FindNearestTarget(_primaryTargetClass, _maxRadius);
                if (_lastTarget == null && _secondaryTargetClass != TargetClass.None)
                {
                    _lastTarget = MyObject.FindNearestTarget(_secondaryTargetClass, _maxRadius);
                }
                if (_lastTarget != null)
                {
                    // The timer is only armed on a hit, so with nothing found the search repeats
                    // every frame.
                    _findTargetTimer = _findDelay;
                }
            }
            if (_lastTarget != null)
            {
                _lastAngle = MyObject.GetRotationToTarget(_lastTarget, 90f).RadToDeg();
            } else if (_findTargetTimer <= 0)
            {
                _lastAngle = 90;
            }
            return _lastAngle;
		}

        #endregion
    }
}
