/*
 * Destroys the object's main part as soon as events are registered.
 */
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
    public class OnStateDestroyMain : BehaviorScript
    {
		public override void RegisterEvents()
        {
			MyObject.GetMainPart().Destroy();
        }
    }
}
