/*
 * Unlocks the configured achievement whenever the owning object is killed.
 */
using Microsoft.Xna.Framework;
using Steamworks;

namespace SyreVel.Script
{
	public class OnKillAch : AchBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		private void OnKill()
		{
			UnlockAch();
		}
	}
}
