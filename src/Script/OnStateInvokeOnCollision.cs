/*
 * Simulates a collision on registration by running the before-collision and collision handlers
 * with no other object, at the object's own world position with normal (0, -1). It then starts the
 * exit.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnStateInvokeOnCollision : ExitStateBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.DoBeforeCollision(null);
			MyObject.InvokeOnCollision(null, MyObject.WorldPosition, new Vector2(0, -1));
			StartExit();
		}
	}
}
