/*
 * Creates the configured object list each time the object raises its destroy event.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnDestroyCreate : CreateObjectBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnDestroy += OnDestroy ;
		}

		public void OnDestroy()
		{
            CreateObjectList( null , Vector2.Zero , null , -999 ) ;
		}
	}
}
