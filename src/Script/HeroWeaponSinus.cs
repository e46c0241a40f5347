/*
 * Gives this weapon's shots a curved flight and adds one looped machine-gun stream after the
 * configured ones. Each frame, before the base update fires anything, every stream's shared Bezier
 * path is rebuilt. The path runs from the slot's current position to a point 1200 units along +X.
 * It bends to one side or the other depending on the stream's number.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class HeroWeaponSinus : ItemWeapon
    {
        public override void RecalculateParams()
        {
            base.RecalculateParams();
            
            ShotStreamData d;

            if ((d = AddStreamData()) != null)
            {
                d.SoundId = "machine_gun";
                d.IsSoundLooped = true;
                d.GunFireId = "hero_gun_fire_basic";
            }
        }

        public override void Update(float elapsedTime)
        {
            foreach (ShotStream ss in StreamList)
            {
                if (ss.BezierPath == null)
                {
                    // Created once per stream; the single curve added here supplies the four
                    // control points that are rewritten below.
                    ss.BezierPath = new BezierPath("path", null);
                    ss.BezierPath.AddCurve(MySlot.WorldPosition, false, ss.MyObject.WorldRotation);
                }
                Vector2 targetPosition = MySlot.WorldPosition + new Vector2(1200, 0);
                // Even stream numbers leave the slot 20° to one side and odd ones 20° to the
                // other, so paired streams mirror each other.
                float angle = MySlot.Rotation + Utils.DegToRad((ss.Data.Number % 2 == 0 ? -20 : 20));

                ss.BezierPath.ControlPointList[0] = MySlot.WorldPosition;
                // The first handle lies 1000 units out from the start along the angle; the second
                // lies 500 units back from the end, in the opposite direction.
                ss.BezierPath.ControlPointList[1] = ss.BezierPath.ControlPointList[0] + Utils.GetVelocityVector2(1000, angle);
                ss.BezierPath.ControlPointList[3] = targetPosition;
                ss.BezierPath.ControlPointList[2] = ss.BezierPath.ControlPointList[3] +
                                                    Utils.GetVelocityVector2(500, angle - Utils.DegToRad(180));
                ss.BezierPath.CalculateLength();
            }
           
            // Runs after the paths are updated so that shots created this frame take the current
            // curve.
            base.Update(elapsedTime);
        }
    }
}
