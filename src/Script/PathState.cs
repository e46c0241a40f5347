/*
 * On a "State" event, sets the part state named by the event's string. The state goes to the whole
 * main-part tree when "exit_all" selects all, otherwise to each listed exit part, or to this
 * object when no list exists.
 */
using System.Collections.Generic;

namespace SyreVel.Script
{
	public class PathState : BehaviorScript
	{
		public static string[] PathEvents = new string[] { "State" };
		protected bool _bExitStateToAll;
		protected List<GameObject> _exitPartListAll;
		protected bool _ignoreKilled;

		public override void RegisterEvents()
		{
		}

		public override void Init()
		{
			base.Init();
			_exitPartListAll = ExitStateBehavior.GetExitPartList( ParamStringArray( "exit_all" ), MyObject, out _bExitStateToAll, ParamInt( "root_mode", 1 ) );
			// Defaults to true, so states change even on objects that are no longer alive. False
			// limits changes to living objects.
			_ignoreKilled = ParamBool( "ignore_killed", true );
		}

		public override void DoEvent( BehaviorEvent behEvent, BehaviorTimeLine sourceTimeLine )
		{
			if ( Utils.Equals( behEvent.Name, "State" ) )
			{
				// The all-parts branch has no alive check, regardless of ignore_killed.
				if ( _bExitStateToAll )
				{
					MyObject.GetMainPart().ChangePartStateToAll( behEvent.ValueString );
				}
				else
				{
					if ( _exitPartListAll == null )
					{
						if ( _ignoreKilled || MyObject.IsAlive )
						{
							MyObject.ChangePartState( behEvent.ValueString );
						}
					}
					else
					{
						foreach ( var partObject in _exitPartListAll )
						{
							if ( _ignoreKilled || partObject.IsAlive )
							{
								partObject.ChangePartState( behEvent.ValueString );
							}
						}
					}
				}
			}
		}
	}
}
