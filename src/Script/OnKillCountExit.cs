/*
 * Starts the state exit once the level reports count kills of objects using the part data named by
 * object_id.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{


	public class OnKillCountExit : ExitStateBehavior
	{
		private int _killCount;
		private int _wantedKillCount;
		private PartData _wantedPartData;

		public override void RegisterEvents()
		{
			// Without resolved part data, the level kill event is never subscribed, so the exit
			// cannot start.
			if (_wantedPartData != null)
			{
				MyLevel.OnObjectKill += OnObjectKill;
			}
		}

		public override void Init()
		{
			base.Init();

			_wantedPartData = GameCore.GetPartData(ParamString("object_id"), true);
			_wantedKillCount = ParamInt("count");
		}

		private void OnObjectKill(GameObject go)
		{
			if (go.PartData == _wantedPartData)
			{
				_killCount++;
				// With count 3, the exit starts on the third matching kill and again on each later
				// one.
				if (_killCount >= _wantedKillCount)
				{
					StartExit();
				}
			}
		}
	}
}
