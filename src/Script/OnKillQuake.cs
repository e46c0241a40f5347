/*
 * Runs the inherited quake whenever the owning object is killed.
 */
namespace SyreVel.Script
{
	public class OnKillQuake : BehaviorQuakeBase
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += Quake;
		}
	}
}
