/*
 * Triggers the inherited Shock at this object's world position when the state registers.
 */
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    public class OnStateShock: ShockBehavior
    {
        public override void RegisterEvents()
        {
            Shock(MyObject.WorldPosition);
        }
    }
}
