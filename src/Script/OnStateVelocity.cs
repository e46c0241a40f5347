/*
 * Each update moves the velocity toward the configured velocity, multiplied per axis by the
 * object's scale, with a step of acceleration × elapsedTime (acceleration defaults to 1000). It
 * starts the exit when ChangeValueToTarget reports the target reached.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnStateVelocity : ExitStateBehavior
	{
		private Vector2 _targetVelocity;
		private float _acceleration;


		// --------------------------------
		// RegisterEvents
		// --------------------------------

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
		}


		// --------------------------------
		// Init
		// --------------------------------

		public override void Init()
		{
			base.Init();
			_targetVelocity = ParamVector2("velocity", 0, 0);
			_acceleration = Param("acceleration", 1000);
		}


		// --------------------------------
		// OnUpdate
		// --------------------------------

		private void OnUpdate(float elapsedTime)
		{
			Vector2 velocity = MyObject.Velocity;
			// The scale mirrors the target: velocity (100,0) with scale (-1,1) targets (-100,0).
			// The result is written back on every update, including the one that reaches the
			// target.
			if (Utils.ChangeValueToTarget(ref velocity, _targetVelocity * MyObject.Scale, _acceleration * elapsedTime))
			{
				StartExit();
			}
			MyObject.SetVelocity(velocity);
		}
	}
}
