/*
 * When DoInEditor is true, activation makes the main part send link_out with link_value (0 by
 * default) to all its links, with this object as sender, and then starts the state exit.
 */
namespace SyreVel.Script
{
	public class OnActivateSendLink : ExitStateBehavior
	{
		private string _eventName ;
		private int _eventValue ;
		
		public override void RegisterEvents ()
		{
			if ( DoInEditor )
			{
				MyObject.OnActivate += OnActivate ;
			}
		}
		
		public override void Init ()
		{
			base.Init () ;

			_eventName = ParamString( "link_out" , null ) ;
			_eventValue = ParamInt( "link_value" , 0 ) ;
		}
		
		private void OnActivate()
		{
            MyObject.GetMainPart().SendLinkToAll( MyObject , _eventName , _eventValue , true ) ;

            StartExit() ;
		}
	}
}
