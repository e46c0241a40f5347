/*
 * Swings this object away from a collision and then back. A hit starts a turn toward an offset
 * angle, and per-update steps carry it there and return it to the angle it had when hit.
 * _rotateDirection drives the cycle: 0 is idle, 1 turns out and -1 returns. The update handler is
 * attached only while a cycle runs. Non-main parts with a spine connector are rotated through the
 * connector in degrees; all other objects use their own rotation.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class OnCollisionRotate : ExitStateBehavior
    { 
        private int _rotateDirection;
        private float _startRotation;
        private float _targetRotation;
        private float _maxRotationRight;
        private float _maxRotationLeft;
        private float _turnSpeed;
        private float _backSpeed;

        private string[] _soundIdArray;

        public override void Init()
        {
            base.Init();

            // range.From sets the leftward limit and range.To the rightward one, both given in
            // degrees and converted to radians.
            FloatRange range = ParamRange("max_angle", 45f, 45f);
            _maxRotationLeft = Utils.DegToRad(range.From);
            _maxRotationRight = Utils.DegToRad(range.To);
            // Speeds are degrees per unit of elapsedTime. For example, turn_speed 180 with
            // elapsedTime 0.5 moves at most π/2 radians in that update.
            _turnSpeed = Utils.DegToRad(ParamInt("turn_speed",180));
            _backSpeed = Utils.DegToRad(ParamInt("back_speed", 30));

            _soundIdArray = ParamStringArray("sound_id");
        }

        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;
            // Detaching the update handler before resetting the direction means registering again
            // starts from idle without the handler attached twice.
            MyObject.OnUpdate -= OnUpdate;

            _rotateDirection = 0;
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            // Collisions during a running cycle are ignored.
            if (_rotateDirection == 0)
            {
                _rotateDirection = 1;
                _startRotation = GetRotation();

                MyObject.OnUpdate += OnUpdate;

                float dir = Utils.RadToDeg(Utils.GetRotationFromZero(MyObject.GetRelativePosition(contactPoint)));
                // Contact directions between -90 and 0 degrees, or above 90, turn right; all
                // others, including exactly 0 or 90, turn left.
                if( dir < 0 && dir > -90 || dir > 90)
                {
                    _targetRotation = _startRotation + _maxRotationRight;
                }
                else
                {
                    _targetRotation = _startRotation - _maxRotationLeft;
                }

                if(_soundIdArray != null)
                {
                    MyObject.PlaySound(Utils.GetRandomItem(_soundIdArray), 100, false);
                }
            }
        }

        public float GetRotation()
        {
            float rotation;

            if( MyObject.IsMainPart)
            {
                rotation = MyObject.Rotation;
            }
            else
            {
                if (MyObject.SpineConnector != null)
                {
                    rotation = Utils.DegToRad( MyObject.SpineConnector.GetAngle());
                }
                else
                {
                    rotation = MyObject.Rotation;
                }
            }

            return rotation;
        }

        private void SetRotation(float rotation)
        {
            if (!MyObject.IsMainPart && MyObject.SpineConnector != null)
            {
                MyObject.SpineConnector.SetAngle(Utils.RadToDeg(rotation),false);
            }
            else
            {
                MyObject.SetRotation(rotation);
            }
        }

        private void OnUpdate(float elapsedTime)
        {
            float rotation = GetRotation();

            if( _rotateDirection == 1)
            {
                // Once ChangeValueToTarget reports true, the cycle switches to returning toward
                // _startRotation at the back speed.
                if( Utils.ChangeValueToTarget(ref rotation, _targetRotation, _turnSpeed * elapsedTime))
                {
                    _rotateDirection = -1;
                }
            }
            else if(_rotateDirection == -1)
            {
                if (Utils.ChangeValueToTarget(ref rotation, _startRotation, _backSpeed * elapsedTime))
                {
                    _rotateDirection = 0;
                    // Detaching here ends the cycle, so the next collision can start a new one.
                    MyObject.OnUpdate -= OnUpdate;
                }
            }

            SetRotation(rotation);
        }
    }
}
