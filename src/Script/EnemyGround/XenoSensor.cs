/*
 * Makes the object's main part latch onto the first matching object it touches, reparenting the
 * part into that host's local space and turning off collisions between them; Man targets are
 * simply hit instead. Each update turns the latched part toward the host's target offset and deals
 * damage in ticks. When the host dies, the part is detached at its current world transformation
 * and set to fall.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script.EnemyGround
{
    public class XenoSensor : BehaviorScript
    {
        private GameObject _drilledObject;
        private GameObject _hitPartDrill;
        private GameObject _drillPart;
        private GameObject _mainPart;

        private float _hitTimer;
        private bool _hitToHero;

        private TargetClass _targetClass;

        public override void Init()
        {
            base.Init();
            // Without a target_class parameter the part latches onto enemies, heroes, drones and
            // scenery.
            string[] targetClassParamArray = ParamStringArray("target_class");
            if(targetClassParamArray != null)
                _targetClass = DataUtils.GetTargetClassByStringArray(targetClassParamArray);
            else
                _targetClass = TargetClass.Enemy | TargetClass.Hero | TargetClass.Drone | TargetClass.Scenery;
        }

        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;
            MyObject.OnUpdate += OnUpdate;
            _mainPart = MyObject.GetMainPart();
            _hitPartDrill = _mainPart.GetChildByIdDeep("hit_part_drill");
            _drillPart = _mainPart.GetChildByIdDeep("drill");
        }

        protected void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            // Man targets take one full hit per contact and are never latched onto; this check
            // runs before the latch test, so it applies even while drilling.
            if(collisionObject.TargetClass == TargetClass.Man)
            {
                collisionObject.Hit(MyObject.Damage * FactorManager.DamageFactor, MyObject.DamageType, MyObject);
                return;
            }

            // Only one host at a time: later contacts are ignored until the host dies.
            if (_drilledObject != null)
                return;


            // Anything with hero physics qualifies whatever _targetClass says.
            if( (collisionObject.PhysClass == PhysClass.Hero) 
                 || (collisionObject.TargetClass & _targetClass) != 0)
            {
                _drilledObject = collisionObject;
                Vector2 localPosition = _mainPart.WorldPosition - _drilledObject.WorldPosition;

                // делаем пинину _mainPart потомком _drilledObject
                _mainPart.ParentObject = _drilledObject;
                // Undoing the host's rotation and scale turns the world offset into the host's
                // local space so the part keeps its place after reparenting; e.g. a host rotated
                // by π/2 with scale 2 maps a world offset (0, 10) to local (5, 0).
                Vector2 localVector = Vector2.Transform(localPosition, Matrix.CreateRotationZ(-_drilledObject.Rotation) * Matrix.CreateScale(1f / _drilledObject.Scale.X, 1f / _drilledObject.Scale.Y, 1f));
                _mainPart.SetPosition(localVector);
                _mainPart.SetRotation(_mainPart.Rotation - _drilledObject.Rotation);

                // меняем состояние _mainPart
                _mainPart.ChangePartState("drill");
                // Hero and drone hosts get the hero drill state and a fixed damage per tick, while
                // any other host gets the enemy state and scaled damage.
                if (collisionObject.TargetClass == TargetClass.Hero || collisionObject.TargetClass == TargetClass.Drone)
                {
                    _hitPartDrill.ChangePartState("drill_hero");
                    _hitToHero = true;
                }
                else
                {
                    _hitPartDrill.ChangePartState("drill_enemy");
                    _hitToHero = false;
                }
                _drillPart?.ChangePartState("drill");

                // The part stops moving, and collisions between the host and both the object and
                // its main part are disabled so the latched part no longer collides with its host.
                _mainPart.SetVelocity(Vector2.Zero);
                MyObject.IgnoreCollisionWith(_drilledObject);
                _drilledObject.IgnoreCollisionWith(MyObject);
                _drilledObject.IgnoreCollisionWith(_mainPart);

            }
        }

        public void OnUpdate(float elapsedTime)
        {
            if(_drilledObject != null)
            {
                if (_drilledObject.IsAlive)
                {
                    float currentRotation = _mainPart.Rotation;
                    // Turns the part toward the host's target offset, measured from the part's
                    // local position, by at most 10 radians per second.
                    float targetRotation = Utils.GetRotationTo(_drilledObject.PartData.TargetOffset, _mainPart.Position);

                    Utils.ChangeValueToTarget(ref currentRotation, targetRotation, 10f * elapsedTime);
                    _mainPart.SetRotation(currentRotation);

                    // проверка нанесения урона провалившемуся объекту
                    if (Utils.ChangeValueToTarget(ref _hitTimer, 0f, elapsedTime))
                    {
                        // Once _hitTimer counts down to zero it resets to 0.2 s, so damage lands
                        // five times per second.
                        _hitTimer = 0.2f;
                        if (_hitToHero)
                        {
                            _drilledObject.Hit(1f, MyObject.DamageType, MyObject);
                        }
                        else
                        {
                            // Non-hero hosts take a fifth of the scaled damage per tick, which is
                            // the full scaled damage each second; hero and drone hosts take 1 per
                            // tick.
                            _drilledObject.Hit(MyObject.Damage * FactorManager.DamageFactor * 0.2f, MyObject.DamageType, MyObject);
                        }
                    }
 
                }
                else
                {
                    // Clearing the host first lets the next collision latch again. The world
                    // transformation is read before unparenting and reapplied afterwards so the
                    // part does not jump.
                    _drilledObject = null;
                    Transformation wortTransformatuon = _mainPart.WorldTransformation;
                    _mainPart.ParentObject = null;
                    _mainPart.SetTransformation(wortTransformatuon);
                    _mainPart.ChangePartState("fall");
                    _drillPart?.ChangePartState("idle");
                    _hitPartDrill.ChangePartState("idle");
                }
            }
        }
    }
}
