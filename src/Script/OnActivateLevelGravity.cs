/*
 * On first activation, sets the level's physics gravity to the gravity parameter, which is zero by
 * default; the handler is hooked only when DoInEditor is true.
 */
using Microsoft.Xna.Framework;
namespace SyreVel.Script
{
	public class OnActivateLevelGravity : BehaviorScript
	{
		Vector2 _gravity ;

		public override void Init ()
		{
			base.Init () ;
			_gravity = ParamVector2( "gravity" , 0 , 0 ) ;
		}

		public override void RegisterEvents ()
		{
			if ( DoInEditor )
			{
				MyObject.OnActivate += OnActivate ;
			}
		}
		
		private void OnActivate()
		{
			MyObject.OnActivate -= OnActivate ;

			MyLevel.PhysWorld.Gravity = _gravity ;
		}
	}
}
