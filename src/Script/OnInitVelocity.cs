/*
 * During Init, sets the object's velocity from the velocity parameter, then marks itself done.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnInitVelocity : BehaviorScript
	{
		public override void RegisterEvents()
		{
		}

		public override void Init()
		{
			base.Init();
			MyObject.SetVelocity(ParamVector2("velocity"));
			IsDone = true;
		}
	}
}
