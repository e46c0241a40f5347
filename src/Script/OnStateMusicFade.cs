/*
 * Moves the music volume factor toward fade_to percent by fade_speed percent per unit of elapsed
 * time, then exits; a speed of zero or less sets the target at once.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnStateMusicFade : ExitStateBehavior
	{
		private float _targetFadeFactor ;
		private float _fadeSpeed ;
		
		public override void RegisterEvents()
		{
			// Reads fields set in Init, so Init must run first.
			if ( _fadeSpeed <= 0 )
			{
				GameCore.SoundSystem.MusicVolumeFactor = _targetFadeFactor ;

				StartExit() ;
			}
			else
			{
				MyObject.OnUpdate += OnUpdate ;
			}
		}

		public override void Init ()
		{
			base.Init () ;

			_targetFadeFactor = Param( "fade_to" , 0 ) / 100f ;
			_fadeSpeed = Param( "fade_speed" , 0 ) / 100f ;
		}

		private void OnUpdate( float elapsedTime )
		{
			float fadeFactor = GameCore.SoundSystem.MusicVolumeFactor ;

			bool stop = Utils.ChangeValueToTarget( ref fadeFactor , _targetFadeFactor , _fadeSpeed * elapsedTime ) ;

			if ( stop )
			{
				MyObject.OnUpdate -= OnUpdate ;

				StartExit();
			}

			// This is written after the exit as well, so the final target value is applied.
			GameCore.SoundSystem.MusicVolumeFactor = fadeFactor ;
		}
	}
}
