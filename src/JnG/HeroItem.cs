/*
 * Represents a hero item with its shared definition, upgrade level, per-item parameters and the
 * behavior scripts built from its data. The constructor builds the scripts through InitData.
 * SetSlot followed by StartInSlot starts them and, only while the item sits in a hero slot, asks
 * them to register events, which Activate and the collision methods then raise. Whether the item
 * is in the shop, cargo or a slot is derived from IsInShop, CargoIndex and MySlot together rather
 * than stored. Update counts down the activation cooldown and ticks every script, logging a
 * script's exception so the others still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel.Script;

namespace SyreVel.JnG
{
    [Serializable]
    public class HeroItem
    {
        public const int MAX_LEVEL = 3;

        public const int MAX_CHILD_ITEM_COUNT = 2;

        /// <summary>
        /// Item definition read by most members; InitData logs and returns when it is null.
        /// </summary>
        public HeroItemData Data;

        public Loadout Loadout;


        /// <summary>
        /// Current upgrade level; it indexes the data's price, icon-frame and TV-object lists and
        /// is passed to base parameter lookups, and levels past a list's end fall back to that
        /// list's last entry.
        /// </summary>
        public int Level;
        public bool IsShopActionDisabled;
        public bool IsBlockedBySameItem;
        public bool IsInShop;
        public bool IsMyItemSetComplete;
        /// <summary>
        /// Cooldown that keeps IsReady false while positive; Activate sets it to 0.5 for mana
        /// devices, Update drives it toward 0 with elapsedTime, and StartInSlot clears it.
        /// </summary>
        public float ActivateTimer;

        /// <summary>
        /// Static, so every item shares one set; it holds names in their ToLowerLazy form, and
        /// nothing here removes entries.
        /// </summary>
        public static HashSet<string> LessIsBetterParams = new HashSet<string>();
        /// <summary>
        /// Per-item runtime values keyed by the ToLowerLazy form of the name, filled by AddParam
        /// and SetParam; separate from the per-level base values in Data.Params.
        /// </summary>
        internal Dictionary<string, float> Params;

        /// <summary>
        /// Created on the first added script, so it stays null for items without behaviors, and
        /// every use goes through a null check.
        /// </summary>
        private List<ItemBehaviorScript> _behaviorList;

        public int Price => GetLevelPrice(Level);

        /// <summary>
        /// Example: with PriceList [100, 250, 600], level 1 gives 250, level 5 or -1 gives the last
        /// price 600, and an empty list gives 0.
        /// </summary>
        public int GetLevelPrice(int level)
        {
            // use pricelist for known levels
            if (level >= 0 && level < this.Data.PriceList.Count)
            {
                return this.Data.PriceList[level];
            }

            // use last price to all unknown levels (eg. medals)
            if (this.Data.PriceList.Count > 0)
            {
                return this.Data.PriceList.Last();
            }

            return 0;
        }

        /// <summary>
        /// The absolute difference makes a downgrade cost positive too: with the list above, level
        /// 0 to 2 costs 500 and level 2 to 0 also costs 500.
        /// </summary>
        public int GetUpgradePrice(int toLevel)
        {
            int fromLevelPrice = GetLevelPrice(Level);
            int toLevelPrice = GetLevelPrice(toLevel);
            return Math.Abs(toLevelPrice - fromLevelPrice);
        }

        /// <summary>
        /// The three events are emptied by ClearEvents, which runs at the start of RegisterEvents
        /// and when SetSlot receives null.
        /// </summary>
        public delegate void OnHitCollisionHandler(GameObject shotObject, GameObject targetObject, Vector2 contactPoint, Vector2 normal, float damage);
        public event OnHitCollisionHandler OnHitCollision;
        public delegate void NoParamHandler();
        public event NoParamHandler OnActivated;
        public event NoParamHandler OnStartInSlotEnd;
        
        /// <summary>
        /// Set through SetSlot, and nulled directly by RemoveFromAllPlaces.
        /// </summary>
        public HeroSlot MySlot { get; private set; }

        public HeroShip MyShip => MySlot?.MyShip;

        public bool IsTooExpensive => Price > GameJnG.Cash;

        /// <summary>
        /// Prices the step to Level + 1; past the end of the price list both ends read the last
        /// price, so at the last listed level the upgrade costs 0.
        /// </summary>
        public bool IsUpgradeTooExpensive => GetUpgradePrice(Level + 1) > GameJnG.Cash;

        public bool IsTypeWeapon => Data.IsShopTypeWeapon;

        public bool IsTypeMissile => Data.ItemType == ItemTypeEnum.Missile;

        public bool IsTypeShield => Data.ItemType == ItemTypeEnum.Shield;

        public bool IsTypeArmor => Data.ItemType == ItemTypeEnum.Armor;

        /// <summary>
        /// The type tests group several item types: bombs include Gunbot, devices include
        /// Mana_device, and equipment includes Satelite.
        /// </summary>
        public bool IsTypeBomb => Data.ItemType == ItemTypeEnum.Bomb || Data.ItemType == ItemTypeEnum.Gunbot;

        public bool IsTypeDevice => Data.ItemType == ItemTypeEnum.Device || Data.ItemType == ItemTypeEnum.Mana_device;

        public bool IsTypeManaDevice => Data.ItemType == ItemTypeEnum.Mana_device;

        public bool IsTypeEquipment => Data.ItemType == ItemTypeEnum.Equipment || Data.ItemType == ItemTypeEnum.Satelite;

        public bool IsTypeGem => Data.ItemType == ItemTypeEnum.Gem;

        public bool IsTypeOther => Data.ItemType == ItemTypeEnum.Other;

        /// <summary>
        /// Any one failing condition returns false: a running cooldown, no slot, a blocked item, a
        /// paused game, an overheated hero on a weapon-type or drone slot, or the drone-slot case
        /// below.
        /// </summary>
        public bool IsReady
        {
            get
            {
                if (this.ActivateTimer > 0)
                {
                    return false;
                }

                // MySlot is tested first, so the MySlot.MyHero reads after it are reached only
                // with a slot.
                if (MySlot == null || !IsEnabled || GameCore.IsPaused ||
                    (MySlot.MyHero.IsOverheated && (MySlot.IsWeaponType || MySlot.SlotType == HeroSlotEnum.drone)))
                {
                    return false;
                }

                if (MySlot.SlotType == HeroSlotEnum.drone && MySlot.MyHero.IsBlastProjectorEnabled && MySlot.MyHero.DroneList.Count > 0)
                {
                    return false; // can't use blast projector with reserve drone
                }

                return true;
            }
        }

        /// <summary>
        /// IsReady is evaluated first, so MySlot is already known non-null when IsButtonDown is
        /// read.
        /// </summary>
        public bool IsButtonDownAndReady => this.IsReady && this.MySlot.IsButtonDown;

        public bool IsEnabled => !this.IsBlockedBySameItem;

        public bool IsUpgradable => Data.MaxLevel > 0;
        
        /// <summary>
        /// InShop also needs IsInShop, while cargo and slot placement ignore it; an item with both
        /// a cargo index and a slot, or with neither and IsInShop false, is Nowhere.
        /// </summary>
        public ItemPlaceEnum Place
        {
            get
            {
                if (IsInShop && CargoIndex < 0 && MySlot == null)
                {
                    return ItemPlaceEnum.InShop;
                }

                if (CargoIndex >= 0 && MySlot == null)
                {
                    return ItemPlaceEnum.InCargo;
                }

                if (CargoIndex < 0 && MySlot != null)
                {
                    return ItemPlaceEnum.InHeroSlot;
                }

                return ItemPlaceEnum.Nowhere;
            }
        }

        /// <summary>
        /// Register item param as type where the 'less' is better than a larger number
        /// </summary>
        /// <param name="name">param name without @ symbol</param>
        public static void AddLessIsBetterParam(string name)
        {
            // Names pass through ToLowerLazy here and in IsParamLessBetter, so stored and queried
            // names are normalized alike; adding a name twice leaves one entry.
            LessIsBetterParams.Add(name.ToLowerLazy());
        }

        /// <summary>
        /// -1 means not in cargo; Place treats any value of 0 or more as a cargo position.
        /// </summary>
        public int CargoIndex = -1;

        /// <summary>
        /// Params starts empty and the scripts are built at once, so a new item has scripts, but
        /// none has started in a slot yet.
        /// </summary>
        internal HeroItem(HeroItemData data)
        {
            this.Data = data;
            Params = new Dictionary<string, float>();
            InitData();
        }

        public string GetShopName()
        {
            return Data.GetShopName();
        }

        /// <summary>
        /// Reads the text keyed by desc_ plus TextId and replaces the |item_desc_gem| placeholder
        /// with that key's own text.
        /// </summary>
        public string GetShopDescription()
        {
            string desc = TextBundle.GetText($"desc_{Data.TextId}");
            desc = desc.Replace("|item_desc_gem|", TextBundle.GetText("item_desc_gem"));
            return desc;
        }

        /// <summary>
        /// Rebuilds the script list from Data.BehaviorDataList and discards scripts already held. A
        /// script that cannot be created is logged and left out, while one whose Init throws is
        /// logged but stays in the list, since it was added before Init ran.
        /// </summary>
        internal void InitData()
        {
            if (Data == null)
            {
                GameCore.LogErr("Item without data");
                return;
            }

            _behaviorList = null;

            if (!Data.BehaviorDataList.IsNullOrEmpty())
            {
                foreach (BehaviorData behaviorData in Data.BehaviorDataList)
                {
                    ItemBehaviorScript behaviorScript = AddBehaviorScript(behaviorData);
                    if (behaviorScript == null)
                    {
                        GameCore.LogErr($"Unable to add behavior '{behaviorData.Id}' to hero device '{Data.Id}'");
                        continue;
                    }

                    try
                    {
                        behaviorScript.Init();
                    }
                    catch (Exception ex)
                    {
                        GameCore.LogErr($"Error in [item = {Data.Id}] script class {behaviorScript.ClassName} - Ex: {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Only loadout-type items get a Loadout numbered by GameJnG.GetFreeLoadoutNumber; for
        /// other types the field keeps its value.
        /// </summary>
        public void CreateFreeLoadout()
        {
            if (Data.ItemType == ItemTypeEnum.Loadout)
            {
                int loId = GameJnG.GetFreeLoadoutNumber();
                Loadout = new Loadout(loId);
            }
        }

        private void ClearEvents()
        {
            this.OnHitCollision = null;
            this.OnActivated = null;
            this.OnStartInSlotEnd = null;
        }

        /// <summary>
        /// Clearing first removes handlers from any earlier registration before the scripts
        /// register again; an item outside a hero slot ends up with all three events empty.
        /// </summary>
        internal void RegisterEvents()
        {
            ClearEvents();

            if (Place == ItemPlaceEnum.InHeroSlot)
            {
                _behaviorList?.ForEach(script => { script.RegisterEvents(); });
            }
        }

        /// <summary>
        /// The name is used as given, unlike GetParam, so it must already be in the ToLowerLazy
        /// form to match a stored key.
        /// </summary>
        public bool TryGetParamValue(string paramName, out float value)
        {
            return Params.TryGetValue(paramName, out value);
        }

        /// <summary>
        /// Reads the level-dependent value from the definition and ignores runtime Params; the name
        /// is used as given, unlike GetBaseParam.
        /// </summary>
        public bool TryGetBaseParamValue(string paramName, out float value)
        {
            if (Data.Params.TryGetValue(paramName, out HeroItemDataParam param))
            {
                value = param.GetValue(Level);
                return true;
            }
            value = 0;
            return false;
        }

        /// <summary>
        /// The shop offer is always asked to remove the item; cargo and slot are detached only
        /// where recorded. Afterwards CargoIndex is -1 and MySlot is null, so Place becomes InShop
        /// or Nowhere depending on IsInShop.
        /// </summary>
        public void RemoveFromAllPlaces()
        {
            GameJnG.ShopOffer.RemoveItem(this);

            if (this.CargoIndex >= 0)
            {
                GameJnG.Cargo.RemoveItem(this);
                this.CargoIndex = -1;
            }

            if (MySlot != null)
            {
                MySlot.SetItem(null, true);
                MySlot = null;
            }
        }

        /// <summary>
        /// Without a frame list the level itself is the frame, capped at the atlas's last one:
        /// level 3 in a 2-frame atlas gives frame 1. With a list, levels past its end reuse the
        /// last entry.
        /// </summary>
        public int GetIconFrame()
        {
            if (Data.IconFrameList.IsNullOrEmpty())
            {
                return Math.Min(Level, Data.IconAtlas.FrameCount - 1);
            }

            if (Level < Data.IconFrameList.Count)
            {
                return Data.IconFrameList[Level];
            }

            return Data.IconFrameList.Last();
        }

        /// <summary>
        /// Same fallback as the icon frames: null without a list, and the last id for levels past
        /// its end.
        /// </summary>
        public string GetTVObjectId()
        {
            if (Data.TVObjectIdList.IsNullOrEmpty())
            {
                return null;
            }

            if (Level < Data.TVObjectIdList.Count)
            {
                return Data.TVObjectIdList[Level];
            }

            return Data.TVObjectIdList.Last();
        }

        /// <summary>
        /// Front and rear gems use their own guns, while top and bottom gems switch to the front
        /// gun when the hero's main gem is enabled. No slot, a non-gem slot, a missing gun slot or
        /// an empty one gives null.
        /// </summary>
        public HeroItem GetWeaponItemForGem()
        {
            if (MySlot != null)
            {
                HeroSlot weaponSlot = null;

                switch (MySlot.SlotType)
                {
                    case HeroSlotEnum.gem_top:
                        if(MyShip.MyHero.IsMainGemEnabled)
                        {
                            weaponSlot = MyShip.GetSlot(HeroSlotEnum.front_gun);
                        }
                        else
                        {
                            weaponSlot = MyShip.GetSlot(HeroSlotEnum.top_gun);
                        }
                        break;

                    case HeroSlotEnum.gem_front:
                        weaponSlot = MyShip.GetSlot(HeroSlotEnum.front_gun);
                        break;

                    case HeroSlotEnum.gem_bottom:
                        if (MyShip.MyHero.IsMainGemEnabled)
                        {
                            weaponSlot = MyShip.GetSlot(HeroSlotEnum.front_gun);
                        }
                        else
                        {
                            weaponSlot = MyShip.GetSlot(HeroSlotEnum.bottom_gun);
                        }
                        break;
                    
                    case HeroSlotEnum.gem_rear:
                        weaponSlot = MyShip.GetSlot(HeroSlotEnum.rear_gun);
                        break;
                }

                return weaponSlot?.Item;
            }

            return null;
        }

        /// <summary>
        /// Passes ActivateTimer with target 0 and elapsedTime to Utils.ChangeValueToTarget, then
        /// runs each script's Update inside its own try block, so one failing script is logged and
        /// the rest still update.
        /// </summary>
        internal void Update(float elapsedTime)
        {
            Utils.ChangeValueToTarget(ref this.ActivateTimer, 0.0f, elapsedTime);
            _behaviorList?.ForEach(script =>
            {
                try
                {
                    script.Update(elapsedTime);
                }
                catch (Exception ex)
                {
                    GameCore.LogErr($"Error in [item = {Data.Id}] script class {script.ClassName} - Ex: {ex}");
                }
            });
        }

        /// <summary>
        /// Passes this item and the data to the script factory; a null result is returned to the
        /// caller but not added to the list.
        /// </summary>
        internal ItemBehaviorScript AddBehaviorScript(BehaviorData data)
        {
            ItemBehaviorScript script = ItemBehaviorScript.CreateFromBehaviorData(this, data);
            AddBehaviorScript(script);
            return script;
        }

        /// <summary>
        /// Null scripts are ignored; the list is created on first use.
        /// </summary>
        public void AddBehaviorScript(ItemBehaviorScript script)
        {
            if (script != null)
            {
                if (_behaviorList == null)
                {
                    this._behaviorList = new List<ItemBehaviorScript>();
                }
                this._behaviorList.Add(script);
            }
        }

        /// <summary>
        /// Matches the exact type or any subclass; the whole list is walked and each match
        /// overwrites the previous one, so with several matches the last one in list order is
        /// returned.
        /// </summary>
        public ItemBehaviorScript GetBehaviorByType(Type type)
        {
            ItemBehaviorScript foudedScript = null;
            _behaviorList?.ForEach(script =>
            {
                if (script.GetType() == type || script.GetType().IsSubclassOf(type))
                {
                    foudedScript = script;
                }
            });

            return foudedScript;
        }

        /// <summary>
        /// Only a null slot clears the events; assigning a real slot keeps the current handlers
        /// until RegisterEvents runs.
        /// </summary>
        internal void SetSlot(HeroSlot slot)
        {
            this.MySlot = slot;

            if (slot == null)
            {
                ClearEvents();
            }
        }

        /// <summary>
        /// Resets the cooldown even without a slot. With a slot, scripts start before
        /// RegisterEvents, so handlers attached to this item's events during their StartInSlot are
        /// removed by the ClearEvents inside it.
        /// </summary>
        internal void StartInSlot()
        {
            ActivateTimer = 0f;

            if (MySlot != null)
            {
                _behaviorList?.ForEach(script => { script.StartInSlot(); });

                RegisterEvents();
            }
        }

        /// <summary>
        /// Only raises OnStartInSlotEnd; before RegisterEvents, or after a ClearEvents, it has no
        /// handlers to call.
        /// </summary>
        internal void StartInSlotEnd()
        {
            OnStartInSlotEnd?.Invoke();
        }

        /// <summary>
        /// Lets each of this item's scripts act on the given item; a null target or an empty script
        /// list does nothing.
        /// </summary>
        public void ApplyToItem(HeroItem item)
        {
            if (item != null)
            {
                _behaviorList?.ForEach(beh => { beh.ApplyToItem(item); });
            }
        }

        /// <summary>
        /// A duplicate name is logged as an error but still overwritten, so the last value wins.
        /// </summary>
        internal void AddParam(string name, float value)
        {
            if (this.Params.ContainsKey(name.ToLowerLazy()))
            {
                GameCore.LogErr("Param '@{0}' already defined in item '{1}'", name, Data.Id);
            }

            this.Params[name.ToLowerLazy()] = value;
        }

        /// <summary>
        /// An unknown name is logged but still added; SetParam differs from AddParam only in which
        /// case it logs.
        /// </summary>
        internal void SetParam(string name, float value)
        {
            if (!this.Params.ContainsKey(name.ToLowerLazy()))
            {
                GameCore.LogErr("Undefined param '@{0}' in item '{1}'", name, Data.Id);
            }

            this.Params[name.ToLowerLazy()] = value;
        }

        /// <summary>
        /// A null name or one missing from the definition returns defaultValue; otherwise it
        /// returns the definition's value for the current Level.
        /// </summary>
        public float GetBaseParam(string name, float defaultValue = 0)
        {
            if(name != null && Data.Params.TryGetValue(name.ToLowerLazy(), out var param))
            {
                return param.GetValue(Level);
            }

            return defaultValue;
        }

        /// <summary>
        /// Only the first script is asked for a summary. With no scripts, or no summary for this
        /// name, it falls back to the base value for the current level and reports that value as
        /// both value and finalValue.
        /// </summary>
        public bool TryGetBaseParamSummary(string name,out float value, out float finalValue)
        {
            ItemBehaviorScript script = _behaviorList?.First();
            if (script != null && script.TryGetParamSummary(name,out value,out finalValue))
            {
                return true;
            }

            bool ret = TryGetBaseParamValue(name, out value);
            finalValue = value;

            return ret;
        }

        /// <summary>
        /// Missing names return defaultValue; unlike TryGetParamValue, this method normalizes the
        /// name.
        /// </summary>
        public float GetParam(string name, float defaultValue = 0)
        {
            if (!this.Params.TryGetValue(name.ToLowerLazy(), out var value))
            {
                return defaultValue;
            }

            return value;
        }

        public static bool IsParamLessBetter(string name)
        {
            return LessIsBetterParams.Contains(name.ToLowerLazy());
        }

        /// <summary>
        /// Handler exceptions are logged rather than thrown, and the 0.5 mana-device cooldown
        /// follows the try block, so it applies even when a handler failed.
        /// </summary>
        public void Activate()
        {
            try
            {
                OnActivated?.Invoke();
            }
            catch (Exception ex)
            {
                GameCore.LogErr($"OnButtonPressed script exception: {ex} in item '{Data.Id}'");
            }

            if (IsTypeManaDevice)
            {
                this.ActivateTimer = 0.5f;
            }
        }

        /// <summary>
        /// Notifies scripts in list order; an exception from a script is not caught here and goes
        /// to the caller.
        /// </summary>
        public void DoOnRemoveFromSlot()
        {
            if (_behaviorList == null)
            {
                return;
            }

            foreach (ItemBehaviorScript script in _behaviorList)
            {
                script.RemoveFromSlot();
            }
        }

        /// <summary>
        /// Damage is the shot's Damage only when its HitOnCollision is set, and 0 otherwise, so
        /// handlers still run with zero damage.
        /// </summary>
        public void DoOnCollision(GameObject shotObject, GameObject targetObject, Vector2 contactPoint, Vector2 normal)
        {
            DoOnHitCollision(shotObject, targetObject, contactPoint, normal, shotObject.HitOnCollision ? shotObject.Damage : 0f);
        }

        /// <summary>
        /// Handler exceptions are logged and not rethrown.
        /// </summary>
        public virtual void DoOnHitCollision(GameObject shotObject, GameObject targetObject, Vector2 contactPoint, Vector2 normal, float damage)
        {
            try
            {
                OnHitCollision?.Invoke(shotObject, targetObject, contactPoint, normal, damage);
            }
            catch (Exception ex)
            {
                GameCore.LogErr($"OnCollision script exception: {ex} in item '{Data.Id}'");
            }
        }

        /// <summary>
        /// First removes this item from cargo or its slot, keeping the old cargo position in
        /// cargoIndex. It then creates items from Data.ItemIdToGetArray. The first new item goes to
        /// MySlot if Place still reports a hero slot, otherwise to cargo at the saved index. Later
        /// items go to cargo with index -1. It returns the first new item, or null when none was
        /// created.
        /// </summary>
        public HeroItem DoGetItem()
        {
            int cargoIndex = -1;
            HeroItem firstNewItem = null;

            switch (Place)
            {
                case ItemPlaceEnum.InCargo:
                    cargoIndex = CargoIndex;
                    GameJnG.Cargo.RemoveItem(this);
                    break;
                case ItemPlaceEnum.InHeroSlot:
                    MySlot.SetItem(null, true);
                    break;
            }

            // Without an id array nothing is created and null is returned, although the removal
            // above has already happened.
            if (Data.ItemIdToGetArray != null)
            {
                List<HeroItemData> itemList = new List<HeroItemData>();

                foreach (string itemId in Data.ItemIdToGetArray)
                {
                    var itemData = GameCore.GetHeroItemData(itemId);

                    if (itemData != null)
                    {
                        itemList.Add(itemData);
                    }
                    else
                    {
                        // Unknown ids are logged and skipped, so they never count toward the items
                        // created.
                        GameCore.LogErr($"Unable to get undefined item '{itemId}'");
                    }
                }

                // A positive count draws that many distinct ids at random; otherwise every valid
                // listed id is used once.
                if (Data.ItemIdToGetCount > 0)
                {
                    for(int i = 0; i < Data.ItemIdToGetCount && itemList.Count > 0; i++)
                    {
                        int srcIdx = Utils.GetRandom(itemList.Count - 1);
                        HeroItem newItem = new HeroItem(itemList[srcIdx]);
                        // Removing the drawn entry keeps picks distinct, and the loop also stops
                        // when the pool empties, so a count of 5 over 3 valid ids yields 3 items.
                        itemList.RemoveAt(srcIdx);

                        if (Place == ItemPlaceEnum.InHeroSlot && firstNewItem == null)
                        {
                            MySlot.SetItem(newItem, true);
                        }
                        else
                        {
                            GameJnG.Cargo.SetItem(cargoIndex, newItem);
                        }

                        if (firstNewItem == null)
                        {
                            cargoIndex = -1; // use random for all next items
                            firstNewItem = newItem;
                        }
                    }
                }
                else
                {
                    foreach(HeroItemData itemData in itemList)
                    {
                        HeroItem newItem = new HeroItem(itemData);

                        if (Place == ItemPlaceEnum.InHeroSlot && firstNewItem == null)
                        {
                            MySlot.SetItem(newItem, true);
                        }
                        else
                        {
                            GameJnG.Cargo.SetItem(cargoIndex, newItem);
                        }

                        if (firstNewItem == null)
                        {
                            cargoIndex = -1; // use random for all next items
                            firstNewItem = newItem;
                        }
                    }
                }
            }

            return firstNewItem;
        }

        /// <summary>
        /// Shop actions are disabled only when the definition names a required item id and that id
        /// is not in cargo; a null requirement leaves them enabled.
        /// </summary>
        public void RefreshActionState()
        {
            IsShopActionDisabled = Data.ShopActionNeedItemIdInCargo != null && !GameJnG.IsItemIdInCargo(Data.ShopActionNeedItemIdInCargo);
        }

        public void RecalculateBehaviorParams()
        {
            _behaviorList?.ForEach(behavior => { behavior.RecalculateParams(); });
        }

        /// <summary>
        /// The same modifier is passed by reference through each script in list order, so each
        /// script sees the changes made by the scripts before it.
        /// </summary>
        internal void UpdateParamModifier(ref ParamModifier modifier, string paramName, HeroItem item = null)
        {
            if (_behaviorList != null)
            {
                foreach (var beh in _behaviorList)
                {
                    beh.UpdateParamModifier(ref modifier, paramName, item);
                }
            }
        }

        /// <summary>
        /// Returns the definition id, or null when Data is null.
        /// </summary>
        public override string ToString()
        {
            return Data?.Id;
        }
    }
}
