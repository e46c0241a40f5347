/*
 * On kill, resolves the exit_all part ids with root_mode, default 1, at kill time rather than in
 * Init. It destroys the whole main part when the lookup reports that all parts exit. It destroys
 * the object itself when no list comes back, and otherwise each listed part.
 */
using SyreVel.JnG;
using System.Collections.Generic;

namespace SyreVel.Script
{
	public class OnKillDestroyPart : BehaviorScript
	{
		protected bool _bExitStateToAll;

		public override void Init()
		{
			base.Init();
		}

		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		public void OnKill()
		{
			List<GameObject> partList = ExitStateBehavior.GetExitPartList(ParamStringArray("exit_all"), MyObject, out _bExitStateToAll, ParamInt("root_mode", 1));

			if (_bExitStateToAll)
			{
				MyObject.GetMainPart().Destroy();
				return;
			}

			if (partList == null)
			{
				MyObject.Destroy();
				return;
			}

			foreach (GameObject part in partList)
			{
				part.Destroy();
			}

		}
	}
}
