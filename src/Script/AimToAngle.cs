/*
 * Turns an object toward a randomly drawn target angle in degrees, at a randomly drawn speed,
 * after a random start delay. The turn is applied to its spine connector angle or, without one, to
 * its own rotation. While the delay runs, the current angle is re-read each frame and a turn
 * direction is picked. After the delay, the angle steps toward the target. On arrival the handler
 * unhooks itself and starts the exit state if one is set.
 */
using System;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class AimToAngle : ExitStateBehavior
	{
		protected float _targetAngle;
		protected FloatRange _targetAngleRange;
		protected float _aimAngle;
		protected float _speed;
		protected FloatRange _speedRange;

		protected FloatRange _beginDelayRange;
		protected float _delayTimer;

		protected float _blockAngle;

		private bool _ccw;

		private bool _spineRotation;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			if (_doInEditor) {
				MyObject.OnEditorUpdate += OnUpdate;
			}
			_delayTimer = _beginDelayRange.GetRandom();

			_targetAngle = _targetAngleRange.GetRandom();
			_speed = _speedRange.GetRandom();
		}

		public override void Init()
		{
			base.Init();

			_spineRotation = ParamBool("spine", true);
			_targetAngleRange = ParamRange("angle", 0);
			_blockAngle = Param("block_angle", 999f);
			_speedRange = ParamRange("aim_speed", 180f);
			// The begin_delay value is divided by 1000, so 500 becomes 0.5 counted down by
			// elapsedTime.
			_beginDelayRange = ParamRange("begin_delay", 0) / 1000;
		}

		public virtual void OnUpdate(float elapsedTime)
		{
			// With a zero delay both blocks run on the first frame, so the angle is still read
			// once before turning starts.
			if (_delayTimer >= 0)
			{
				_delayTimer -= elapsedTime;
				if (_spineRotation && MyObject.SpineConnector != null)
				{
					_aimAngle = MyObject.SpineConnector.GetAngle();
				} else
				{
					_aimAngle = MyObject.Rotation.RadToDeg();
				}
				_aimAngle = _aimAngle % 360;
				if (_aimAngle >= 180)
				{
					_aimAngle -= 360;
				}
				else if (_aimAngle <= -180)
				{
					_aimAngle += 360;
				}

				// The turn is counter-clockwise when the aim is at or above the target. If the
				// block angle lies between them, the direction flips to go the other way round:
				// aim -10, target 90 and block 45 give counter-clockwise.
				_ccw = _aimAngle < _targetAngle ? false : true;

				FloatRange block = new FloatRange(Math.Min(_aimAngle, _targetAngle), Math.Max(_aimAngle, _targetAngle));
				if (block.IsInRange(_blockAngle))
				{
                    _ccw = !_ccw;
				}
			}
			if (_delayTimer <= 0)
			{
				if (_aimAngle.ChangeAngleToTarget(_targetAngle, _speed * elapsedTime, _ccw))
				{
					MyObject.OnUpdate -= OnUpdate;
					MyObject.OnEditorUpdate -= OnUpdate;
					if (_exitStateArray != null)
					{
						StartExit();
					}
				}
				if (_spineRotation && MyObject.SpineConnector != null)
				{
					MyObject.SpineConnector.SetAngle(_aimAngle, false);
                } else
                {
					MyObject.SetRotation(_aimAngle.DegToRad());
                }
			}
		}
    }
}
