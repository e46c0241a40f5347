/*
 * Schedules a kill on a matching link while the object is updatable and not yet killed. The timer
 * is the link value times a random delay in milliseconds, so 2 and 500 give 1 second.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnLinkKill : OnLinkBehavior
	{

		protected override void DoAction(GameObject senderObject, string linkIn, int linkValue)
		{
			if (MyObject.IsUpdatable && !MyObject.IsKilled)
			{
				MyObject.KillTimer = linkValue * ParamRandomIntRange("delay", 0)  / 1000.0f;
			}
		}
	}
}
