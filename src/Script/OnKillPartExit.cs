/*
 * Starts the state exit when any part listed in part_id is killed. Init resolves those parts with
 * the inherited root mode. RegisterEvents defers the kill subscriptions to the first
 * OnUpdateBegin, which then unsubscribes itself. OnUnregisterEvents removes the kill subscriptions
 * again.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace SyreVel.Script
{
	public class OnKillPartExit : ExitStateBehavior
	{
		private List<GameObject> _killledPartList;
		
		public override void Init()
		{
			base.Init();
			bool bExitStateToAll;
			string[] partIdArray = ParamStringArray("part_id");
			_killledPartList = ExitStateBehavior.GetExitPartList(partIdArray, MyObject, out bExitStateToAll, _rootMode);
		}

		public override void RegisterEvents()
		{
			if (_killledPartList != null)
			{
				foreach (GameObject part in _killledPartList)
				{
					// Drops kill subscriptions left from an earlier registration before
					// OnUpdateBegin adds new ones.
					part.OnKill -= OnKill;
				}
			}
			MyObject.OnUnregisterEvents += OnUnregisterEvents;
			MyObject.OnUpdateBegin += OnUpdateBegin;
		}

		private void OnUnregisterEvents()
		{
			if (_killledPartList != null)
			{
				foreach (GameObject part in _killledPartList)
				{
					part.OnKill -= OnKill;
				}
			}
		}

		private void OnUpdateBegin(float elapsedTime)
		{
			MyObject.OnUpdateBegin -= OnUpdateBegin;
			if (_killledPartList != null)
			{
				foreach (GameObject part in _killledPartList)
				{
					part.OnKill += OnKill;
				}
			}
		}

		private void OnKill()
		{
			StartExit();
		}
	}
}
