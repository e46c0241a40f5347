/*
 * Flips the object's scale by a factor chosen from flip_mode, then starts the exit. The flip
 * happens at once when flip_speed is zero or less. Otherwise it is animated across updates, which
 * multiply the scale captured at registration by a factor moving from (1,1) toward the target.
 * During the animation IsDynamic is forced to false on each update, and the earlier value is
 * restored when the target is reached.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnStateFlip : ExitStateBehavior
	{
		private Vector2 _originalScale;
		private Vector2 _scaleFactor;
		private Vector2 _targetScaleFactor;
		private float _flipSpeed;
		private bool _oldIsDynamic;


		// --------------------------------
		// Init
		// --------------------------------

		public override void Init()
		{
			base.Init();
			// A percent turned into a rate, so 100 gives 1.0. Zero or below selects the instant
			// flip.
			_flipSpeed = Param("flip_speed", 100) / 100f;
			// 1 or any unlisted value mirrors X, 2 mirrors Y and 3 mirrors both. 11 mirrors X at
			// random or not at all, and 21 mirrors X only if the object is moving right at Init
			// time.
			switch (ParamInt("flip_mode", 1))
			{
				case 2:
					_targetScaleFactor = new Vector2(1, -1);
					break;
				case 3:
					_targetScaleFactor = new Vector2(-1, -1);
					break;
				case 11:
					_targetScaleFactor = new Vector2((Utils.GetRandom(1) == 0) ? -1 : 1, 1);
					break;
				case 21:
					_targetScaleFactor = new Vector2((MyObject.Velocity.X > 0) ? -1 : 1, 1);
					break;
				default:
					_targetScaleFactor = new Vector2(-1, 1);
					break;
			}
		}


		// --------------------------------
		// RegisterEvents
		// --------------------------------

		public override void RegisterEvents()
		{
			if (_flipSpeed <= 0)
			{
				MyObject.SetScale(MyObject.Scale * _targetScaleFactor);
				// The instant path replaces the configured exit pause with 0.01 before starting
				// the exit.
				_exitPauseRange = new FloatRange(0.01f, 0.01f);
				StartExit();
			}
			else
			{
				_originalScale = MyObject.Scale;
				_scaleFactor = Vector2.One;
				MyObject.OnUpdate += OnUpdate;
				
				_oldIsDynamic = MyObject.IsDynamic;
			}
		}


		// --------------------------------
		// OnUpdate
		// --------------------------------

		private void OnUpdate(float elapsedTime)
		{
			MyObject.IsDynamic = false;
			// The step passed is elapsedTime * _flipSpeed. For a target of (-1,1), the X factor
			// passes through 0 on its way from 1 to -1.
			if (Utils.ChangeValueToTarget(ref _scaleFactor, _targetScaleFactor, elapsedTime * _flipSpeed))
			{
				StartExit();
				MyObject.OnUpdate -= OnUpdate;
				MyObject.IsDynamic = _oldIsDynamic;
			}
			// Applied after the check, so the update that reaches the target also writes the final
			// factor.
			MyObject.SetScale(_originalScale * _scaleFactor);
		}
	}
}
