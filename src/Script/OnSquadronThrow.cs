/*
 * Removes killed members from the object's linked list on each update. When that empties the list,
 * it starts a throw from the last killed member if place is 0, or with no source otherwise.
 */
using System;
using System.Linq ;

namespace SyreVel.Script
{
	public class OnSquadronThrow : ThrowObjectBehavior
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
					// Unlike the create variant, this object is not destroyed and stays hooked to
					// updates.
					if ( go.IsKilled )
					{
						MyObject.LinkedObjectList.RemoveAt( i ) ;
						if ( MyObject.LinkedObjectList.Count() == 0 )
						{
							if ( _place == 0 )
							{
								// place in position of killed captain
								StartThrow( go ) ;
							}
							else
							{
								// place at level start position
								StartThrow( null ) ;
							}
						}
					}
				}
			}
		}
	}
}
