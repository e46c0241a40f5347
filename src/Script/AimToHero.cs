using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    /// <summary>
    /// Rotuje objekt tak aby smeroval na hrdinu
    /// </summary>
    public class AimToHero : AimToPosition
    {
        #region Vypocet polohy a smeru hrdiny

        /// <summary>
        /// Converts the angle to the nearest hero from radians to degrees.
        /// </summary>
        protected override float GetAngleToTarget()
        {
            return MyObject.GetRotationToNearestHero().RadToDeg();
        }

        #endregion
    }
}
