/*
 * Keeps the Y scale negative while the world rotation plus the north offset lies strictly between
 * -pi and 0, and positive otherwise. The sign is flipped only on crossing.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class FlipYByAngle : BehaviorScript
    {
        private float _north;
        public override void RegisterEvents()
        {
            MyObject.OnUpdate += Update;
        }

        public override void Init()
        {
            // The north offset is given in degrees and converted to radians once.
            _north = Param("north", 0).DegToRad();
        }

        private void Update(float elapsedTime)
        {
            if (MyObject.Scale.Y > 0 && MyObject.WorldRotation + _north < 0 && MyObject.WorldRotation + _north > -MathHelper.Pi)
            {
                MyObject.SetScale(new Vector2(MyObject.Scale.X, MyObject.Scale.Y * -1));
            }
            else if (MyObject.Scale.Y < 0)
            {
                // Angles of exactly 0 or -pi restore the positive scale.
                if (MyObject.WorldRotation + _north >= 0 || MyObject.WorldRotation + _north <= -MathHelper.Pi)
                {
                    MyObject.SetScale(new Vector2(MyObject.Scale.X, MyObject.Scale.Y * -1));
                }
            }
        }
    }
}
