/*
 * Heals the hero in ticks every 0.5 seconds while the guns are not firing and ship HP is below
 * full, or while an active jetpack is damaged. A nanomachine effect is shown during healing and
 * destroyed otherwise.
 */
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class HeroEquipmentNanoMachines : ItemBehaviorScript
    {
        float _hpRecoverySpeed;

        GameObject _effectObject;

        float _healTimer;

        public override void StartInSlot()
        {
            _hpRecoverySpeed = Param("hp_recovery", 0);

            if (_effectObject != null)
            {
                _effectObject.Destroy();
                _effectObject = null;
            }

            _healTimer = 0;
        }

        public override void Update(float elapsedTime)
        {
            if (_effectObject != null &&
                _effectObject.IsDestroyed)
                _effectObject = null;

            // The timer counts down every frame, even when not healing, so a tick can fire as soon
            // as the healing conditions return.
            Utils.ChangeValueToTarget(ref _healTimer, 0, elapsedTime);

            if ((!MyHero.KeyDown(GameInput.KeyTypeEnum.FireGuns) && MyHero.ShipHPPercent < 1) ||
                (MyHero.IsJetPackActive && MyHero.JetPackObject.CurrentHP < MyHero.JetPackObject.MaxHP))
            {
                if (_healTimer <= 0)
                {
                    _healTimer = .5f;

                    // hp_recovery is a per-second rate split over two ticks: 10 gives 5 HP per
                    // tick, or 0.5 per tick under IsZeldorPanzerEnabled.
                    if (MyHero.IsZeldorPanzerEnabled)
                        MyHero.AddHP(_hpRecoverySpeed / 20);
                    else
                        MyHero.AddHP(_hpRecoverySpeed / 2);
                }

                if (_effectObject == null)                                                 
                    _effectObject = MyObject.CreateChildByPartData("hero_nanomachines");
            }
            else
            {
                if (_effectObject != null)
                {
                    _effectObject.Destroy();
                    _effectObject = null;
                }
            }
        }
    }
}
