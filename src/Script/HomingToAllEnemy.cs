/*
 * Homes like the base class, but falls back to the nearest destructible or group object within the
 * same range when no enemy is found.
 */
namespace SyreVel.Script
{
	public class HomingToAllEnemy : HomingToEnemy
	{
		protected override GameObject GetTargetObject()
		{
			GameObject go = base.GetTargetObject();
			if (go == null)
				go = MyObject.FindNearestTarget(TargetClass.Destructible | TargetClass.Group, _range);
			return go;
		}
	}
}
