/*
 * Describes one item type as loaded from an ini section: its shop category, icon, per-level
 * prices, TV advert data, shop button action and a list of behavior definitions. LoadFromIniFile
 * reads lines until the next main section and dispatches on each key. Keys starting with "@"
 * define named per-level float arrays in Params. A "beh" key opens a BehaviorData, and the "$"
 * parameters and "suffix" sub-sections that follow write into it, so the order of lines in the
 * file matters. Init fills in an icon atlas from TextId when the ini did not set one. GetSlotType
 * and the IsShopType properties group ItemType values into slot and shop categories.
 */
using System.Collections.Generic;
using System.Linq;
using SyreVel.Script;
using SyreVel.Font.BMFont;

namespace SyreVel.JnG
{
    public class HeroItemData
    {
        public const int MAX_ITEM_LEVEL = 3;

        public string Id;
        /// <summary>
        /// Starts equal to Id and can be overridden by text_id. It forms both the shop-name text
        /// key "name_&lt;TextId&gt;" and the default icon atlas name "item_icon_&lt;TextId&gt;".
        /// </summary>
        public string TextId;
        public string BlockId;

        public ItemTypeEnum ItemType = ItemTypeEnum.Common;

        /// <summary>
        /// Stays null until the first "beh" line names a known behavior class.
        /// </summary>
        public List<BehaviorData> BehaviorDataList; //similar to object.ini
        /// <summary>
        /// Keyed by lowercase name without the leading "@"; "$" parameters reference these entries
        /// by name.
        /// </summary>
        public Dictionary<string, HeroItemDataParam> Params;

        public string FileName;
        public SpriteAtlas IconAtlas;
        public List<int> IconFrameList;
        public List<string> TVObjectIdList;

        /// <summary>
        /// One tv_advert_anim value sets both ids; two values set them separately.
        /// </summary>
        public string TvAdvertAnimId = "1";
        public string TvAdvertAnimIdForeground = "1";
        
        /// <summary>
        /// The whole list is replaced by each "price" line.
        /// </summary>
        public List<int> PriceList;

        public int MaxLevel;

        public bool TvAdvertExtraPicture;
        public bool HasPriority;
        /// <summary>
        /// Defaults to 0..99999; a shop_stage line narrows it.
        /// </summary>
        public IntRange ShopStageRange;

        public PartData ViewPartData;

        public string ShopActionButtonLabel;
        public string ShopActionButtonHint;

        public ItemShopActionEnum ShopAction;

        public string ShopActionNeedItemIdInCargo;   // 'hack' requires 'tablet'

        /// <summary>
        /// Both fields are filled from a single get_item line: the value array and the integer from
        /// the line's id part, which defaults to 1.
        /// </summary>
        public string[] ItemIdToGetArray;
        public int ItemIdToGetCount;

        public HeroItemData(string id)
        {
            Id = id;
            TextId = Id;
            Params = new Dictionary<string, HeroItemDataParam>();
            // Constructed with a wide default range, so an item with no shop_stage line is not
            // limited by stage.
            ShopStageRange = new IntRange(0, 99999);
            PriceList = new List<int>();
        }

        public bool IsShopTypeWeapon
        {
            get { return ItemType == ItemTypeEnum.Cannon
                     || ItemType == ItemTypeEnum.Beam
                     || ItemType == ItemTypeEnum.Blaster
                     || ItemType == ItemTypeEnum.Rammer; }
        }

        public bool IsShopTypeGem
        {
            get { return ItemType == ItemTypeEnum.Gem; }
        }

        public bool IsShopTypeMissile
        {
            get { return ItemType == ItemTypeEnum.Missile; }
        }

        public bool IsShopTypeBomb
        {
            get { return ItemType == ItemTypeEnum.Bomb
                     || ItemType == ItemTypeEnum.Gunbot; }
        }

        public bool IsShopTypeDevice
        {
            get
            {
                return ItemType == ItemTypeEnum.Device
                    || ItemType == ItemTypeEnum.Mana_device;
            }
        }

        public bool IsShopTypeEquipment
        {
            get
            {
                return ItemType == ItemTypeEnum.Equipment
                    || ItemType == ItemTypeEnum.Shield
                    || ItemType == ItemTypeEnum.Armor;
            }
        }

        public bool IsShopTypeOther
        {
            get
            {
                // Comparing with default(ItemTypeEnum) also catches the enum's zero value.
                // Unknown, which a bad "type" line produces, also counts here.
                return ItemType == ItemTypeEnum.Common
                    || ItemType == ItemTypeEnum.Medal
                    || ItemType == ItemTypeEnum.Other
                    || ItemType == default(ItemTypeEnum)
                    || ItemType == ItemTypeEnum.Unknown;
            }
        }

        public string GetShopName()
        {
            return TextBundle.GetText(string.Format("name_{0}", TextId));
        }

        public void Init(GameContent content)
        {
            // An atlas already set by the "icon" key is kept; otherwise one is found by the
            // TextId-based name, with a logged fallback to the content's default icon atlas.
            if (IconAtlas == null)
            {
                IconAtlas = content.GetSpriteAtlas(string.Format("item_icon_{0}", TextId));
                if (IconAtlas == null)
                {
                    GameCore.LogErr(string.Format("Unable to find icon atlas for [item = {0}]", Id));
                    IconAtlas = content.DefaultItemIconAtlas;
                }
            }
        }

        internal void LoadFromIniFile(IniFile iniFile, GameContent content)
        {
            FileName = iniFile.FileName;

            int[] iArray;
            float[] fArray;
            string[] sArray;

            BehaviorData data = null;
            string suffix = null;

            // Shared commands handled by DataLoader.CheckParams are consumed first; every other
            // key falls into this chain.
            while (iniFile.NextLine())
            {
                //params commands
                if (!DataLoader.CheckParams(iniFile, content))
                {
                    // Reaching the next main section header ends this item.
                    if (iniFile.ValueType == IniFileValueType.MainSection)
                    {
                        break;
                    }

                    //define a new param
                    else if (iniFile.Key.StartsWith("@") && iniFile.Key.Length > 1
                        && iniFile.TryGetFloatArray(1, 4, out fArray))
                    {
                        // Needs 1 to 4 floats. A duplicate name is logged but still overwritten,
                        // so the last definition wins.
                        string paramName = iniFile.Key.Substring(1).ToLowerLazy();
                        if (Params.ContainsKey(paramName))
                        {
                            iniFile.LogErr("Param '@{0}' already defined in [item = {1}]", paramName, Id);
                        }
                        Params[paramName] = new HeroItemDataParam(fArray);
                    }

                    else if (iniFile.KeyEquals("icon") && iniFile.TryGetIntArray(1, 10, out iArray))
                    {
                        // Icon frames take 1 to 10 integers.
                        IconFrameList = new List<int>(iArray);

                        // When the line carries an id, that atlas replaces the icon atlas. A
                        // failed lookup leaves IconAtlas null, so Init then falls back to the
                        // TextId-based atlas.
                        if (iniFile.Id != null)
                        {
                            //set new atlas if exists
                            IconAtlas = GameCore.GetSpriteAtlas(iniFile.Id, false);
                            if (IconAtlas == null)
                            {
                                iniFile.LogErr("Unable to found [atlas = {0}] in content", iniFile.Id);
                            }
                        }
                    }

                    else if (iniFile.KeyEquals("tv_object") && iniFile.TryGetStringArray(1, 10, out sArray))
                    {
                        TVObjectIdList = new List<string>(sArray);
                    }

                    else if (iniFile.KeyEquals("tv_advert_anim") && iniFile.TryGetStringArray(1, 2, out sArray))
                    {
                        TvAdvertAnimId = sArray[0];
                        if (sArray.Length > 1) TvAdvertAnimIdForeground = sArray[1];
                        else TvAdvertAnimIdForeground = sArray[0];
                    }

                    else if (iniFile.KeyEquals("tv_advert_pic"))
                    {
                        // A missing or unreadable value reads as false.
                        TvAdvertExtraPicture = iniFile.GetBoolValue(false);
                    }

                    else if (iniFile.KeyEquals("priority"))
                    {
                        HasPriority = iniFile.GetBoolValue(false);
                    }

                    else if (iniFile.KeyEquals("price"))
                    {
                        // Replaces any earlier list.
                        PriceList = new List<int>(iniFile.GetIntArray());
                    }

                    else if (iniFile.KeyEquals("text_id"))
                    {
                        TextId = iniFile.Value;
                    }

                    else if (iniFile.KeyEquals("block_id"))
                    {
                        BlockId = iniFile.Value;
                    }


                    else if (iniFile.KeyEquals("max_level"))
                    {
                        MaxLevel = iniFile.GetIntValue(0);
                    }

                    else if (iniFile.KeyEquals("shop_stage"))
                    {
                        if (!iniFile.TryGetIntRange(ref ShopStageRange))
                        {
                            iniFile.LogErr("Wrong params");
                        }
                    }
                    

                    //set new weapon type if nedded
                    else if (iniFile.KeyEquals("type"))
                    {
                        // Unrecognised names become Unknown and are logged; IsShopTypeOther then
                        // treats the item as other.
                        ItemType = DataUtils.GetItemTypeByString(iniFile.Value);
                        if (ItemType == ItemTypeEnum.Unknown)
                        {
                            iniFile.LogErr("Wrong item type");
                        }
                    }


                    else if (iniFile.KeyEquals("button_label"))
                    {
                        ShopActionButtonLabel = iniFile.Value;
                    }


                    else if (iniFile.KeyEquals("button_hint"))
                    {
                        ShopActionButtonHint = iniFile.Value;
                    }


                    else if (iniFile.KeyEquals("button_action"))
                    {
                        // Accepts exactly four action names. Any other value is logged and leaves
                        // ShopAction unchanged.
                        if (iniFile.ValueEquals("show_atarix"))
                        {
                            ShopAction = ItemShopActionEnum.ShowAtarix;
                        }
                        else if (iniFile.ValueEquals("apply_loadout"))
                        {
                            ShopAction = ItemShopActionEnum.ApplyLoadout;
                        }
                        else if (iniFile.ValueEquals("hack"))
                        {
                            ShopAction = ItemShopActionEnum.Hack;
                        }
                        else if (iniFile.ValueEquals("drink_beer"))
                        {
                            ShopAction = ItemShopActionEnum.DrinkBeer;
                        }
                        else
                        {
                            iniFile.LogErr("Unknown button_action '{0}'", iniFile.Value);
                        }
                    }


                    else if (iniFile.KeyEquals("button_action_need_item"))
                    {
                        ShopActionNeedItemIdInCargo = iniFile.Value;
                    }
                    

                    else if (iniFile.KeyEquals("view_object"))
                    {
                        // A view_object line always sets the ViewObject action.
                        ViewPartData = GameCore.GetPartData(iniFile.Value, true);
                        if (ViewPartData == null) 
                        {
                            iniFile.LogErr("Unable to set view_object");
                        }   
                        else 
                        {
                            ShopAction = ItemShopActionEnum.ViewObject;

                            // Default label and hint keys are applied only when no label or hint
                            // was set earlier, so button_label or button_hint lines before this
                            // one win and later ones overwrite.
                            if (ShopActionButtonLabel == null) ShopActionButtonLabel = "button_view";
                            if (ShopActionButtonHint == null) ShopActionButtonHint = "hint_view";
                        }
                    }


                    else if (iniFile.KeyEquals("get_item"))
                    {
                        ItemIdToGetArray = iniFile.GetStringArray();
                        ItemIdToGetCount = iniFile.GetIdIntValue(1);
                        // Unlike view_object, get_item sets its action only when no action is set
                        // yet.
                        if (ShopAction == ItemShopActionEnum.None) ShopAction = ItemShopActionEnum.GetItem;

                        if (ShopActionButtonLabel == null) ShopActionButtonLabel = "button_get_item";
                        if (ShopActionButtonHint == null) ShopActionButtonHint = "hint_get_item";
                    }


                    //set object behavior list
                    else if (iniFile.KeyEquals("beh"))
                    {
                        // Each "beh" line starts a fresh behavior and drops any active suffix.
                        suffix = null;
                        data = new BehaviorData();
                        if (data.SetTypeName(iniFile.Value) != null)
                        {
                            if (BehaviorDataList == null) BehaviorDataList = new List<BehaviorData>();
                            BehaviorDataList.Add(data);
                        }
                        else
                        {
                            iniFile.LogErr("Undefined behavior class '{0}'", iniFile.Value);
                            // With data null, the "$" parameters that follow are logged as having
                            // no behavior until the next valid "beh".
                            data = null;
                        }
                    }

                    //set behavior group suffix
                    else if (iniFile.KeyEquals("suffix") && iniFile.ValueType == IniFileValueType.SubSection)
                    {
                        // Sets the suffix that later "$" keys receive. With an id list, it also
                        // copies existing parameters of the current behavior whose key ends with a
                        // listed key, replacing that ending with the suffix: with key "a" and
                        // suffix "b", "speed_a" is copied to "speed_b".
                        suffix = iniFile.Value;
                        if (iniFile.Id != null && data != null)
                        {
                            foreach (var key in iniFile.GetIdStringArray())
                            {
                                string key2 = key;

                                // ToList takes the matches before SetParam writes the new keys.
                                foreach (var kvp in data.ParametersInternal.Where(o => o.Key.EndsWith(key2)).ToList())
                                {
                                    var newKey = kvp.Key.Substring(0, kvp.Key.LastIndexOf(key2)) + suffix;
                                    // Arrays are cloned, so the copy and the original can be
                                    // changed independently.
                                    if (kvp.Value._floats != null) data.SetParam(newKey, (float[])kvp.Value._floats.Clone());
                                    else if (kvp.Value._strings != null) data.SetParam(newKey, (string[])kvp.Value._strings.Clone());

                                }
                            }
                        }
                    }

                    //behavior parameters
                    else if (iniFile.Key.StartsWith("$") && iniFile.Key.Length > 1 &&
                            iniFile.Value.Length > 0)
                    {
                        if (data != null)
                        {
                            // The "$" is dropped and the active suffix is appended: "$speed" under
                            // suffix "b" becomes "speed_b".
                            string key = iniFile.Key.Substring(1);
                            if (suffix != null) key += string.Format("_{0}", suffix);

                            // use params-set list
                            if (iniFile.Value.StartsWith("@"))   
                            {
                                string param = iniFile.Value.Substring(1).ToLowerLazy();
                                if (param.Length > 0)
                                {                                     
                                    // create new params array
                                    if ((param[0] >= '0' && param[0] <= '9') || param[0] == '-')      
                                    {
                                        if (Utils.TryGetFloatArray(param, 1, 4, out fArray))
                                        {
                                            data.SetParam(key, new HeroItemDataParam(fArray));
                                            continue;
                                        }
                                    }
                                }

                                // use existing params array
                                if (Params.ContainsKey(param))
                                {
                                    // Each behavior that refers to the same named param gets the
                                    // same HeroItemDataParam instance.
                                    data.SetParam(key, Params[param]);
                                }
                                else
                                {
                                    iniFile.LogErr("Undefined item param @{0}", param);
                                }
                            }
                            else if (char.IsDigit(iniFile.Value[0])
                                || (iniFile.Value.Length > 1 && iniFile.Value[0] == '-' && char.IsDigit(iniFile.Value[1])))
                            {
                                data.SetParam(key, iniFile.GetFloatArray());
                            }
                            else
                            {
                                data.SetParam(key, iniFile.GetStringArray());
                            }
                        }
                        else
                        {
                            iniFile.LogErr(string.Format("Param '{0}' without defined behavior", iniFile.Key));
                        }
                    }
                    else
                    {
                        // Every key that matched no branch ends up here.
                        iniFile.LogErr("Unknown item command");
                    }

                } // if (...)

            } // while()
        }

        public SlotTypeEnum GetSlotType()
        {
            // Loadout has a slot type but no IsShopType group. Any type not listed, such as
            // Common, Medal or Other, has no slot.
            switch (ItemType)
            {
                case ItemTypeEnum.Loadout: return SlotTypeEnum.Loadout;

                case ItemTypeEnum.Cannon:
                case ItemTypeEnum.Blaster:
                case ItemTypeEnum.Beam:
                case ItemTypeEnum.Rammer:
                    return SlotTypeEnum.Weapon;

                case ItemTypeEnum.Missile:
                    return SlotTypeEnum.Missile;

                case ItemTypeEnum.Bomb:
                case ItemTypeEnum.Gunbot:
                    return SlotTypeEnum.Bomb;

                case ItemTypeEnum.Device:
                case ItemTypeEnum.Mana_device:
                    return SlotTypeEnum.Device;

                case ItemTypeEnum.Equipment:
                case ItemTypeEnum.Armor:
                case ItemTypeEnum.Shield:
                    return SlotTypeEnum.Equipment;

                case ItemTypeEnum.Gem:
                    return SlotTypeEnum.Gem;

                default: return SlotTypeEnum.None;
            }  
        }
    }
}
