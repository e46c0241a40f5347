/*
 * On kill, sends link_out to all links with a random link_value, default 1. Nothing is sent when
 * link_out is unset.
 */
namespace SyreVel.Script
{
	public class OnKillSendLink : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		protected void OnKill()
		{
			string linkOut = ParamString("link_out");
			if (linkOut != null)
			{
				MyObject.SendLinkToAll(MyObject, linkOut, ParamRandomIntRange("link_value", 1), true);
			}
		}
	}
}
