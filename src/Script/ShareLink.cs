/*
 * Forwards link events. At level start it subscribes to each linked object's OnLink and
 * re-registration events, and every link those objects receive is passed to this object's DoOnLink
 * with true as the last argument. On destroy, both subscriptions are removed.
 */
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class ShareLink : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.OnLevelBegin += OnLevelBegin;
			MyObject.OnDestroy += OnDestroy;
		}

		private void OnLevelBegin()
		{
			if (MyObject.LinkedObjectList != null)
			{
				int size = MyObject.LinkedObjectList.Count;
				for (int i = 0; i < size; i++)
				{
					GameObject go = MyObject.LinkedObjectList[i];
					go.OnLink += OnSharedLink;
					go.OnReRegisterEvents += OnReRegisterEvents;
				}
			}
		}

		private void OnReRegisterEvents(GameObject go)
		{
			// Attaches the forwarding handler again when a linked object re-registers its events.
			go.OnLink += OnSharedLink;
		}

		private void OnSharedLink(GameObject senderObject, string eventName, int value)
		{
			MyObject.DoOnLink(senderObject, eventName, value, true);
		}

		private void OnDestroy()
		{
			if (MyObject.LinkedObjectList != null)
			{
				int size = MyObject.LinkedObjectList.Count;
				for (int i = 0; i < size; i++)
				{
					MyObject.LinkedObjectList[i].OnLink -= OnSharedLink;
					MyObject.LinkedObjectList[i].OnReRegisterEvents -= OnReRegisterEvents;
				}
			}
		}
	}
}
