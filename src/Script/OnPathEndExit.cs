/*
 * Starts the exit once, when the path ends; the handler unsubscribes itself before calling
 * StartExit.
 */
namespace SyreVel.Script
{
	public class OnPathEndExit : ExitStateBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnPathEnd += OnPathEnd;
		}

		private void OnPathEnd()
		{
			MyObject.OnPathEnd -= OnPathEnd;
			StartExit();
		}
	}
}
