/*
 * Starts the exit sequence inherited from ExitStateBehavior as soon as the state registers, when
 * DoInEditor allows it.
 */
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    public class OnStateExit: ExitStateBehavior
    {
        public override void RegisterEvents()
        {
            if (DoInEditor)
            {
                StartExit();
            }
        }

        public override void Init()
        {
            base.Init();            
        }
                
    }
}
