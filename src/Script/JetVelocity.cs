/*
 * Accelerates the object along its world rotation plus jet_angle toward max_speed after a begin
 * delay. Each frame, velocity is set to that jet vector plus a constant force vector and a share
 * of the layer scroll speed. StartExit from ExitStateBehavior is called on frames where the speed
 * ramp reports reaching max_speed.
 */
namespace SyreVel.Script
{
	using Microsoft.Xna.Framework;

	public class JetVelocity : ExitStateBehavior
	{
		float _maxSpeed;
		float _acceleration;
		float _currSpeed;
		float _beginDelay;
		float _jetRotation;
		float _scrollFactor;

		Vector2 _forceVector;
		bool _bInitialized;
		bool _bUseInitSpeed;

		public override void Init()
		{
			base.Init();
			// scroll_factor is a percentage, so 50 adds half the layer scroll speed.
			_scrollFactor = Param("scroll_factor") / 100f;
			_maxSpeed = ParamRandomInt("max_speed", 200);
			_acceleration = Param("speed_up", 10000);
			_beginDelay = ParamRandom("begin_delay") / 1000f;
			// With use_init_speed the ramp starts from the object's current speed on its first
			// update instead of from zero.
			_bUseInitSpeed = ParamBool("use_init_speed");
			_jetRotation = Utils.DegToRad(Param("jet_angle"));
			_bInitialized = false;
			float f = Param("force");
			// A zero force leaves _forceVector at its default zero, so it adds nothing to the
			// velocity.
			if (f != 0)
			{
				float r = Utils.DegToRad(Param("force_angle"));
				_forceVector = Utils.GetVelocityVector2(f, r);
			}
		}

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += Update;
			// Clearing the flag here makes the initial speed be read again after each
			// registration.
			_bInitialized = false;
		}

		public void Update(float elapsedTime)
		{
			if (!_bInitialized && _bUseInitSpeed)
			{
				_currSpeed = MyObject.Velocity.Length();
				_bInitialized = true;
			}

			_beginDelay -= elapsedTime;
			if (_beginDelay <= 0)
			{
				if (Utils.ChangeValueToTarget(ref _currSpeed, _maxSpeed, _acceleration * elapsedTime))
				{
					StartExit();
				}
				MyObject.SetVelocity(Utils.GetVelocityVector2(_currSpeed, MyObject.WorldRotation + _jetRotation) +
					_forceVector + MyLayer.ScrollSpeed * _scrollFactor);
			}
		}
	}
}
