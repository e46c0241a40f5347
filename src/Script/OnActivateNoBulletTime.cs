/*
 * On first activation, sets the level's NoBulletTime flag from the enabled parameter (true by
 * default), unhooks itself and marks the behavior done.
 */
namespace SyreVel.Script
{
    public class OnActivateNoBulletTime: BehaviorScript
    {
		bool _bEnabled ;

		public override void Init ()
		{
			base.Init () ;
			_bEnabled = ParamBool( "enabled" , true ) ;
		}

		public override void RegisterEvents ()
        {
            MyObject.OnActivate += OnActivate ;
        }

        private void OnActivate()
        {
			MyObject.OnActivate -= OnActivate ;

			MyLevel.NoBulletTime = _bEnabled ;

			IsDone = true ;

        }
    }
}
