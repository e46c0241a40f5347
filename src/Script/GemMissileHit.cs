/*
 * Makes the item's shots also hit enemy missiles by setting its gemable behavior's extra hit
 * class. A null item or an item without the behavior is ignored.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class GemMissileHit : ItemBehaviorScript
{
    public override void ApplyToItem(HeroItem item)
    {
        if (item != null)
        {
            GemableItemBehavior behavior = item.GetBehaviorByType(typeof(GemableItemBehavior)) as GemableItemBehavior;
            if (behavior != null)
            {
                behavior.ExtraHitTo = PhysClass.MissileEnemy;
            }
        }
    }

}
}
