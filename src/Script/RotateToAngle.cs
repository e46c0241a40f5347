/*
 * Rotates the object to a random target angle at a random speed after a random delay, then unhooks
 * its handlers and starts the exit state. Angle and speed are given in degrees and converted to
 * radians at registration. With relative set, the target is added to the rotation at that moment.
 * The rotation is stepped as a plain value, without the wrapping or direction choice done in
 * AimToAngle.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class RotateToAngle : ExitStateBehavior
	{
		protected float _targetRotation;
		protected FloatRange _targetAngleRange;
		protected float _aimRotation;
		protected float _speed;
		protected FloatRange _speedRange;

		protected FloatRange _beginDelayRange;
		protected float _delayTimer;

		protected bool _isRelative;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			if (_doInEditor) {
				MyObject.OnEditorUpdate += OnUpdate;
			}
			_delayTimer = _beginDelayRange.GetRandom();

			_targetRotation = _targetAngleRange.GetRandom().DegToRad();
			if (_isRelative) {
				_targetRotation += MyObject.Rotation;
			}
			_speed = _speedRange.GetRandom().DegToRad();
		}

		public override void Init()
		{
			base.Init();

			_targetAngleRange = ParamRange("angle", 0);
			_isRelative = ParamBool("relative", false);
			_speedRange = ParamRange("aim_speed", 180);
			_beginDelayRange = ParamRange("begin_delay", 0) / 1000;
		}

		public void OnUpdate(float elapsedTime)
		{
			if (_delayTimer > 0)
			{
				_delayTimer -= elapsedTime;
			}
			if (_delayTimer <= 0)
			{
				// The rotation is re-read each frame, so changes made elsewhere between frames are
				// kept.
				_aimRotation = MyObject.Rotation;
				if (_aimRotation.ChangeValueToTarget(_targetRotation, _speed * elapsedTime))
				{
					MyObject.OnUpdate -= OnUpdate;
					MyObject.OnEditorUpdate -= OnUpdate;
					StartExit();
				}
				MyObject.SetRotation(_aimRotation);
			}
		}
	}
}
