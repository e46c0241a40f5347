/*
 * Holds a hero's carried items in a SortedDictionary keyed by cell index, so keys iterate in
 * ascending order and a missing key is an empty cell. SetItem is the main write path: it detaches
 * the item from any ship slot, stamps its CargoIndex and then refreshes every item's action state
 * along with LoadouCount. RemoveItem, SwapItems and SwapItemWithSlot all end in that refresh. Sort
 * rebuilds the indices, grouping items by slot type and starting each new type on a multiple of
 * three.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel.JnG
{
    //cargo bay
    public class HeroCargo
    {
        /// <summary>
        /// The number of items with a non-null Loadout; it is correct only after
        /// RefreshAllItemActionStates has run.
        /// </summary>
        public int LoadouCount;
        public SortedDictionary<int, HeroItem> Items;

        public HeroCargo()
        {
            Items = new SortedDictionary<int, HeroItem>();
        }

        public void Clear()
        {
            Items.Clear(); 
        }

        //call after loading save to restore the action state of items
        public void RefreshAllItemActionStates()
        {
            LoadouCount = 0;

            foreach (HeroItem item in Items.Values)
            {
                item.RefreshActionState();
                if (item.Loadout != null)LoadouCount ++;
            }
        }

        public HeroItem GetItem(int index)
        {
            if (Items.Keys.Contains(index)) return Items[index];
            return null;
        }

        public void RemoveItem(HeroItem item)
        {
            // Items are looked up by reference because the dictionary is keyed by cell. When
            // nothing matches, FirstOrDefault returns a pair with a null Value.
            var kvp = Items.FirstOrDefault(o => (o.Value == item));
            if (kvp.Value == item) Items.Remove(kvp.Key);

            RefreshAllItemActionStates();
        }

        public void SetItem(int index, HeroItem item)
        {
            // A negative index places the item in the lowest free cell.
            if (index < 0) index = GetFirstEmptyIndex();

            if (item != null)
            {
                // Clears the item's ship slot, so it is not held in a slot and the cargo at once.
                item.SetSlot(null);
                item.CargoIndex = index;
                item.IsBlockedBySameItem = false;

                Items[index] = item;

                item.RecalculateBehaviorParams();
            }
            else
            {
                // Writing null empties the cell; SwapItems relies on this to move an item into an
                // empty cell.
                Items.Remove(index);
            }

            RefreshAllItemActionStates();
        } 
                 
        public HeroItem GetFirstItem(HeroItemData data, int level)
        {
            // Matches on both the data id and the level; a null result means no such item is
            // carried.
            return Items.Values.FirstOrDefault(o => Utils.Equals(o.Data.Id, data.Id) && (o.Level == level) );
        }

        public HeroItem GetFirstLoadoutItem(Hero hero)
        {
            int validateCount = 0;
            foreach (var item in this.Items.Values)
            {
                if (item.Loadout != null)
                {
                    // A hero with PlayerNumber below 1 gets the first loadout item in index order.
                    // Any other hero skips it and gets the second, or null when only one exists.
                    if (hero.PlayerNumber < 1 || validateCount > 0)
                        return item;

                    //skip the first loadout item in the list for the hero #0
                    validateCount ++;
                }
            }
            return null;
        }
          
        public void Sort()
        {
            var list = Items.Values.OrderBy(i => i.Data.GetSlotType()).ThenBy(i => i.Data.GetShopName()).ToList();
            Items.Clear();

            // prevTypeInt starts at Undefined, so the first item always begins at index 0.
            int index = 0, prevTypeInt = (int)SlotTypeEnum.Undefined;

            for (int i = 0; i < list.Count; i++)
            {
                HeroItem item = list[i];

                int typeInt = (int)item.Data.GetSlotType();
                // Padding example: four weapons take cells 0 to 3. The first missile then moves
                // index up to 6, the next multiple of 3.
                if (prevTypeInt != typeInt)
                {
                    prevTypeInt = typeInt;
                    while (index % 3 != 0) index ++;
                }

                //set value directly, cargo index MUST already correct
                item.CargoIndex = index;
                // The write bypasses SetItem, so no slot change or action-state refresh happens
                // here.
                Items[index] = item;
                index ++;
            }

            GameCore.PlaySound("menu_item_place", 100);
        }

        public void SwapItems(int index1, int index2)
        {
            if (index1 == index2) return;

            HeroItem i1 = GetItem(index1);
            HeroItem i2 = GetItem(index2);

            // Both items are read before either write, so the second SetItem still sees the
            // original first item.
            SetItem(index1, i2);
            SetItem(index2, i1);
        }

        public void SwapItemWithSlot(int cargoIndex, HeroShip ship, HeroSlotEnum slotType)
        {
            HeroItem itemFromCargo = GetItem(cargoIndex);
            HeroItem itemFromSlot = ship.Slots[slotType].Item;

            // Writing a null slot item here empties the cargo cell; the slot then takes the cargo
            // item whenever either side held one.
            SetItem(cargoIndex, itemFromSlot);

            if (itemFromSlot != null || itemFromCargo != null)
                ship.Slots[slotType].SetItem(itemFromCargo, true);
        }

        public int GetFirstEmptyIndex()
        {
            // Walks the sorted keys until the first gap. Keys {0, 1, 3} return 2, keys {1, 2}
            // return 0, and an empty cargo returns 0.
            int index = -1;
            foreach (int i in Items.Keys)
            {
                if (i > index + 1)
                    break;
                index = i;
            }
            return index + 1;
        }

        public int GetLastIndex()
        {
            // Returns -1 for an empty cargo; otherwise returns the highest occupied index.
            if (Items.Keys.IsNullOrEmpty()) return -1;
            return Items.Keys.Last();
        }
    }
}
