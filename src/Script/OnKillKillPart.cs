/*
 * On kill, passes the kill on using the exit_all list, which is resolved once in Init with
 * root_mode, default 1. The main part is killed when all parts are to exit. The object itself is
 * killed when no list was resolved. Otherwise each listed part is killed.
 */
using SyreVel.JnG;
using System.Collections.Generic;

namespace SyreVel.Script
{
	public class OnKillKillPart : BehaviorScript
	{
		protected bool _bExitStateToAll;
		protected List<GameObject> _exitPartListAll;

		public override void Init()
		{
			base.Init();
			_exitPartListAll = ExitStateBehavior.GetExitPartList(ParamStringArray("exit_all"), MyObject, out _bExitStateToAll, ParamInt("root_mode", 1));

		}

		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		public void OnKill()
		{
			if (_bExitStateToAll)
			{
				MyObject.GetMainPart().Kill();
				return;
			}

			if (_exitPartListAll == null)
			{
				MyObject.Kill();
				return;
			}

			foreach (GameObject part in _exitPartListAll)
			{
				part.Kill();
			}

		}
	}
}
