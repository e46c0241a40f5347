/*
 * On kill, changes the object's physics class to the one named by the hit_class parameter.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class OnKillHitClass : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		public void OnKill()
		{
			MyObject.PhysClass = DataUtils.GetPhysClassByString(ParamString("hit_class"));
		}
	}
}
