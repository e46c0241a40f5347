/*
 * Supplies HomingToTarget with the nearest object of the all-enemy target class within the "range"
 * parameter, default 500; subclasses reuse _range for their own searches.
 */
namespace SyreVel.Script
{
	using Microsoft.Xna.Framework;

	public class HomingToEnemy : HomingToTarget
	{
		protected float _range;

		public override void Init()
		{
			base.Init();
			_range = Param("range", 500);
		}

		protected override GameObject GetTargetObject()
		{
			return MyObject.FindNearestTarget(TargetClass.AllEnemy, _range, 0f, null);
		}
	}
}
