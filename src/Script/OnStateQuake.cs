/*
 * Triggers the inherited quake as soon as events are registered.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class OnStateQuake : BehaviorQuakeBase
	{
		public override void RegisterEvents()
		{
			Quake();
		}
	}
}
