/*
 * OnScreenBase checks the object's virtual screen position on each update once the object is
 * trigger-free and an optional start delay has run out. When the position passes a configured edge
 * threshold, it calls DoAction with a direction code. The base DoAction unsubscribes the update
 * handler, so checking stops after the update in which an edge fires. The three subclasses send a
 * link, flip and then exit, or just exit.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnScreenBase : ExitStateBehavior
	{
		private IntRange _screenLeftRange;
		private IntRange _screenRightRange;
		private IntRange _screenTopRange;
		private IntRange _screenBottomRange;
		private float _screenLeft;
		private float _screenRight;
		private float _screenTop;
		private float _screenBottom;
		private float _beginTimer;
		


		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			
			// Thresholds are percentages of a 1920 by 1080 virtual screen; for example,
			// screen_right 90 gives 1728. Each threshold is picked once from its range at
			// registration.
			_screenLeft = _screenLeftRange.GetRandom() / 100f * 1920;
			_screenRight = _screenRightRange.GetRandom() / 100f * 1920;
			_screenTop = _screenTopRange.GetRandom() / 100f * 1080;
			_screenBottom = _screenBottomRange.GetRandom() / 100f * 1080;
		}


		public override void Init()
		{
			base.Init();

			// A range whose From is -9999, the default, marks that edge as unset, and OnUpdate
			// skips it.
			_screenLeftRange = ParamIntRange("screen_left", -9999);
			_screenRightRange = ParamIntRange("screen_right", -9999);
			_screenTopRange = ParamIntRange("screen_top", -9999);
			_screenBottomRange = ParamIntRange("screen_bottom", -9999);
			// Divided by 1000, so begin_delay 500 becomes 0.5. It counts down in OnUpdate only
			// while the object is trigger-free.
			_beginTimer = Param("begin_delay", 0) / 1000f;
		}


		private void OnUpdate(float elapsedTime)
		{
			if (MyObject.IsTriggerFree)
			{
				// Edges are tested only while ChangeValueToTarget returns true for _beginTimer
				// moving toward 0. With the default delay of 0, that applies from the first
				// trigger-free update.
				if (Utils.ChangeValueToTarget(ref _beginTimer, 0f, elapsedTime))
				{
					// Direction codes are 1 for right, 3 for left, 2 for bottom and 0 for top.
					// Right takes precedence over left and bottom over top, but one horizontal and
					// one vertical call can both happen in the same update.
					if (_screenRightRange.From != -9999 && MyObject.VirtualScreenPosition.X >= _screenRight)
					{
						DoAction(1);
					}
					else if (_screenLeftRange.From != -9999 && MyObject.VirtualScreenPosition.X <= _screenLeft)
					{
						DoAction(3);
					}
					if (_screenBottomRange.From != -9999 && MyObject.VirtualScreenPosition.Y >= _screenBottom)
					{
						DoAction(2);
					}
					else if (_screenTopRange.From != -9999 && MyObject.VirtualScreenPosition.Y <= _screenTop)
					{
						DoAction(0);
					}
				}
			}
		}

		protected virtual void DoAction(int position)
		{
			// Overrides call this first, so the handler is removed before their own action runs.
			MyObject.OnUpdate -= OnUpdate;
		}		
	}


	public class OnScreenSendLink : OnScreenBase
	{
		protected override void DoAction(int direction)
		{
			base.DoAction(direction);
			// The link name and value are drawn at random from the parameters on each call.
			MyObject.SendLinkToAll(MyObject, ParamRandomString("link_out", ""), ParamRandomIntRange("link_value", 0, 0));
		}
	}

	public class OnScreenFlip : OnScreenBase
	{
		private FloatRange _flipRange;
		private float _flipVelocity;


		public override void Init()
		{
			base.Init();
			// Only the signs matter. flip.To gives the wanted sign of Scale.X at the right edge
			// and flip.From gives it at the left edge, and 0 means no flip. With the default
			// -1..1, the scale ends up positive at the right edge and negative at the left.
			_flipRange = ParamRange("flip", -1, 1);
			// A percent factor for X velocity after a flip: -100 gives -1, which reverses the
			// motion, and 0 leaves the velocity unchanged.
			_flipVelocity = Param("flip_velocity", 0) / 100f;
		}
		
		protected override void DoAction(int direction)
		{
			base.DoAction(direction);

			switch (direction)
			{
				case 1:		// right
					// Acts only when moving right or standing still horizontally, and the velocity
					// is scaled only if it is moving right.
					if (MyObject.Velocity.X >= 0)
					{
						if ((_flipRange.To < 0 && MyObject.Scale.X > 0) || (_flipRange.To > 0 && MyObject.Scale.X < 0))
						{
							MyObject.SetScale(MyObject.Scale.X * -1, MyObject.Scale.Y);
							if (_flipVelocity != 0 && MyObject.Velocity.X > 0)
							{
								MyObject.SetVelocity(MyObject.Velocity.X * _flipVelocity, MyObject.Velocity.Y);
							}
						}
					}
					break;
				case 3:		// left
					if (MyObject.Velocity.X <= 0)
					{
						if ((_flipRange.From < 0 && MyObject.Scale.X > 0) || (_flipRange.From > 0 && MyObject.Scale.X < 0))
						{
							MyObject.SetScale(MyObject.Scale.X * -1, MyObject.Scale.Y);
							if (_flipVelocity != 0 && MyObject.Velocity.X < 0)
							{
								MyObject.SetVelocity(MyObject.Velocity.X * _flipVelocity, MyObject.Velocity.Y);
							}
						}
					}
					break;
			}
			// Reached for every direction, including top and bottom and cases where nothing
			// flipped, so the exit always starts.
			StartExit();
		}
	}

	public class OnScreenExit : OnScreenBase
	{
		protected override void DoAction(int direction)
		{
			base.DoAction(direction);
			StartExit();
		}
	}
}
