/*
 * Base for behaviors that act once a squad of linked objects has shrunk. Init fills _squadList
 * from the object's linked list and reads the delay and the count limit. OnUpdate drops killed
 * members, and destroyed ones too if check_destroyed is set. It arms the action at the limit,
 * waits out the delay and calls DoAction, which the subclasses use to finish the level, send a
 * link, kill the object or exit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Linq ;

namespace SyreVel.Script
{
	public abstract class OnSquadronBehavior : ExitStateBehavior
	{
		protected bool _actionReady ;
		private bool _checkDestroyed ;
		protected bool _ignoreFirst ;
		protected float _actionTimer ;
		protected int _minCount ;
		
		protected List< GameObject > _squadList ;

		public override void Init ()
		{
			base.Init () ;

			_actionTimer = Param( "delay" , 0 ) / 1000f ;
			_minCount = ParamInt( "min_count" , 0 ) ;
			_checkDestroyed = ParamBool( "check_destroyed" , false ) ;

			if ( MyObject.LinkedObjectList != null )
			{
				_squadList = GameCore.Allocator.CloneGameObjectList( MyObject.LinkedObjectList ) ;
			}
			else
			{
				_squadList = null ;
			}
		}

		public override void RegisterEvents()
		{
			if ( _squadList != null )
			{
				MyObject.OnUpdate += OnUpdate ;
			}
		}
		
		protected virtual void OnUpdate( float elapsedTime )
		{
			if ( _squadList != null )
			{
				// Walking backwards keeps indices valid while removing, and with _ignoreFirst
				// index 0 is skipped. With min_count 2 and four members, the action arms when two
				// remain; with _ignoreFirst the limit becomes 3, counting the kept first member.
				for( int i = _squadList.Count()-1 ; i >= (_ignoreFirst ? 1 : 0) ; --i )
				{
					GameObject go = _squadList[i] ;
					if ( go.IsKilled || ( _checkDestroyed && go.IsDestroyed ) )
					{
						_squadList.RemoveAt( i ) ;
						if ( _squadList.Count() <= _minCount + (_ignoreFirst ? 1 : 0) )
						{
							_actionReady = true ;
						}
					}
				}
			}

			// The delay is given in milliseconds and counts down only after arming; the handler is
			// unhooked before DoAction, so the action cannot run twice.
			if ( _actionReady && Utils.ChangeValueToTarget( ref _actionTimer , 0f , elapsedTime ) )
			{
				MyObject.OnUpdate -= OnUpdate ;

				DoAction();
			}
		}

		protected virtual void DoAction() { }
	}

	public class OnSquadronFinishLevel : OnSquadronBehavior
	{
		protected SyreVel.JnG.FinishLevelModeEnum _mode ;
		protected float _fadeDelay ;
		
		public override void RegisterEvents ()
		{
			base.RegisterEvents () ;

			_mode = ParamBool( "failed" , false ) ? SyreVel.JnG.FinishLevelModeEnum.Failed : SyreVel.JnG.FinishLevelModeEnum.WinAndFlyOut ;
			
			// The default fade delay is 750 ms for a failed finish and 2000 ms otherwise, stored
			// in seconds.
			_fadeDelay = ( Param( "fade_delay" , _mode == SyreVel.JnG.FinishLevelModeEnum.Failed ? 750 : 2000 ) ) / 1000f ;
		}
		
		protected override void DoAction()
		{
			JnG.GameJnG.SetFinishLevel( MyLevel , _mode , _fadeDelay ) ;

			MyObject.Destroy() ;
		}
	}

	public class OnSquadronSendLink : OnSquadronBehavior
	{
		protected string _linkOut ;

		public override void Init ()
		{
			base.Init () ;

			_linkOut = ParamString( "link_out" , null ) ;
			_ignoreFirst = ParamBool( "send_to_first" , false ) ;
		}
		
		protected override void DoAction()
		{
			// With send_to_first, the first linked member, which is left out of the count, is the
			// only one to get the link.
			if ( _ignoreFirst )
			{
				if ( !Utils.IsNullOrEmpty( MyObject.LinkedObjectList ) )
				{
					MyObject.LinkedObjectList[0].DoOnLink( MyObject , _linkOut , 0 , true ) ;
				}
			}
			else
			{
				MyObject.SendLinkToAll( MyObject , _linkOut , 0 , true ) ;
			}

			MyObject.Destroy() ;
		}
	}

	public class OnSquadronKill : OnSquadronBehavior
	{
		protected override void DoAction()
		{
			MyObject.Kill() ;
		}
	}

	public class OnSquadronExit : OnSquadronBehavior
	{
		protected override void DoAction()
		{
			StartExit() ;
		}
	}
}
