/*
 * Copies the main part's damage onto this object once, at registration.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class DamageByMainPart : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.Damage = MyObject.GetMainPart().Damage;
		}
	}
}
