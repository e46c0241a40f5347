/*
 * On the first kill, sets the target part, unsubscribes and marks the behavior done.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnKillSetTargetPart : SetTargetPartBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		private void OnKill()
		{
			SetTargetPart();
			MyObject.OnKill -= OnKill;
			IsDone = true;
		}

	}
}
