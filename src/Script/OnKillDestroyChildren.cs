/*
 * On kill, destroys each child in the back child list and then each in the front child list. A
 * null list is skipped.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnKillDestroyChildren : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		public void OnKill()
		{
			if (MyObject.ChildObjectListBack != null)
			{
				int count = MyObject.ChildObjectListBack.Count;
				for (int i = 0; i < count; i++)
				{
					MyObject.ChildObjectListBack[i].Destroy();
				}
			}

			if (MyObject.ChildObjectListFront != null)
			{
				int count = MyObject.ChildObjectListFront.Count;
				for (int i = 0; i < count; i++)
				{
					MyObject.ChildObjectListFront[i].Destroy();
				}
			}


		}
	}
}
