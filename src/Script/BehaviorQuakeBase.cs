/*
 * Sets the level's quake value from the "quake" parameter, default 100, whenever Quake is called.
 */
namespace SyreVel.Script
{
	public class BehaviorQuakeBase : BehaviorScript
	{
		public override void RegisterEvents()
		{
		}

		public void Quake()
		{
			MyLevel.Quake = Param("quake", 100);
		}
	}
}
