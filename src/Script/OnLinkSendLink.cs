/*
 * Relays a matching incoming link as a new link to all links, either at once or after link_delay.
 * The outgoing name is link_out or else the incoming name, and the value is a random link_value,
 * default 1. The sender is the original sender unless sender_object is false. A delayed relay arms
 * once, counts down in OnUpdate, sends, unsubscribes and draws a fresh delay. With destroy set,
 * the object is destroyed after sending.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnLinkSendLink : OnLinkBehavior
	{
		private float _timer;
		private GameObject _senderObject;
		private bool _destroy;
		private bool _isActivated;
		private bool _useSenderObject;
		private string _linkOut;
		private string _linkIn;
		private int _linkValue;

		public override void Init()
		{
			base.Init();

			// link_delay is in milliseconds; it is converted to seconds on each delayed
			// trigger.
			_timer = ParamRandom("link_delay");
			_destroy = ParamBool("destroy");
			_linkOut = ParamRandomString("link_out", null);
			_linkValue = ParamRandomIntRange("link_value", 1);
			_useSenderObject = ParamBool("sender_object", true);
		}

		protected override void DoAction(GameObject senderObject, string linkIn, int linkValue)
		{
			_linkIn = linkIn;
			if (_timer <= 0)
			{
				_senderObject = senderObject;
				SendLink();
			}
			else
			{
				// Links that arrive while armed only update the name to relay; the first sender is
				// kept.
				if (!_isActivated)
				{
					_isActivated = true;
					MyObject.OnUpdate += OnUpdate;
					_timer /= 1000.0f;
					_senderObject = senderObject;
				}
			}
		}

		private void OnUpdate(float elapsedTime)
		{
			if ((_timer -= elapsedTime) <= 0)
			{
				SendLink();
				MyObject.OnUpdate -= OnUpdate;
				_timer = ParamRandom("link_delay");
			}
		}

		private void SendLink()
		{
			MyObject.SendLinkToAll(_useSenderObject ? _senderObject : MyObject, _linkOut ?? _linkIn, _linkValue, true);
			if (_destroy)
			{
				MyObject.Destroy();
			}
			_isActivated = false;
		}

	}
}
