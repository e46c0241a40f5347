/*
 * During Init, sets a random scale from the scale range, given in percent, so 50 gives 0.5.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnInitScale : BehaviorScript
	{
		public override void RegisterEvents()
		{
		}

		public override void Init()
		{
			base.Init();
			MyObject.SetScale(ParamRandomVector2Range("scale") / 100f);
			IsDone = true;
		}
	}
}
