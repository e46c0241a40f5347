/*
 * When DoInEditor is true, starts the state exit as soon as the object activates.
 */
namespace SyreVel.Script
{
	public class OnActivateExit : ExitStateBehavior
	{
		public override void RegisterEvents ()
		{
			if ( DoInEditor )
			{
				MyObject.OnActivate += OnActivate ;
			}
		}
		
		private void OnActivate()
		{
			StartExit() ;
		}
	}
}
