/*
 * Toggles the hero's shrinker on each activation and plays the matching sound.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class HeroDeviceShrinker : ItemBehaviorScript
    {
        public override void RegisterEvents()
        {
            MyItem.OnActivated += OnActivated;
        }

        void OnActivated()
        {
            // The state is derived from the ship's scale rather than stored: shrinking turns on
            // only when the X scale is exactly 1.
            MyHero.IsShrinkerEnabled = MyHero.MyObject.Scale.X == 1;

            if (MyHero.IsShrinkerEnabled)
                MyObject.PlaySound("device_shrinker_out", 100);
            else
                MyObject.PlaySound("device_shrinker_in", 100);
        }
    }
}
