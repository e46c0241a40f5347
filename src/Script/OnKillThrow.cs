/*
 * Starts the inherited throw whenever the owning object is killed.
 */
namespace SyreVel.Script
{

	public class OnKillThrow : ThrowObjectBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		private void OnKill()
		{
			StartThrow();
		}
	}
}
