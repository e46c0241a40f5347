/*
 * At level start subscribes to the kill event of each object linked to this one. A kill of any of
 * them then brings forward this object's kill timer, or its main part's, to the configured delay.
 * On destroy, the kill subscriptions are removed.
 */
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class ShareKill : BehaviorScript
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
					go.OnKill += OnSharedKill;
					// Listens for re-registration so the kill handler can be attached again to
					// that object.
					go.OnReRegisterEvents += OnReRegisterEvents;
				}
			}
		}

		private void OnReRegisterEvents(GameObject go)
		{
			go.OnKill += OnSharedKill;
		}

		private void OnSharedKill()
		{
			// delay 500 becomes 0.5. The timer is only ever lowered, never raised.
			float delay = Param("delay", 0) / 1000f;
			// The conditions are checked on this object even when main is set and the main part's
			// timer is the one changed.
			if (MyObject.IsUpdatable && !MyObject.IsKilled && MyObject.KillTimer > delay)
			{
				if (ParamBool("main", false))
				{
					MyObject.GetMainPart().KillTimer = delay;
				}
				else
				{
					MyObject.KillTimer = delay;
				}
			}
		}

		private void OnDestroy()
		{
			if (MyObject.LinkedObjectList != null)
			{
				int size = MyObject.LinkedObjectList.Count;
				for (int i = 0; i < size; i++)
				{
					MyObject.LinkedObjectList[i].OnKill -= OnSharedKill;
				}
			}
		}
	}
}
