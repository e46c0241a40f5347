/*
 * Swaps the hero's current loadout item with the first loadout item found in cargo when
 * RegisterEvents ran. The outgoing item goes into the freed cargo index, and the incoming item's
 * loadout is applied.
 */
using System.Runtime.CompilerServices;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class HeroDeviceLoadoutSwapper : ItemBehaviorScript
    {
        HeroItem _myLoadoutItem;

        public override void StartInSlot()
        {
            base.StartInSlot();
            MyHero.IsLoadoutSwapperEnabled = true;
        }

        public override void RegisterEvents()
        {
            base.RegisterEvents();
            MyItem.OnActivated += OnActivated;
            _myLoadoutItem = GameJnG.Cargo.GetFirstLoadoutItem(MyHero);
        }

        void OnActivated()
        {
            // The swap needs both items and a loadout on the current item, and the hero must be
            // facing exactly 0 or -180 degrees.
            if (_myLoadoutItem != null && 
                MyHero.CurrentLoadoutItem != null &&
                MyHero.CurrentLoadoutItem.Loadout != null)
                if (MyHero.MyObject.Rotation == 0 || MyHero.MyObject.Rotation == Utils.DegToRad(-180))
                {
                    HeroItem swapItem = MyHero.CurrentLoadoutItem;
                    // The index is read before RemoveItem, so the outgoing item can be placed back
                    // at the same cargo position.
                    int cargoIndex = _myLoadoutItem.CargoIndex;

                    GameJnG.Cargo.RemoveItem(_myLoadoutItem);      
                    MyHero.CurrentLoadoutItem = _myLoadoutItem;

                    _myLoadoutItem = swapItem;
                    GameJnG.Cargo.SetItem(cargoIndex, _myLoadoutItem);

                    MyHero.ApplyLoadout(MyHero.CurrentLoadoutItem.Loadout, MySlot);
                    MyHero.MyObject.PlaySound("menu_item_place", 100);
                } 
        }
    }
}
