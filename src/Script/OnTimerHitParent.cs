/*
 * Hits the parent on each timer tick with _damage times the delay that just ran out, so $damage
 * acts as a rate per unit of time. A negative $damage is a percentage of the object's own damage:
 * the default -100 uses all of it, and -50 uses half. With $on_parent_kill_destroy, the object
 * destroys itself once its parent is killed.
 */
namespace SyreVel.Script
{
    public class OnTimerHitParent: OnTimerBehavior
    {
        bool _destroyOnParentKill;        
        float _damage;

        public override void Init()
        {
            base.Init();

            _destroyOnParentKill = ParamBool("on_parent_kill_destroy", false);

            _damage = Param("damage", -100);

            if (_damage < 0)
            {
                _damage = MyObject.Damage * -_damage / 100;
            }
        }

        protected override void DoAction()
        {
            if (MyObject.ParentObject != null)
            {
                MyObject.ParentObject.Hit(_damage * _lastDelay, MyObject.DamageType, MyObject);

                if (_destroyOnParentKill && MyObject.ParentObject.IsKilled)
                {
                    MyObject.Destroy();
                }
            }
        }
    }
}
