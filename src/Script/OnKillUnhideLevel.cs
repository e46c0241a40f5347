/*
 * On kill, adds level_id to the achievement manager's unhide list. When the id is missing or is
 * not a campaign level, it logs an error and adds nothing.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class OnKillUnhideLevel : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		private void OnKill()
		{
			string levelId = ParamString("level_id");
			if (levelId == null)
			{
				LogErr("Undefined level_id");
				return;
			}
			if(GameJnG.Campaign.GetLevelData(levelId) == null)
			{
				LogErr("Unable to unhide non campaign level_id '{0}'", levelId);
				return;
			}
			GameJnG.AchievementManager.LevelUnhideList.Add(ParamString("level_id"));
		}
	}
}
