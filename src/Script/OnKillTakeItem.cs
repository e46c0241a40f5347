/*
 * Runs the inherited item take whenever the owning object is killed.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnKillTakeItem : TakeItemBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		private void OnKill()
		{
			TakeItem();
		}
	}
}
