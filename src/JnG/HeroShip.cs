/*
 * Defines a hero ship by its id, with one HeroSlot for each slot enum value from front_gun up to
 * MaxSlotCount and a PartMap. GetModifyiedParamValue lets the items in all other slots adjust a
 * named parameter of one item, collecting their effects in a single ParamModifier that is then
 * applied to the base value.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel.Script;

namespace SyreVel.JnG
{
    public class HeroShip
    {
        public Hero MyHero;
        public string Id;   //type is define only by id
        public Dictionary<HeroSlotEnum, HeroSlot> Slots;
        public PartMap PartMap;

        public HeroShip(string id)
        {
            Id = id;

            // Initialize slots
            Slots = new Dictionary<HeroSlotEnum, HeroSlot>();
            // MaxSlotCount is the upper bound and gets no slot of its own.
            for (HeroSlotEnum slot = HeroSlotEnum.front_gun; slot < HeroSlotEnum.MaxSlotCount; slot ++)
            {
                Slots.Add(slot, new HeroSlot(this, slot));
            }

            // Initialize part map
            this.PartMap = new PartMap();
        }

        public HeroSlot GetSlot(HeroSlotEnum type)
        {
            // The dictionary indexer throws KeyNotFoundException for a type that has no slot, such
            // as MaxSlotCount.
            return Slots[type];
        }

        public float GetModifyiedParamValue(string name, float baseValue, HeroItem myItem)
        {
            var m = new ParamModifier();
            foreach (var slot in this.Slots.Values)
            {
                // The asking item is skipped, so it never modifies itself. m is passed by ref, so
                // each slot item adds to the same modifier.
                if (slot.Item != null && slot.Item != myItem)
                {
                    slot.Item.UpdateParamModifier(ref m, name, myItem);
                }

            }

            return m.GetValue(baseValue);
        }
    }
}
