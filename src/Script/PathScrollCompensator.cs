/*
 * Each update adds the level scroll distance to the path offset, so the path moves along with the
 * scroll.
 */
namespace SyreVel.Script
{
	public class PathScrollCompensator : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
		}

		private void OnUpdate( float elapsedTime )
		{
			MyObject.PathOscilation += MyLevel.ScrollSpeed * elapsedTime;
		}
	}
}
