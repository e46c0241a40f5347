/*
 * Turns on one optional weapon feature, chosen by the "feature" parameter, on the item's gemable
 * behavior. "autotrack" sets the autotrack flag, and "mouse_gun" sets the mouse-gun flag and makes
 * sure the hero has a MouseGun. Any other value only logs an error, and a null item or an item
 * without the behavior is left untouched.
 */
using System;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class GemEnableFeature : ItemBehaviorScript
{
    public override void ApplyToItem(HeroItem item)
    {
        if (item != null)
        {
            GemableItemBehavior behavior = item.GetBehaviorByType(typeof(GemableItemBehavior)) as GemableItemBehavior;
            if (behavior != null)
            {
                // A missing parameter yields null, which matches neither name and so falls through
                // to the error log.
                string feature = ParamString("feature", null);

                if (Utils.Equals(feature, "autotrack"))
                {
                    behavior.IsEnabledAutorack = true;
                }
                else if (Utils.Equals(feature, "mouse_gun"))
                {
                    behavior.IsEnabledMouseGun = true;
                    // The MouseGun is created lazily and only once per hero, so later mouse_gun
                    // gems reuse the existing instance.
                    if (MyHero.MouseGun == null) MyHero.MouseGun = new MouseGun(MyHero);
                }
                else
                {
                    LogErr("Unknown weapon feature '{0}'", feature);
                }
            }
        }
    }

}
}
