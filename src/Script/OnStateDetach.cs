/*
 * Detaches the object from its parent into its own layer when it has a parent, then starts the
 * exit sequence in either case.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Detach part from parent
    /// </summary>
    public class OnStateDetach : ExitStateBehavior
    {
        public override void RegisterEvents()
        {
            if (MyObject.ParentObject != null)
            {
                MyObject.ParentObject.DetachChild(MyObject, MyLayer, true);                
            }

            StartExit();
        }
    }
}
