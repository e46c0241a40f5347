/*
 * Kills this object when it collides while moving at least a minimum speed and the other object
 * passes an optional target-class filter. The filter is resolved in RegisterEvents from
 * target_class. The speed and the choice of event come from Init, which must run first.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnCollisionKill : BehaviorScript
    { 
        private bool _doAfter;
        private float _minVelocity;
        private TargetClass _targetClass;

        public override void RegisterEvents()
        {
            if (_doAfter)
            {
                MyObject.OnAfterCollision += OnCollision;
            }
            else
            {
                MyObject.OnCollision += OnCollision;
            }


            if( HasParam("target_class"))
            {
                string[] classes = ParamStringArray("target_class");
                if( classes != null)
                {
                    _targetClass = DataUtils.GetTargetClassByStringArray(classes);
                }
                else
                {
                    // A target_class parameter that is present but yields no string array falls
                    // back to TargetClass.None, which lets every object through.
                    _targetClass = TargetClass.None;
                }
            }

        }

        public override void Init()
        {
            base.Init();

            _minVelocity = Param("min_speed",0f);
            _doAfter = ParamBool("after", false);
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {

            if ( MyObject.Velocity.Length() >= _minVelocity)
            {

                // Passes when either class is None or the flags share a bit. For example,
                // Hero|Entity against Entity overlaps, so the object is killed.
                if (_targetClass == TargetClass.None || collisionObject.TargetClass == TargetClass.None || ( _targetClass & collisionObject.TargetClass) != TargetClass.None)
                {
                    MyObject.Kill();
                }

            }
        }
    }
}
