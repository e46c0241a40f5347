/*
 * Unlocks the configured achievement as soon as the state registers its events, when DoInEditor
 * allows it.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class OnStateAch: AchBehavior
    {
        public override void RegisterEvents()
        {
            if (DoInEditor)
            {
                UnlockAch();
            }
        }
    }
}
