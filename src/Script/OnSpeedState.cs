/*
 * Starts the exit once the object's speed drops to min_speed or below. It checks on both game and
 * editor updates and then leaves both, so the exit starts only once. A negative min_speed, such as
 * the default -1, disables the check.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnSpeedState : ExitStateBehavior
	{
		private float _minSpeed;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			MyObject.OnEditorUpdate += OnUpdate;
		}


		// ------------------------------------------------
		// Init
		// ------------------------------------------------

		public override void Init()
		{
			base.Init();

			_minSpeed = Param("min_speed", -1);
		}

		// ------------------------------------------------
		// OnUpdate
		// ------------------------------------------------

		private void OnUpdate(float elapsedTime)
		{
			float speed = MyObject.Velocity.Length();
			if (_minSpeed >= 0 && speed <= _minSpeed)
			{
				StartExit();
				MyObject.OnUpdate -= OnUpdate;
				MyObject.OnEditorUpdate -= OnUpdate;
			}
		}
	}
}
