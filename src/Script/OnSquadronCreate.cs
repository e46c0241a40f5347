/*
 * Checks the object's linked list on each update and removes killed members. When the last one is
 * removed, it creates the configured objects and destroys this object.
 */
using System;
using Microsoft.Xna.Framework;
using System.Linq ;

namespace SyreVel.Script
{
	public class OnSquadronCreate : CreateObjectBehavior
	{
		int _place ;

		public override void RegisterEvents ()
		{
			MyObject.OnUpdate += OnUpdate ;
		}

		public override void Init ()
		{
			base.Init () ;

			_place = ParamInt( "place" , 0 ) ;
		}
		
		private void OnUpdate( float elapsedTime )
		{
			if ( MyObject.LinkedObjectList != null )
			{
				for( int i = MyObject.LinkedObjectList.Count()-1 ; i >= 0 ; --i )
				{
					GameObject go = MyObject.LinkedObjectList[i] ;
					if ( go.IsKilled )
					{
						MyObject.LinkedObjectList.RemoveAt( i ) ;
						if ( MyObject.LinkedObjectList.Count() == 0 )
						{
							// A place of 0 passes the last killed member and its part data's
							// TargetOffset as the source; any other value passes no source and a
							// zero offset.
							if ( _place == 0 )
							{
								// place in position of killed captain
								CreateObjectList( go , go.PartData.TargetOffset , null , -999 ) ;
							}
							else
							{
								// place at level start position
								CreateObjectList( null , Vector2.Zero , null , -999 ) ;
							}

							MyObject.Destroy() ;
						}
					}
				}
			}
		}
	}
}
