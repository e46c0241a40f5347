/*
 * On kill, creates the configured objects. On layer 0 it calls SetDestroyOnKill(false, false) on
 * each one. The returned list is then handed back to the allocator.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;


namespace SyreVel.Script
{
	public class OnKillCreate : CreateObjectBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		public void OnKill()
		{
			List<GameObject> objectList = CreateAndReturnObjectList();
			if (_layer == 0)
			{
				if (objectList != null)
				{
					int count = objectList.Count;
					for (int i = 0; i < count; i++)
					{
						objectList[i].SetDestroyOnKill(false, false);
					}
				}
			}

			GameCore.Allocator.DeleteAliasingGameObjectList(objectList);
		}
	}
}
