/*
 * Outside the editor, loads the file named by the music parameter when the state registers. If it
 * loaded, plays it from start_time or from the beginning.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnStateMusicPlay : BehaviorScript
	{
		protected float _startTime ;
		
		public override void RegisterEvents ()
		{
			if ( !GameCore.IsEditorEnabled && GameCore.SoundSystem.LoadMusic( ParamString( "music" , null ) ) ) 
			{
                if ( _startTime > 0f )
                {
                    // start_time is in milliseconds, so 2500 starts playback at 2.5 seconds.
                    GameCore.SoundSystem.PlayMusicFromPositionInSec( true , _startTime / 1000f ) ;
                } 
                else
                {
				    GameCore.SoundSystem.PlayMusic( true ) ;
                }
            }
		}

		public override void Init ()
		{
			base.Init () ;
			
			_startTime = Param( "start_time" , 0 ) ;
		}
	}
}
