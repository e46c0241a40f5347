/*
 * Records a level find when the object is killed. FindBehavior reads find_id and find_number in
 * Init. SetFind checks that the pair is declared available in the level data, and logs and stops
 * if it is not. It then adds the number to the achievement manager's set for that id, creating the
 * set on first use. OnKillFind calls SetFind from the kill event.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class FindBehavior : BehaviorScript
	{
		private string _findId;
		private int _findNumber;

		public override void RegisterEvents()
		{
		}

		public override void Init()
		{
			base.Init();
			_findId = ParamString("find_id");
			_findNumber = ParamInt("find_number");
		}

		public void SetFind()
		{
			if (MyLevel.LevelData == null || MyLevel.LevelData.AvailableFindDictionary == null 
			    || !MyLevel.LevelData.AvailableFindDictionary.ContainsKey(_findId) 
			    || !MyLevel.LevelData.AvailableFindDictionary[_findId].Contains(_findNumber))
			{
				LogErr($"find_{_findId} = {_findNumber} is not available in level {MyLevel.Id} - this find is not defined in level_set.txt");
				return;
			}

			if(!GameJnG.AchievementManager.LevelAchievedFindDictionary.ContainsKey(_findId))
			{
				GameJnG.AchievementManager.LevelAchievedFindDictionary[_findId] = new HashSet<int>();
			}

			// A number that is already recorded is logged rather than added again, so each id
			// keeps distinct numbers.
			if (!GameJnG.AchievementManager.LevelAchievedFindDictionary[_findId].Contains(_findNumber))
			{
				GameJnG.AchievementManager.LevelAchievedFindDictionary[_findId].Add(_findNumber);
			}
			else
			{
				LogErr($"Achieved find_{_findId} already contains number {_findNumber}");
			}
		}
	}

	public class OnKillFind : FindBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		private void OnKill()
		{
			SetFind();
		}
	}
}
