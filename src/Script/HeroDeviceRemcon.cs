/*
 * Activating the item triggers the hero's Remcon and passes it the item's level.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class HeroDeviceRemcon : ItemBehaviorScript
    {
        public override void RegisterEvents()
        {
            MyItem.OnActivated += OnActivated;
        }

        void OnActivated()
        {
            MyHero.Remcon.Activate(MyItem.Level);
        }
    }
}
