/*
 * Sets the frame once in Init from the frame parameter's random pick and marks the behaviour done;
 * it registers no events.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;

namespace SyreVel.Script
{
	// @Params frame
	public class RandomFrame : BehaviorScript
	{
		public override void RegisterEvents()
		{
		}

		public override void Init()
		{
			MyObject.Frame = ParamRandomInt("frame", 0);
			IsDone = true;
		}
	}
}
