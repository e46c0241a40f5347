/*
 * Adds one extra shot stream after the configured ones on every parameter recalculation, with a
 * looped machine-gun sound and the basic gun-fire id.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class HeroWeaponNapalmator : ItemWeapon
    {
        
        public override void RecalculateParams()
        {
            base.RecalculateParams();
            
            ShotStreamData d;

            if ((d = AddStreamData()) != null)
            {
                d.SoundId = "machine_gun";
                d.IsSoundLooped = true;
                d.GunFireId = "hero_gun_fire_basic";
            }
        }
    }
}
