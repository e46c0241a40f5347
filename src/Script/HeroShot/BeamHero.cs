using Microsoft.Xna.Framework;

namespace SyreVel.Script.HeroShot {
    /// <summary>
    /// Hero beam hitting walls, enemies, pickups and corpses, plus any extra classes from the
    /// firing weapon.
    /// </summary>
    public class BeamHero : BehaviorBeamBase {

        public override void Init() {
            base.Init();

            _hitTo = PhysClass.Wall | PhysClass.Enemy | PhysClass.Shield | PhysClass.Pickable | PhysClass.Weapon | PhysClass.Movable | PhysClass.Corpse;
            if (MyObject.MyItem != null) {
                // The as-cast yields null if the item has no ItemWeapon, and the next line
                // checks for that.
                var itemWeapon = MyObject.MyItem.GetBehaviorByType(typeof(ItemWeapon)) as ItemWeapon;
                if (itemWeapon != null && itemWeapon.ExtraHitTo != PhysClass.Undefined) {
                    _hitTo = _hitTo | itemWeapon.ExtraHitTo;
                }
            }

            MyObject.TargetClass = TargetClass.ShotHero;
        }
    }

}
