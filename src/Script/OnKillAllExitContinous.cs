/*
 * Polls every frame and starts the state exit once all listed parts are killed or destroyed.
 * RegisterEvents builds the list from the part_id values read in Init. It looks ids up under the
 * object itself when part_root_mode is 0, or under the main part otherwise, the default being 1.
 * It keeps only parts that exist and are alive. If no part qualifies, the exit starts on the first
 * update. After exiting, the update unsubscribes itself and sets IsDone from exit_done.
 */
using SyreVel.JnG;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnKillAllExitContinous : ExitStateBehavior
	{
		private List<GameObject> _partList;
		private string[] _partIdArray;
		private int _partRootMode;
		private bool _exitDone;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;

			_partList = GameCore.Allocator.GetGameObjectList();
			foreach (string id in _partIdArray)
			{
				GameObject part;
				if (_partRootMode == 0)
				{
					part = MyObject.GetChildByIdDeep(id);
				}
				else
				{
					part = MyObject.GetMainPart().GetChildByIdDeep(id);
				}
				if (part != null && part.IsAlive)
				{
					_partList.Add(part);
				}
			}
		}

		public override void Init()
		{
			base.Init();

			_partIdArray = ParamStringArray("part_id");
			_partRootMode = ParamInt("part_root_mode", 1);
			_exitDone = ParamBool("exit_done");

		}

		private void OnUpdate(float elapsedTime)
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
				MyObject.OnUpdate -= OnUpdate;
				IsDone = _exitDone;
			}
		}
	}
}
