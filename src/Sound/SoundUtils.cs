/*
 * Converts a position in 1920x1080 virtual screen coordinates to volume and stereo pan, and
 * converts volume between linear and squared scales.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Sound
{
    public static class SoundUtils
    {
        public static float GetVolumePercentageByVirtualScreePosition(Vector2 vsPos)
        {
            float v = 1.0f;

            // Volume fades to zero over 150 units past either side and 300 past top or bottom, and
            // the two fades multiply: X 1995 gives 0.5.
            if (vsPos.X > 1920)
            {
                v = System.Math.Max(0, 1 - (vsPos.X - 1920) / 150);
            }
            else if (vsPos.X < 0)
            {
                v = System.Math.Max(0, 1 + (vsPos.X) / 150);
            }

            if (vsPos.Y > 1080)
            {
                v *= System.Math.Max(0, 1 - (vsPos.Y - 1080) / 300);
            }
            else if (vsPos.Y < 0)
            {
                v *= System.Math.Max(0, 1 + (vsPos.Y) / 300);
            }

            return v;
        }

        public static float GetPaningByVirtualScreePosition(Vector2 vsPos)
        {
            if (Options.SoundPanningLevel <= 0) return 0;
            // The clamped X maps to -0.5..0.5, then level 1 narrows it to ±0.1 and higher levels
            // to ±0.25.
            float pan = Utils.Clamp(vsPos.X / 1920, 0, 1) - 0.5f;

            if (Options.SoundPanningLevel == 1)
            {
                pan /= 5;
            }
            else
            {
                pan /= 2;
            }

            return pan;
        }

        public static float GetExponentialVolume(float normalVolume)
        {
            // Squares a 0..100 value back onto 0..100: 50 gives 25, and GetNormalVolume turns 25
            // back into 50.
            return (normalVolume * normalVolume) / 100.0f;
        }

        public static float GetNormalVolume(float exponentialVolume)
        {
            return (float)System.Math.Round(Utils.Sqrt(exponentialVolume * 100));
        }
    }
}
