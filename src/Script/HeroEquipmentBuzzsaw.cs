/*
 * Marks the buzzsaw as enabled and adds damage_factor percent to the drone collision damage
 * factor; damage_factor 50 adds 0.5.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class HeroEquipmentBuzzsaw : ItemBehaviorScript
    {
        public override void StartInSlot()
        {
            MyHero.IsBuzzsawEnabled = true;
            MyHero.DroneCollisionDamageFactor += Param("damage_factor", 0) / 100;
        }
    }
}
