/*
 * During Init, sets the sprite frame to a random integer from the frame parameter, then finishes.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnInitFrame : BehaviorScript
	{
		public override void RegisterEvents()
		{
		}

		public override void Init()
		{
			base.Init();
			MyObject.SpriteRenderer.Frame = ParamRandomInt("frame");
			IsDone = true;
		}
	}
}
