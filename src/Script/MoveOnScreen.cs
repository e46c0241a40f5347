/*
 * Drives the object toward a screen position taken from the "screen_pos" range and calls StartExit
 * once it is within one unit of it. xy_mode 1 moves along X only and 2 along Y only.
 */
namespace SyreVel.Script
{
	using Microsoft.Xna.Framework;

	public class MoveOnScreen : ExitStateBehavior
	{
		float _currSpeed;
		float _maxSpeed;
		float _acceleration;
		Vector2 _targetScreenPos;
		int _xyMode = 3;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			// The current speed is reset to the object's actual speed when events are registered,
			// replacing the max_speed set in Init.
			_currSpeed = MyObject.Velocity.Length();
		}

		public override void Init()
		{
			base.Init();
			_maxSpeed = Param("max_speed", 500);
			_acceleration = Param("speed_up", 500);
			_currSpeed = _maxSpeed;
			_targetScreenPos = ParamRandomVector2Range("screen_pos");
			_xyMode = ParamInt("xy_mode", 3);
		}

		void OnUpdate(float elapsedTime)
		{
			Vector2 pos = MyObject.VirtualScreenPosition;
			if (_xyMode == 1)
				_targetScreenPos.Y = pos.Y;
			if (_xyMode == 2)
				_targetScreenPos.X = pos.X;
			float dist = Vector2.Distance(pos, _targetScreenPos);
			float preVel;
			// Within 100 units the speed is scaled down linearly, so 40 units away moves at 40% of
			// _currSpeed; acceleration happens only while farther away.
			if (dist < 100)
				preVel = dist / 100f;
			else
			{
				preVel = 1;
				Utils.ChangeValueToTarget(ref _currSpeed, _maxSpeed, _acceleration * elapsedTime);
			}
			float newRot = Utils.GetRotationTo(pos, _targetScreenPos);

			Vector2 newVelocity = Utils.GetVelocityVector2(_currSpeed, newRot) * preVel;
			// The layer-scaled scroll speed is added so the screen-relative movement holds while
			// the level scrolls.
			newVelocity += MyLevel.ScrollSpeed * MyLayer.ScrollFactor;

			MyObject.SetVelocity(newVelocity);

			if (dist < 1)
			{
				// On arrival the velocity is zeroed outright, scroll term included.
				MyObject.SetVelocity(Vector2.Zero);
				StartExit();
			}
		}
	}
}
