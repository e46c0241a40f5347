/*
 * Steers an object toward a target picked by a subclass. Its rotation turns at a capped angular
 * speed and its speed ramps toward a configured value. After an optional begin delay,
 * GetTargetObject is called again every 0.2 seconds. The velocity is then set along the rotation
 * plus homing_angle, with the level scroll speed added. The update handler removes itself when the
 * end delay runs out.
 */
namespace SyreVel.Script
{
	using Microsoft.Xna.Framework;

	public abstract class HomingToTarget : BehaviorScript
	{
		float _targetVelocity;
		float _currVelocity;
		float _acceleration;
		float _beginTimer;
		float _endTimer;

		float _aimSpeed;
		GameObject _targetObject;
		float _updateTargetTimer;

		float _homingRotation;
		bool _isInitialized;

		protected abstract GameObject GetTargetObject();

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += Update;
		}

		public override void Init()
		{
			_targetVelocity = ParamRandom("speed", 100);
			_acceleration = Param("speed_up", 10000);
			_aimSpeed = Utils.DegToRad(ParamRandom("aim_speed", 180));
			_beginTimer = ParamRandom("begin_delay", 0) / 1000f;
			// Delays are given in milliseconds and stored in seconds; the default end delay of
			// 9999999 ms is roughly 2.8 hours.
			_endTimer = ParamRandom("end_delay", 9999999) / 1000f;
			_homingRotation = Utils.DegToRad(Param("homing_angle", 0));
			_updateTargetTimer = 0;
		}

		public void Update(float elapsedTime)
		{
			// The end timer is decremented every frame, including during the begin delay; at zero
			// the handler unhooks itself and homing stops for good.
			if ((_endTimer -= elapsedTime) <= 0)
			{
				MyObject.OnUpdate -= Update;
				return;
			}
			if (Utils.ChangeValueToTarget(ref _beginTimer, 0, elapsedTime))
			{
				if (!_isInitialized)
				{
					_isInitialized = true;
					// On the first active frame the start speed is the velocity relative to the
					// scrolling layer, so the ramp begins from the launch speed.
					_currVelocity = (MyObject.Velocity - MyLevel.ScrollSpeed * MyLayer.ScrollFactor).Length();
					MyObject.RotationSpeed = 0;
				}

				float rot = MyObject.Rotation;
				if (Utils.ChangeValueToTarget(ref _updateTargetTimer, 0, elapsedTime))
				{
					// The target is re-queried at most every 0.2 s, and the cached object is used
					// in between.
					_updateTargetTimer = 0.2f;
					_targetObject = GetTargetObject();
				}
				if (_targetObject != null)
				{
					float targetRot = MyObject.GetRotationToTarget(_targetObject);
					// The current angle is shifted by a full turn when it is more than pi from the
					// target, so the turn takes the shorter way. Example: rot 3.0 and target -3.0
					// differ by 6.0, so rot becomes about -3.28.
					if (rot - targetRot < -MathHelper.Pi)
						rot += MathHelper.TwoPi;
					else if (rot - targetRot > MathHelper.Pi)
						rot -= MathHelper.TwoPi;
					Utils.ChangeValueToTarget(ref rot, targetRot, _aimSpeed * elapsedTime);
				}
				MyObject.SetRotation(rot);
				Utils.ChangeValueToTarget(ref _currVelocity, _targetVelocity, _acceleration * elapsedTime);
				// The stored rotation is rot, but the velocity heading adds homing_angle, so a
				// nonzero angle moves the object off from where it faces.
				MyObject.SetVelocity(Utils.GetVelocityVector2(_currVelocity, rot + _homingRotation) + MyLevel.ScrollSpeed);
			}
		}
	}
}
