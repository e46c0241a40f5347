/*
 * Gives each hero drone a copy of the front gun. For every drone without one, a drone-type
 * HeroSlot is built from the front gun item's data and level and shares its fire key. The slot is
 * parented to the drone's drone_muzzle child, or to the drone itself, and receives the gem and
 * equipment effects the hero applies to slots. Update drops destroyed slots, then aims and updates
 * the live ones. It rebuilds when flagged or when there are fewer slots than drones, and
 * RecalculateParams destroys all copies so they are rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;
using Steamworks;

namespace SyreVel.Script
{
    public class HeroEquipmentBlastProjector : ItemBehaviorScript
    {
        protected float _shotTimer;

        protected List<HeroSlot> _slotList;

        protected HeroItem _originalItem;
        protected ItemWeapon _weaponBehavior;

        protected bool _doRefresh;

        public override void StartInSlot()
        {
            _shotTimer = 0;
            _doRefresh = true;
            // Captured once per StartInSlot; every drone copy is built from this item.
            _originalItem = MyHero.GetSlot(HeroSlotEnum.front_gun).Item;

            MyHero.IsBlastProjectorEnabled = true;
        }

        public override void RegisterEvents()
        {
            base.RegisterEvents();
        }

        public override void RecalculateParams()
        {
            if (_slotList != null)
            {
                foreach (var slot in _slotList)
                    if (slot.MyObject != null)
                        slot.Destroy();

                _slotList.Clear();
            }
            else _slotList = new List<HeroSlot>();
        }

        protected void RefreshItemList()
        {
            if (_originalItem != null)
            {
                // If the front gun item has no ItemWeapon behavior, no copies are made and
                // _doRefresh stays set.
                _weaponBehavior = _originalItem.GetBehaviorByType(typeof(ItemWeapon)) as ItemWeapon;

                if (_weaponBehavior == null)
                    return;
            }
            else return;

            foreach (var drone in MyHero.DroneList)
            {
                var parentObject = drone.GetChildByIdDeep("drone_muzzle") ?? drone;

                // A drone is matched to its slot by parent object, so drones that already have a
                // copy are skipped.
                if (_slotList == null || _slotList.Find((s) => s.ParentObject == parentObject) == null)
                {
                    HeroItem newSlotItem = new HeroItem(_originalItem.Data);

                    HeroSlot newSlot = new HeroSlot(MyHero.MyShip, HeroSlotEnum.drone);
                    newSlot.ParentObject = parentObject;
                    newSlot.Init();
                    newSlot.SetItem(newSlotItem);
                    newSlot.FireKey = _originalItem.MySlot.FireKey;

                    // The level is copied before RecalculateBehaviorParams, so the copy's
                    // parameters match the front gun item's level.
                    newSlotItem.Level = _originalItem.Level;
                    newSlotItem.RecalculateBehaviorParams();

                    newSlot.Start();
                    newSlot.MyObject.ParentObject = parentObject;

                    // With the main gem enabled, all three gem slots are applied; otherwise only
                    // the front gem is.
                    if (MyHero.IsMainGemEnabled == true)
                    {
                        MyHero.ApplySlotToSlot(MyHero.GetSlot(HeroSlotEnum.gem_top), newSlot);
                        MyHero.ApplySlotToSlot(MyHero.GetSlot(HeroSlotEnum.gem_front), newSlot);
                        MyHero.ApplySlotToSlot(MyHero.GetSlot(HeroSlotEnum.gem_bottom), newSlot);
                    }
                    else
                        MyHero.ApplySlotToSlot(MyHero.GetSlot(HeroSlotEnum.gem_front), newSlot);

                    MyHero.ApplyEquipSlotsToSlot(newSlot);
                    _slotList.Add(newSlot);
                }
            }

            _doRefresh = false;
        }

        public override void Update(float elapsedTime)
        {
            if (_doRefresh || _slotList.Count < MyHero.DroneList.Count) 
                RefreshItemList();

            for (int i = _slotList.Count - 1; i >= 0; i--)
            {
                HeroSlot slot = _slotList[i];
                if (slot.IsDestroyed)
                {
                    _slotList.RemoveAt(i);
                    // Losing a slot forces a rebuild at the end of this update.
                    _doRefresh = true;
                }
                else
                {
                    // Manual aiming applies only when the weapon is in neither autorack nor
                    // mouse-gun mode. The rotation is computed from the controlled object's
                    // position, the slot's position and the slot's current rotation.
                    if (!_weaponBehavior.IsEnabledAutorack &&
                        !_weaponBehavior.IsEnabledMouseGun)
                    {
                        float rotation = Utils.GetRotationTo(MyHero.GetControlledObject().WorldPosition,
                                                             slot.MyObject.WorldPosition,
                                                             slot.WorldRotation);

                        slot.MyObject.SetRotation(rotation);
                    }

                    slot.Update(elapsedTime);
                }
            }

            // Checked again after removals, so destroyed slots are replaced in the same frame.
            if (_doRefresh || _slotList.Count < MyHero.DroneList.Count) 
                RefreshItemList();
        }        
    }
}
