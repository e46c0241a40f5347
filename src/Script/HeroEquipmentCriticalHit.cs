/*
 * Registers for the hero's shot start event and reads a probability, default 10, and a power
 * factor given in percent and stored divided by 100.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class HeroEquipmentCriticalHit : ItemBehaviorScript
    {
        float _probability;
        float _powerFactor;

        public override void RegisterEvents()
        {
            MyHero.OnShotStart += OnShotStart;
        }

        public override void Init()
        {
            _probability = Param("probability", 10);
            _powerFactor = Param("power_factor", 0) / 100;
        }

        void OnShotStart(GameObject go)
        {            
        }
    }
}
