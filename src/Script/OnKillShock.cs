/*
 * Triggers a shock at the object's world position whenever it is killed.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnKillShock : ShockBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		public void OnKill()
		{
			Shock(MyObject.WorldPosition);
		}
	}
}
