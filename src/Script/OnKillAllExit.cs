/*
 * Starts the state exit once every part listed in part_id has been killed or destroyed. Init looks
 * each id up under the main part and logs ids it cannot find. RegisterEvents subscribes to each
 * found part's kill and re-registration events. Each kill removes killed or destroyed parts and
 * exits when none remain.
 */
using SyreVel.JnG;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnKillAllExit : ExitStateBehavior
	{
		private List<GameObject> _partList;

		public override void RegisterEvents()
		{
			if (_partList != null)
			{
				foreach (GameObject part in _partList)
				{
					// Removing before adding keeps one kill subscription per part when
					// RegisterEvents runs again.
					part.OnKill -= OnPartKill;
					part.OnKill += OnPartKill;
					part.OnReRegisterEvents += OnPartReRegisterEvents;
				}
			}
		}

		public override void Init()
		{
			base.Init();

			string[] partIdArray = ParamStringArray("part_id");

			_partList = GameCore.Allocator.GetGameObjectList();
			foreach (string id in partIdArray)
			{
				GameObject part = MyObject.GetMainPart().GetChildByIdDeep(id);
				if (part != null)
				{
					_partList.Add(part);
				}
				else
				{
					LogErr("Child part '{0}' not found", id);
				}
			}
		}

		private void OnPartReRegisterEvents(GameObject go)
		{
			go.OnKill += OnPartKill;
		}

		private void OnPartKill()
		{
			for (int i = _partList.Count - 1; i >= 0; i--)
			{
				GameObject go = _partList[i];
				if (go.IsKilled || go.IsDestroyed)
				{
					_partList.RemoveAt(i);
				}
			}
			if (_partList.Count == 0)
			{
				StartExit();
			}
		}
	}
}
