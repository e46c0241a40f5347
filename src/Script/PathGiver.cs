/*
 * At init and outside the editor, gives each pathless linked object a clone of the first linked
 * path, starting at its own position, plus that object's timeline if it has none, then destroys
 * this giver.
 */
namespace SyreVel.Script
{
	public class PathGiver : BehaviorScript
	{
		public override void RegisterEvents()
		{
		}

		public override void Init()
		{
			if ( !GameCore.IsEditorEnabled && MyObject.LinkedObjectList != null )
			{
				GameObject go = null;
				foreach ( var go2 in MyObject.LinkedObjectList )
				{
					if ( go2.MyPath != null )
					{
						go = go2;
						break;
					}
				}

				if ( go == null )
				{
					// If no linked object has a path, only an error is logged, and this object is
					// not destroyed.
					LogErr( "No linked object with path" );
				}
				else
				{
					foreach ( var go2 in MyObject.LinkedObjectList )
					{
						if ( go2 != go && go2.MyPath == null )
						{
							go2.PathTime = go.PathTime;
							var newPath = go.MyPath.Clone( go2 );
							newPath.ControlPointList[0] = go2.WorldPosition;
							newPath.CalculateLength();
							go2.ChangePath( newPath );
						}

						if ( go.MyTimeLine != null && go2 != go && go2.MyTimeLine == null )
						{
							go2.MyTimeLine = go.MyTimeLine.Clone( go2 );
							go2.SetCurrentTimeLine( go2.MyTimeLine );
						}
					}

					MyObject.Destroy();
				}
			}
		}
	}
}
