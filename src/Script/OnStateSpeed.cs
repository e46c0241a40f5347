/*
 * Runs the base registration, then applies the inherited speed key once on state entry.
 */
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    public class OnStateSpeed: SpeedKeyValueBehavior
    {
        public override void RegisterEvents()
        {
            base.RegisterEvents();
            SetSpeedKey();
        }
    }
}
