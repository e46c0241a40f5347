/*
 * Gives this object a clone of the path and timeline of the layer object whose id matches
 * "object_id", with the copied path starting at this object's position.
 */
namespace SyreVel.Script
{
	public class OnStateTakePath : BehaviorScript
	{
		private string _objectId;

		public override void Init()
		{
			base.Init();
			_objectId = ParamString( "object_id" );
		}

		public override void RegisterEvents()
		{
			var go = MyLayer.GameObjectList.Find( obj => Utils.Equals( obj.Id, _objectId ) );
			if ( DoInEditor && go != null && go.MyPath != null )
			{
				var newPath = go.MyPath.Clone( MyObject );
				// The clone starts where the source object started, so its first control point is
				// replaced and its length is recalculated.
				newPath.ControlPointList[0] = MyObject.WorldPosition;
				newPath.CalculateLength();
				MyObject.ChangePath( newPath );
				if ( go.MyTimeLine != null )
				{
					MyObject.MyTimeLine = go.MyTimeLine.Clone( MyObject );
					MyObject.SetCurrentTimeLine( MyObject.MyTimeLine );
				}
			}
		}
	}
}
