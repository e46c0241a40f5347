/*
 * Tilts an object in proportion to its velocity expressed in the main part's rotated frame. The Y
 * variant uses the component across the main part's heading and the X variant the component along
 * it. The X variant can first subtract the layer's horizontal scroll speed.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class AngleByVelocityY : BehaviorScript
    {
        private float _maxAngle;
        private float _velocityFactor;

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += Update;
        }

        public override void Init()
        {
            _maxAngle = Param("max_angle", 0);
            // The factor is a percentage, so 100 gives 1.
            _velocityFactor = Param("factor", 100) / 100;
        }

        private void Update(float elapsedTime)
        {
            GameObject mainPart = MyObject.GetMainPart();
            float newRotationY = MyObject.Velocity.Y * Utils.Cos(mainPart.WorldRotation) - MyObject.Velocity.X * Utils.Sin(mainPart.WorldRotation);

            // The component times the factor is used as degrees: a rotated speed of 30 at factor 1
            // gives 30 degrees.
            MyObject.SetRotation((newRotationY * _velocityFactor).DegToRad());
        }
    }

    public class AngleByVelocityX : BehaviorScript
    {
        private float _maxAngle;
        private float _velocityFactor;
        private bool _compensateScroll;

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += Update;
        }

        public override void Init()
        {
            _maxAngle = Param("max_angle", 0);
            _velocityFactor = Param("factor", 100) / 100;
            _compensateScroll = ParamBool("compensate_scroll", false);
        }

        private void Update(float elapsedTime)
        {
            GameObject mainPart = MyObject.GetMainPart();
            float newRotationX = (MyObject.Velocity.X - (_compensateScroll ? MyLayer.ScrollSpeed.X : 0)) * Utils.Cos(mainPart.WorldRotation) + MyObject.Velocity.Y * Utils.Sin(mainPart.WorldRotation);

            MyObject.SetRotation((newRotationX * _velocityFactor).DegToRad());
        }
    }
}
