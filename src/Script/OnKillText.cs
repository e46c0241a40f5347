/*
 * Sets the inherited text whenever the owning object is killed.
 */
namespace SyreVel.Script
{
	public class OnKillText : TextBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += SetText;
		}
	}
}
