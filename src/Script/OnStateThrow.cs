/*
 * Starts the inherited throw on registration, but only when DoInEditor allows it.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
    public class OnStateThrow : ThrowObjectBehavior
	{
        public override void RegisterEvents()
        {
            if (DoInEditor)
            {
                StartThrow();
            }
        }
	}
}
