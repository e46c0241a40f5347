/*
 * On the object's first activation, creates the configured object list and then unhooks itself, so
 * later activations create nothing.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnActivateCreate : CreateObjectBehavior
	{
		public override void RegisterEvents ()
		{
			MyObject.OnActivate += OnActivate ;
		}
		
		private void OnActivate()
		{
			CreateObjectList( null , Vector2.Zero , null , -999 ) ;
			
			MyObject.OnActivate -= OnActivate ;
		}
	}
}
