/*
 * On a matching link, sets the level quake from the quke parameter, default 100.
 */
namespace SyreVel.Script
{
	public class OnLinkQuake : OnLinkBehavior
	{
		protected override void DoAction(GameObject senderObject, string linkIn, int linkValue)
		{
			MyLevel.Quake = Param("quke", 100f);
		}
	}
}
