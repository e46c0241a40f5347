/*
 * Destroys its own object on registration, but only when DoInEditor allows it.
 */
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
    public class OnStateDestroy : BehaviorScript
    {
		public override void RegisterEvents()
        {
			if (DoInEditor)
			{
				MyObject.Destroy();
			}
        }
    }
}
