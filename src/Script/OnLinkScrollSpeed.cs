/*
 * On a matching link, moves the level's horizontal scroll speed toward a target by change_speed
 * per second, default 100. The update unsubscribes when the step call returns true.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnLinkScrollSpeed : OnLinkBehavior
	{
		private float _targetSpeed;
		private float _changeSpeed;

		private bool _useLinkValue;

		public override void Init()
		{
			base.Init();
			_targetSpeed = Param("speed", -1.0f);
			// A speed of -1, the default, takes the target from each link value. Any negative
			// target falls back to the level's start scroll speed.
			if (_targetSpeed == -1.0f)
			{
				_useLinkValue = true;
			}
			else
			{
				_useLinkValue = false;
			}

			if (_targetSpeed < 0.0f)
			{
				_targetSpeed = MyObject.MyLayer.MyLevel.StartScrollSpeed.X;
			}
			_changeSpeed = Param("change_speed", 100.0f);
		}

		protected override void DoAction(GameObject senderObject, string linkIn, int linkValue)
		{
			if (_useLinkValue)
			{
				_targetSpeed = linkValue;
				if (_targetSpeed < 0.0f)
				{
					_targetSpeed = MyObject.MyLayer.MyLevel.StartScrollSpeed.X;
				}
			}
			MyObject.OnUpdate += OnUpdate;
		}

		private void OnUpdate(float elapsedTime)
		{
			if (Utils.ChangeValueToTarget(ref MyObject.MyLayer.MyLevel.ScrollSpeed.X, _targetSpeed, _changeSpeed * elapsedTime))
			{
				MyObject.OnUpdate -= OnUpdate;
			}
		}
	}
}
