/*
 * When a link arrives, loads the music file named by the music parameter and starts playing it,
 * whatever sender or value the link carries.
 */
namespace SyreVel.Script
{
	public class OnLinkMusicPlay : OnLinkBehavior
	{
		private string _musicFilename ;

		public override void Init ()
		{
			base.Init () ;
			_musicFilename = ParamString( "music" , null ) ;
		}

		protected override void DoAction( GameObject senderObject , string linkIn , int linkValue )
		{
			GameCore.SoundSystem.LoadMusic( _musicFilename ) ;
			
			GameCore.SoundSystem.PlayMusic( true ) ;
		}

	}
}
