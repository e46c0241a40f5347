/*
 * Creates the configured objects on each incoming link named link_in, or on every link when
 * link_in is unset. It subscribes with no editor check.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnLinkCreate : CreateObjectBehavior
	{
		private string _eventName;

		public override void RegisterEvents()
		{
			MyObject.OnLink += OnLink;
		}

		public override void Init()
		{
			base.Init();

			_eventName = ParamString("link_in");
		}

		public void OnLink(GameObject senderObject, string eventName, int value)
		{
			if (_eventName == null || Utils.Equals(eventName, _eventName))
			{
				CreateObjectList();
			}
		}
	}
}
