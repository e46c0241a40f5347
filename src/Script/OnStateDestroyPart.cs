/*
 * Destroys the parts picked by the exit_all parameter as soon as events are registered. The
 * selection is delegated to ExitStateBehavior.GetExitPartList with root_mode, default 1.
 */
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
    public class OnStateDestroyPart : BehaviorScript
    {
		private string[] _partIdArray;
		private int _rootMode;

		public override void Init()
		{
			base.Init();
			
			_partIdArray = ParamStringArray("exit_all");
			_rootMode = ParamInt("root_mode", 1);
		}

		public override void RegisterEvents()
        {
			Kill();
        }
		
		public void Kill()
		{
			bool bExitStateToAll;
			// The list is built fresh on each Kill call, and the out flag is read before the list.
			System.Collections.Generic.List<GameObject> exitPartListAll = ExitStateBehavior.GetExitPartList(_partIdArray, MyObject, out bExitStateToAll, _rootMode);

			// There are three outcomes: the exit-to-all flag destroys the main part, a null list
			// destroys only this object, and otherwise each listed part is destroyed.
			if (bExitStateToAll)
			{
				MyObject.GetMainPart().Destroy();
			}
			else if (exitPartListAll == null)
			{
				MyObject.Destroy();
			}
			else
			{
				foreach (GameObject go in exitPartListAll)
				{
					go.Destroy();
				}
			}
			// Runs on every path, including when the list is null or was not iterated.
			GameCore.Allocator.DeleteAliasingGameObjectList(exitPartListAll);
		}
	}
}
