/*
 * On a matching link, hits every linked object for the link value, with an unknown damage type and
 * the sender as the hitting object.
 */
namespace SyreVel.Script
{
	public class OnLinkHit : OnLinkBehavior
	{
		protected override void DoAction(GameObject senderObject, string linkIn, int linkValue)
		{
			if (MyObject.LinkedObjectList != null)
			{
				foreach (GameObject obj in MyObject.LinkedObjectList)
				{
					obj.Hit(linkValue, DamageTypeEnum.Unknown, senderObject);
				}
			}
		}
	}
}
