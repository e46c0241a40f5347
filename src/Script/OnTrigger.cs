/*
 * On the object's first trigger, each behavior unhooks itself and then either creates the
 * configured object list or starts the state exit.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	internal class OnTriggerCreate : CreateObjectBehavior
	{
		public override void RegisterEvents ()
		{
			MyObject.OnTrigger += OnTrigger ;
		}
		
		private void OnTrigger()
		{
			MyObject.OnTrigger -= OnTrigger ;
			
			CreateObjectList( null , Vector2.Zero , null , -999 ) ;
		}
	}

	internal class OnTriggerExit : ExitStateBehavior
	{
		public override void RegisterEvents ()
		{
			MyObject.OnTrigger += OnTrigger ;
		}

		private void OnTrigger()
		{
			MyObject.OnTrigger -= OnTrigger ;

			StartExit() ;
		}
	}
}
