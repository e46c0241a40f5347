/*
 * Each shot start event from the hero adds shield_recovery to the hero's shield, so shield gain
 * scales with the number of shots.
 */
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class HeroEquipmentKineticRecharger : ItemBehaviorScript
    {
        float _shieldRecoverySpeed;

        public override void StartInSlot()
        {
            _shieldRecoverySpeed = Param("shield_recovery", 0);
            MyHero.OnShotStart += OnShotStart;
        }

        void OnShotStart(GameObject go)
        {
            MyHero.AddShield(_shieldRecoverySpeed);
        }
    }
}
