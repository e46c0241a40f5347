/*
 * Drives the object along its world rotation plus jet_angle with a thrust that ramps from zero
 * toward max_force once the begin delay has elapsed.
 */
namespace SyreVel.Script
{
	public class JetMotor : BehaviorScript
	{
		float _maxForce;
		float _acceleration;
		float _currThrust;
		float _beginDelay;
		float _jetRotation;

		public override void Init()
		{
			_maxForce = Param("max_force", 1000);
			_acceleration = ParamRandom("speed_up", 10000);
			_beginDelay = ParamRandom("begin_delay", 0) / 1000f;
			_jetRotation = Utils.DegToRad(Param("jet_angle", 0));
		}

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += Update;
		}

		public void Update(float elapsedTime)
		{
			if (_beginDelay <= 0)
			{
				Utils.ChangeValueToTarget(ref _currThrust, _maxForce, _acceleration * elapsedTime);
				// Without a non-static rigid body the thrust is set directly as velocity;
				// otherwise it is applied as a force, so max_force acts as a speed in one case and
				// a force in the other.
				if (MyObject.RigidBody == null || MyObject.RigidBody.IsStatic)
					MyObject.SetVelocity(Utils.GetVelocityVector2(_currThrust, MyObject.WorldRotation + _jetRotation));
				else
					MyObject.ApplyForce(Utils.GetVelocityVector2(_currThrust, MyObject.WorldRotation + _jetRotation));
			}
			// The delay is in seconds, converted from milliseconds in Init, and keeps decreasing
			// after it reaches zero.
			_beginDelay -= elapsedTime;
		}
	}
}
