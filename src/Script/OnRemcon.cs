/*
 * Two state exits are polled at the end of each update: one fires once a hero remcons the object,
 * the other once a hero cancels it. Each unhooks itself first.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	internal class OnRemconExit : ExitStateBehavior
	{
		private bool _cancelRemconable ;

		public override void RegisterEvents ()
		{
			MyObject.OnUpdateEnd += OnUpdateEnd ;
		}

		public override void Init ()
		{
			base.Init () ;

			// The main part is marked remconable here; when cancel is true, OnUpdateEnd clears the
			// flag again before exiting.
			MyObject.GetMainPart().IsRemconable = true ;
			_cancelRemconable = ParamBool( "cancel" , false ) ;
		}
		
		private void OnUpdateEnd ( float elapsedTime )
		{
			if ( MyObject.RemconedByHero != null )
			{
				MyObject.OnUpdateEnd -= OnUpdateEnd ;

				if ( _cancelRemconable ) { MyObject.GetMainPart().IsRemconable = false ; }
				
				StartExit();
			}
		}
	}

	internal class OnRemconCancelState : ExitStateBehavior
	{
		public override void RegisterEvents ()
		{
			MyObject.OnUpdateEnd +=OnUpdateEnd;
		}

		void OnUpdateEnd ( float elapsedTime )
		{
			if ( MyObject.RemconedCancelByHero != null )
			{
				MyObject.OnUpdateEnd -=OnUpdateEnd;

				StartExit () ;
			}
		}
	}
}
