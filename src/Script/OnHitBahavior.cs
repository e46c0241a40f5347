/*
 * OnHitBehavior runs a subclass action on hits, either on every hit or once when health falls to a
 * threshold. OnHitSendLink forwards each damaging hit as a link event.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public abstract class OnHitBehavior : BehaviorScript
    {
        protected float _hpPercent; // 0 ..1

        public override void RegisterEvents()
        {
            // A behavior that already fired stays unsubscribed when events are registered again.
            if (!IsDone)
            {
                MyObject.OnHit += OnHit;
            }
        }

        public override void Init()
        {
            // hp_percent is a percentage: 25 becomes 0.25, and the default -1 becomes -0.01, which
            // makes every hit act.
            _hpPercent = Param("hp_percent", -1) / 100f;
        }

        private void OnHit(float damage, DamageTypeEnum damageType, GameObject hittingObject)
        {
            if (_hpPercent < 0)
            {
                DoAction(hittingObject);
            }
            else if (MyObject.HPPercent <= _hpPercent)
            {
                IsDone = true;
                MyObject.OnHit -= OnHit;
                DoAction(hittingObject);
            }
        }

        protected abstract void DoAction(GameObject hittingObject);
    }

    public class OnHitSendLink : BehaviorScript
    {
        private string _linkOut;

        public override void RegisterEvents()
        {           
            MyObject.OnHit += OnHit;
        }

        public override void Init()
        {
            _linkOut = ParamString("link_out", "hit");
        }

        private void OnHit(float damage, DamageTypeEnum damageType, GameObject hittingObject)
        {
            if (damage > 0 && MyObject.LinkedObjectList != null)
            {
                // The hitting object is passed as sender and the damage is truncated to an int, so
                // 7.9 sends 7.
                MyObject.SendLinkToAll(hittingObject, _linkOut, (int) damage );
            }
        }
    }
}
