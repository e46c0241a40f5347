/*
 * On kill, switches to a random object_id, offset by a random vector from the offset range. The
 * kill mode is Destroy when destroy is set, otherwise None.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnKillSwitchTo : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		public void OnKill()
		{
			MyObject.SwitchToObject(ParamRandomString("object_id", ""), true, ParamRandomVector2Range("offset"), ParamBool("destroy") ? SwitchObjectKillModeEnum.Destroy : SwitchObjectKillModeEnum.None);
		}
	}
}
