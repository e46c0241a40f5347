/*
 * Raises a weapon's damage toward the strongest equipped weapon. It scans every weapon slot on the
 * hero's ship for the highest gemable DPS, then compares that with the target item's own DPS. A
 * weaker item gets a factor equal to the ratio of the two, and its count is bumped, which
 * GetDamageFactor later multiplies into damage.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class GemEqualizer : ItemBehaviorScript
{

    public override void ApplyToItem(HeroItem item)
    {
        base.ApplyToItem(item);

        // The floor of 0.001 keeps dps above zero when no slot has a gemable weapon, so a zero-DPS
        // item never qualifies.
        float dps = 0.001f;

        foreach (HeroSlot slot in MyHero.MyShip.Slots.Values)
        {
            if (slot.IsWeaponType && slot.Item != null)
            {
                GemableItemBehavior behaviorSlot = slot.Item.GetBehaviorByType(typeof(GemableItemBehavior)) as GemableItemBehavior;

                if (behaviorSlot != null)
                {
                    dps = Math.Max(dps, behaviorSlot.GetDPS());
                }
            }
        }

        GemableItemBehavior behavior = item.GetBehaviorByType(typeof(GemableItemBehavior)) as GemableItemBehavior;
        if (behavior != null)
        {
            float willDps = behavior.GetDPS();

            // Example: best slot 200 DPS and this item 50 gives EqualizerFactor 4 and count 1. An
            // item already at the top, or at zero DPS, is skipped.
            if (willDps < dps && willDps > 0)
            {
                behavior.EqualizerFactor = dps / willDps;
                behavior.EqualizerCount++;
            }
        }
    }

}
}
