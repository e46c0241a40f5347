/*
 * Watches the object's environment changes. When the new environment equals the one named by env,
 * it runs a subclass action and then starts the state exit. The three subclasses do nothing, kill
 * the object or destroy it.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public abstract class OnEnvChangedBase : ExitStateBehavior
	{
		protected EnvironmentEnum _env ;
		
		public override void RegisterEvents ()
		{
			MyObject.OnEnvironmentChanged += OnEvironmentChanged ;
		}
		
		public override void Init ()
		{
			base.Init () ;
			
			_env = DataUtils.GetEnvironmentByString( ParamString( "env" , null ) ) ;
		}
		
		private void OnEvironmentChanged( EnvironmentEnum env )
		{
			if ( env == _env )
			{
				DoAction() ;
				
				StartExit() ;
			}
		}

		protected abstract void DoAction() ;

    }

    public class OnEnvExit : OnEnvChangedBase
    {

		protected override void DoAction ()
		{
		}
    }
    
    public class OnEnvKill : OnEnvChangedBase
    {

		protected override void DoAction ()
		{
			MyObject.Kill();
		}
    }
    
    public class OnEnvDestroy : OnEnvChangedBase
    {

		protected override void DoAction ()
		{
			MyObject.Destroy();
		}
    }
}
