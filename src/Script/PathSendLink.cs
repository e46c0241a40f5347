/*
 * Outside the editor, an event sends the "link_out" name chosen by its integer value to each
 * object linked to the event node, with value 1.
 */
namespace SyreVel.Script
{
	public class PathSendLink : BehaviorScript
	{
		public static string[] PathEvents = new string[] { "link_number" };
		private string[] _linkOutArray;

		public override void RegisterEvents()
		{
		}

		public override void Init()
		{
			base.Init();
			_linkOutArray = ParamStringArray( "link_out" );
		}

		public override void DoEvent( BehaviorEvent behEvent, BehaviorTimeLine sourceTimeLine )
		{
			// Out-of-range values do nothing. With three names, 0 to 2 send, while 3 or -1 are
			// ignored.
			if ( GameCore.IsEditorEnabled == false && behEvent.EventNode.LinkedObjectList != null && _linkOutArray != null && behEvent.ValueInt >= 0 && behEvent.ValueInt < _linkOutArray.Length )
			{
				foreach ( var go2 in behEvent.EventNode.LinkedObjectList )
				{
					go2.DoOnLink( MyObject, _linkOutArray[behEvent.ValueInt], 1 );
				}
			}
		}
	}
}
