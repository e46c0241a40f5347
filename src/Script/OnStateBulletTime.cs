/*
 * Sets the target game time factor from $factor in percent, clamped to 0.1..2.0 (50 becomes 0.5),
 * and then starts the exit. Nothing happens while the time compressor is on or the level disables
 * bullet time.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class OnStateBulletTime: ExitStateBehavior
    {
        public override void RegisterEvents()
        {
            if (DoInEditor)
            {
                if (GameJnG.IsTimeCompressorEnabled == false && MyLevel.NoBulletTime == false)
                {
                    GameCore.TargetTimeFactor = MathHelper.Clamp(Param("factor", 100) / 100, 0.1f, 2.0f);
                    // Slowing down uses a change speed of 1.75; a factor of 1 or more uses 0.75.
                    if (GameCore.TargetTimeFactor < 1.0f)
                    {
                        GameCore.TimeFactorChangeSpeed = 1.75f;
                    }
                    else
                    {
                        GameCore.TimeFactorChangeSpeed = 0.75f;
                    }

                    StartExit();
                }
            }
        }
    }
}
