/*
 * Outside the editor, a change event with a positive value switches this object to a clone of a
 * random linked object's path.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class PathChange : BehaviorScript
	{
		public static string[] PathEvents = new string[] { "change" };

		public override void RegisterEvents()
		{
		}

		public override void DoEvent( BehaviorEvent behEvent, BehaviorTimeLine sourceTimeLine )
		{
			if ( GameCore.IsEditorEnabled == false )
			{
				if ( behEvent.ValueInt > 0 )
				{
					var go2 = Utils.GetRandomItem( behEvent.EventNode.LinkedObjectList );
					if ( go2 != null && go2.MyPath != null )
					{
						// The object restarts at the beginning of the new path.
						MyObject.PathTime = 0;
						var newPath = go2.MyPath.Clone( MyObject );
						if ( go2.PathOscilation != Vector2.Zero )
						{
							// The clone is shifted by the source object's current oscillation
							// offset, so it matches where that object is.
							newPath.Move( go2.PathOscilation );
						}

						newPath.ControlPointList[0] = MyObject.WorldPosition;
						newPath.CalculateLength();
						MyObject.ChangePath( newPath );
					}
				}
			}
		}
	}
}
