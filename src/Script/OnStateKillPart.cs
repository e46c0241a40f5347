/*
 * Resolves the parts to kill once in Init and kills them on registration. The main part is killed
 * when the exit-to-all flag is set, only this object is killed when there is no list, and
 * otherwise each listed part is killed.
 */
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
    public class OnStateKillPart : BehaviorScript
    {
		protected bool _bExitStateToAll = false;
		protected System.Collections.Generic.List<GameObject> _exitPartListAll = null;

		public override void Init()
		{
			base.Init();
			// Built during Init and kept in fields, so Kill uses the selection made at that time.
			_exitPartListAll = ExitStateBehavior.GetExitPartList(ParamStringArray("exit_all"), MyObject, out _bExitStateToAll, ParamInt("root_mode", 1));
		}

		public override void RegisterEvents()
        {
			Kill();
        }

		public void Kill()
		{
			if (_bExitStateToAll)
			{
				MyObject.GetMainPart().Kill();
			}
			else if (_exitPartListAll == null)
			{
				MyObject.Kill();
			}
			else
			{
				foreach (GameObject go in _exitPartListAll)
				{
					go.Kill();
				}
			}
		}
	}
}
