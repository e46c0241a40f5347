/*
 * Steers a hero shot along a cubic Bézier path from its start object. The path ends at the nearest
 * enemy, boss, corpse or pickable within 1000 units, or at a random point down-right when none is
 * found. The shot does nothing unless its BehaviorData is a HeroShotData.
 */
using SyreVel.Script;

using Microsoft.Xna.Framework;


namespace SyreVel.Script.HeroShot {
    public class Medusa : BehaviorScript {

        public override void RegisterEvents() {
            var shotData = MyObject.BehaviorData as HeroShotData;
            if (shotData == null) return;

            MyObject.MyPath = new BezierPath("path", MyObject);
            MyObject.MyPath.AddCurve(shotData.StartObject.WorldPosition, false, MyObject.Rotation);

            GameObject targetObject = MyLevel.FindNearestObject(shotData.StartObject.WorldPosition, TargetClass.Enemy | TargetClass.Boss | TargetClass.Corpse | TargetClass.Pickable, 1000f);
            Vector2 targetPos;
            if (targetObject != null) {
                targetPos = targetObject.WorldPosition;
            } else {
                // GetRandom(3000, 3000) gives an X offset of 3000, and the Y offset is 2000..3000.
                targetPos = shotData.StartObject.WorldPosition + new Vector2(Utils.GetRandom(3000, 3000), Utils.GetRandom(2000, 3000));
            }

            float dir = shotData.StartObject.WorldRotation;
            // Even-numbered shots bend 20° one way and odd ones 20° the other, so consecutive
            // shots fan out to both sides.
            if (shotData.Number % 2 == 0) {
                dir -= Utils.DegToRad(20);
            } else {
                dir += Utils.DegToRad(20);
            }

            // The four control points are: P0 at the start, P1 1000 units along dir, P3 at the
            // target, and P2 500 units past the target along the same dir. ControlPointList needs
            // four entries after AddCurve.
            MyObject.MyPath.ControlPointList[0] = shotData.StartObject.WorldPosition;
            MyObject.MyPath.ControlPointList[1] = MyObject.MyPath.ControlPointList[0] + Utils.GetVelocityVector2(1000f, dir);
            MyObject.MyPath.ControlPointList[3] = targetPos;
            MyObject.MyPath.ControlPointList[2] = MyObject.MyPath.ControlPointList[3] + Utils.GetVelocityVector2(500f, dir);

            // Recomputed after the points are overwritten so the length matches the new curve
            // before PathSpeed is applied.
            MyObject.MyPath.CalculateLength();
            MyObject.PathSpeed = shotData.Speed;
        }
    }
}
