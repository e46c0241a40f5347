/*
 * Starts the state exit on the object's first kill, unsubscribing first so later kills do nothing.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class OnKillExit : ExitStateBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		public void OnKill()
		{
			MyObject.OnKill -= OnKill;

			StartExit();
		}
	}
}
