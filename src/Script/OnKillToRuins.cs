/*
 * On kill, turns the object into ruins, with physics class Ruins and target class None.
 */
namespace SyreVel.Script
{
	public class OnKillToRuins : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		public void OnKill()
		{
			MyObject.SetHitAndTargetClass(PhysClass.Ruins, TargetClass.None, true);
		}
	}
}
