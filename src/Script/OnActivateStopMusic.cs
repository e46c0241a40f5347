/*
 * On first activation, sets the music volume factor to zero, unhooks itself and marks the behavior
 * done.
 */
namespace SyreVel.Script
{
	public class OnActivateStopMusic : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.OnActivate += OnActivate ;
		}
		
		public void OnActivate()
		{
			GameCore.SoundSystem.MusicVolumeFactor = 0 ;
			
			MyObject.OnActivate -= OnActivate ;
			
			IsDone = true ;
		}
	}
	
}
