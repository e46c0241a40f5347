/*
 * Runs the inherited SetTargetPart action once, when the state registers its events.
 */
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    public class OnStateSetTargetPart: SetTargetPartBehavior
    {
        public override void RegisterEvents()
        {
            SetTargetPart();
        }

    }
}
