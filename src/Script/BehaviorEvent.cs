/*
 * One named event with an int value, bound to a game object or one of its children and to a
 * behavior script found by id.
 */
namespace SyreVel.Script
{
	public class BehaviorEvent
	{
		public BehaviorEventNode EventNode ;
		public GameObject MyObject ;
		public BehaviorScript Behavior ;
		public string Name ;
		public string ChildId ;
		public string BehaviorId ;
		public int ValueInt ;
		public string ValueString ;
		
		public float Time
		{
			get { return EventNode.Time ; }
		}
		
		public BehaviorEvent( string childId , string behaviorId , string name , int value )
		{
			MyObject = null ;
			ChildId = childId ;
			Name = name ;
			ValueInt = value ;
			BehaviorId = behaviorId;
		}

		/// <summary>
		/// The target is go itself when ChildId is null, or else a deep child lookup; Behavior is
		/// looked up only when both the target and BehaviorId exist.
		/// </summary>
		public void SetObject( GameObject go )
		{
			if ( ChildId == null )
			{
				MyObject = go ;
			}
			else
			{
				MyObject = go.GetChildByIdDeep( ChildId ) ;
			}

		    if ( MyObject != null && BehaviorId != null )
		    {
                Behavior = MyObject.GetBehaviorScriptById( BehaviorId ) ;
            }
		}
		
		public override string ToString()
		{
			return Name ;
		}
		
	}
}
