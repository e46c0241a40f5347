/*
 * On a matching link, destroys the main part when main is set, otherwise this object.
 */
namespace SyreVel.Script
{
	public class OnLinkDestroy : OnLinkBehavior
	{
		protected override void DoAction(GameObject senderObject, string linkIn, int linkValue)
		{
			bool destroyMainPart = ParamBool("main");
			if (destroyMainPart)
			{
				MyObject.GetMainPart().Destroy();
			}
			else
			{
				MyObject.Destroy();
			}
		}
	}
}
