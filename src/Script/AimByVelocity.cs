/*
 * Each frame, rotates the object to face its velocity relative to the level scroll, with the
 * scroll scaled by its layer's scroll factor.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class AimByVelocity : BehaviorScript
    {
        public override void RegisterEvents()
        {
            MyObject.OnUpdate += Update;
        }

        public void Update(float elapsedTime)
        {
            MyObject.SetRotation(Utils.GetRotationFromZero(MyObject.Velocity - MyLevel.ScrollSpeed * MyLayer.ScrollFactor));
        }
    }
}
