/*
 * Moves the level's horizontal scroll speed to $speed, or to the level's start speed when $speed
 * is negative or absent (default -1). With $change_speed of 0 or less, the speed is set on the
 * first update. Otherwise it is stepped each update until it arrives, then written exactly and the
 * handler removed.
 */
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    public class OnStateScrollSpeed: BehaviorScript
    {
        private float _targetSpeed;
        private float _changeSpeed;

        public override void RegisterEvents()
        {            
            MyObject.OnUpdate += OnUpdate;
        }

        public override void Init()
        {
            base.Init();

            _targetSpeed = Param("speed", -1);

            if (_targetSpeed < 0)
            {
                _targetSpeed = MyObject.MyLayer.MyLevel.StartScrollSpeed.X;
            }

            _changeSpeed = Param("change_speed", 0);
        }

        private void OnUpdate(float elapsedTime)
        {
            // The || short-circuit skips stepping entirely when there is no rate.
            if (_changeSpeed <= 0 || Utils.ChangeValueToTarget(ref MyObject.MyLayer.MyLevel.ScrollSpeed.X, _targetSpeed, _changeSpeed * elapsedTime))
            {
                MyObject.MyLayer.MyLevel.ScrollSpeed.X = _targetSpeed;                
                MyObject.OnUpdate -= OnUpdate;
            }            
        }
    }
}
