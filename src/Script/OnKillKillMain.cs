/*
 * On kill, also kills the main part when this object is not it, then stops listening.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnKillKillMain : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		public void OnKill()
		{
			GameObject mainPart = MyObject.GetMainPart();
			if (mainPart != MyObject)
			{
				mainPart.Kill();
				MyObject.OnKill -= OnKill;
			}
		}
	}
}
