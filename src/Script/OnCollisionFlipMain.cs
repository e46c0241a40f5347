/*
 * Turns the main part to face away from what it hits by negating its X scale when the collision
 * normal points sideways against its current facing.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnCollisionFlipMain : BehaviorScript
    {       
        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            float angle = Utils.RadToDeg(Utils.GetRotationFromZero(normal));
            GameObject mainPart = MyObject.GetMainPart();
            // For example, a normal at 90 degrees with Scale.X of 1 falls in the 70 to 110 band,
            // so Scale.X becomes -1; angles near 0 or 180 never flip.
            if ( (angle < -70 && angle > -110 && mainPart.Scale.X < 0) || (angle > 70 && angle < 110 && mainPart.Scale.X > 0))
            {
                mainPart.SetScale(mainPart.Scale.X * -1, mainPart.Scale.Y);
            }
        }
    }
}
