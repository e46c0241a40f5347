/*
 * Records a snapshot of items equipped in hero slots, one entry per slot type, so callers can
 * later look up what a given slot held.
 */
using System.Collections.Generic;

namespace SyreVel.JnG
{
    //-----------------------------------------------------------------------------
    // LoadoutEntry
    //-----------------------------------------------------------------------------
    public class LoadoutEntry
    {
        public HeroItemData ItemData;
        public int ItemLevel;
        public HeroSlotEnum Slot;
    }

    //-----------------------------------------------------------------------------
    // Loadout
    //-----------------------------------------------------------------------------
    public class Loadout
    {
        // Members
        public int Number;
        public Dictionary<HeroSlotEnum, LoadoutEntry> LoadoutDictionary;

        // Constructors/destructors
        public Loadout(int number)
        {
            this.Number = number;
            this.LoadoutDictionary = new Dictionary<HeroSlotEnum, LoadoutEntry>();
        }

        // Methods
        public void AddItem(HeroItem item)
        {
            // Items that are not in a hero slot are ignored, and a later item for the same slot
            // type replaces the earlier entry.
            if (item.Place == ItemPlaceEnum.InHeroSlot)
            {
                LoadoutEntry loadoutEntry = new LoadoutEntry();
                loadoutEntry.ItemData = item.Data;
                loadoutEntry.ItemLevel = item.Level;
                loadoutEntry.Slot = item.MySlot.SlotType;

                this.LoadoutDictionary[loadoutEntry.Slot] = loadoutEntry;
            }
        }

        public LoadoutEntry GetEntryForSlot(HeroSlot slot)
        {
            LoadoutEntry itemToReturn = null;
            // Returns null when the slot type has no entry.
            this.LoadoutDictionary.TryGetValue(slot.SlotType, out itemToReturn);
            return itemToReturn;
        }
    }
}
