/*
 * Represents one mounting point on a hero's ship: it holds at most one HeroItem, positions it
 * through its own Transformation, and turns the hero's input into item activations. The
 * constructor fixes defaults for each slot type, and Init attaches the slot to its parent
 * transform. Start creates the GameObject that Update and Draw later use, so Start must run before
 * the first Update or Draw. Update drives activation each frame, including a paired mode in which
 * the two device slots fire together with a short stagger. SetItem and IsCompatible decide what
 * sits in the slot, and SetItem can ask the hero to rebuild the ship configuration.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.JnG
{
    public class HeroSlot : Transformation
    {
        public HeroShip MyShip;
        public Vector2 Offset;
        public HeroSlotEnum SlotType;
        public float DefaultRotation;
        public Vector2 DefaultOffset;
        /// <summary>
        /// When set, Init parents the slot to this object instead of the hero's object, and Start
        /// takes its layer. Update destroys the slot once this object is destroyed.
        /// </summary>
        public GameObject ParentObject;
        public bool IsDestroyed;

        public Hero MyHero
        {
            get
            {
                return MyShip.MyHero;
            }
        }

        /// <summary>
        /// Only SetItem assigns this, so every item placed here has also been bound to this slot
        /// through SetItem.
        /// </summary>
        public HeroItem Item { get; private set; }

        /// <summary>
        /// Null until Start runs, and null again after DestroyMyObject or Destroy.
        /// </summary>
        public GameObject MyObject { get; private set; }

        /// <summary>
        /// 999 is the idle marker. Any smaller value is a pending delayed activation counting down
        /// in seconds, and input can start a new activation only while the value equals 999.
        /// </summary>
        public float ActivateTimer = 999;

        /// <summary>
        /// Stays None for slot types the constructor does not map, such as gem and equipment slots,
        /// which makes IsButtonDown and IsButtonPressed false for them.
        /// </summary>
        public GameInput.KeyTypeEnum FireKey = GameInput.KeyTypeEnum.None;

        public bool IsButtonDown
        {
            get
            {
                return FireKey != GameInput.KeyTypeEnum.None && MyHero.KeyDown(FireKey);
            }
        }

        public bool IsButtonPressed
        {
            get
            {
                return FireKey != GameInput.KeyTypeEnum.None && MyHero.KeyPressed(FireKey);
            }
        }

        public bool IsGemType
        {
            get
            {
                return SlotType == HeroSlotEnum.gem_front || SlotType == HeroSlotEnum.gem_bottom || SlotType == HeroSlotEnum.gem_rear || SlotType == HeroSlotEnum.gem_top;
            }
        }

        public bool IsDeviceType
        {
            get
            {
                return SlotType == HeroSlotEnum.primary_device || SlotType == HeroSlotEnum.secondary_device;
            }
        }

        public bool IsWeaponType
        {
            get
            {
                return SlotType == HeroSlotEnum.front_gun || SlotType == HeroSlotEnum.top_gun || SlotType == HeroSlotEnum.bottom_gun || SlotType == HeroSlotEnum.rear_gun;
            }
        }

        public bool IsEquipType
        {
            get
            {
                // The range check relies on equipment_1 through equipment_6 being consecutive
                // values of HeroSlotEnum; any value placed inside that range would also count as
                // equipment.
                return SlotType >= HeroSlotEnum.equipment_1 && SlotType <= HeroSlotEnum.equipment_6;
            }
        }

        public HeroSlot(HeroShip ship, HeroSlotEnum slotType)
        {
            MyShip = ship;
            SlotType = slotType;

            // Types not listed keep rotation 0 and a zero offset; only the top and bottom guns get
            // offsets, both with x -10 and with y -20 and 20 respectively.
            switch (this.SlotType)
            {
                case HeroSlotEnum.top_gun:
                    DefaultRotation = Utils.DegToRad(90);
                    DefaultOffset = new Vector2(-10, -20);
                    FireKey = GameInput.KeyTypeEnum.FireGuns;
                    break;
                case HeroSlotEnum.front_gun:
                    DefaultRotation = Utils.DegToRad(90);
                    FireKey = GameInput.KeyTypeEnum.FireGuns;
                    break;
                case HeroSlotEnum.bottom_gun:
                    DefaultRotation = Utils.DegToRad(90);
                    DefaultOffset = new Vector2(-10, 20);
                    FireKey = GameInput.KeyTypeEnum.FireGuns;
                    break;
                case HeroSlotEnum.bomb:
                    DefaultRotation = Utils.DegToRad(0);
                    FireKey = GameInput.KeyTypeEnum.FireBombs;
                    break;
                case HeroSlotEnum.missile:
                    DefaultRotation = Utils.DegToRad(90);
                    FireKey = GameInput.KeyTypeEnum.FireGuns;
                    break;
                case HeroSlotEnum.rear_gun:
                    DefaultRotation = Utils.DegToRad(-90);
                    FireKey = GameInput.KeyTypeEnum.FireGuns;
                    break;
                case HeroSlotEnum.primary_device:
                    FireKey = GameInput.KeyTypeEnum.PrimaryDevice;
                    break;
                case HeroSlotEnum.secondary_device:
                    FireKey = GameInput.KeyTypeEnum.SecondaryDevice;
                    break;
            }

            // Passes false so the hero's ship is not rebuilt while the slot is still being
            // constructed.
            SetItem(null, false);
        }

        public void Init()
        {
            Rotation = DefaultRotation;
            Offset = DefaultOffset;
            // Falls back to the hero's own object, so MyHero.MyObject must exist when Init runs
            // without a ParentObject.
            ParentTransformation = ParentObject ?? MyHero.MyObject;
            ActivateTimer = 999;
        }

        public void Update(float elapsedTime)
        {
            // Returns right after Destroy, because MyObject is null afterwards and the update at
            // the end would fail.
            if (ParentObject != null && ParentObject.IsDestroyed)
            {
                Destroy();
                return;
            }

            ResetPrecalculations();

            if (Item != null && Item.IsEnabled)
            {
                // Mana devices may activate only at full mana; other items ignore mana.
                if (MyHero.Mana >= MyHero.MaxMana || !Item.IsTypeManaDevice)
                {
                    // Ordinary items fire once per press, while mana devices also fire while the
                    // key is held.
                    if (IsButtonPressed || (IsButtonDown && Item.IsTypeManaDevice))
                    {
                        if (Item.IsReady && ActivateTimer == 999)
                        {
                            // In paired mode, whichever device slot received input, one slot
                            // activates now and the other is scheduled 0.25 seconds later. The
                            // other slot's item leads if its data has priority; otherwise the slot
                            // being updated leads.
                            if (MyHero.IsConnectedDevicesEnabled && Item.IsTypeManaDevice)
                            {
                                HeroSlot primarySlot = this;
                                HeroSlot secondarySlot;
                                if (SlotType == HeroSlotEnum.primary_device)
                                    secondarySlot = MyHero.GetSlot(HeroSlotEnum.secondary_device);
                                else
                                    secondarySlot = MyHero.GetSlot(HeroSlotEnum.primary_device);

                                if(secondarySlot.Item != null && secondarySlot.Item.Data.HasPriority)
                                {
                                    HeroSlot temp = primarySlot;
                                    primarySlot = secondarySlot;
                                    secondarySlot = temp;
                                }

                                if (primarySlot.Item != null && primarySlot.Item.IsTypeManaDevice && primarySlot.ActivateTimer == 999)
                                {
                                    primarySlot.Item.Activate();
                                    // Kept at the idle marker so the leading slot can fire again
                                    // on a later frame.
                                    primarySlot.ActivateTimer = 999;
                                }
                            
                                // Only an idle slot gets scheduled, so repeated input does not
                                // restart a pending countdown.
                                if (secondarySlot.Item != null && secondarySlot.Item.IsTypeManaDevice && secondarySlot.ActivateTimer == 999)
                                    secondarySlot.ActivateTimer = 0.25f;
                            }
                            else
                            {
                                Item.Activate();
                                ActivateTimer = 999;
                            }
                        }
                    }
                }

                // For example, starting from 0.25 with 0.1 seconds per frame, the timer reads
                // 0.15, then 0.05, then -0.05. The item activates on that third frame and the
                // timer returns to 999.
                if(ActivateTimer < 999)
                {
                    ActivateTimer -= elapsedTime;
                    if (ActivateTimer <= 0)
                    {
                        ActivateTimer = 999;
                        Item.Activate();
                    }
                }

                Item.Update(elapsedTime);
            }

            // Runs whether or not the slot has an item.
            MyObject.Update(elapsedTime);
        }

        public void Draw()
        {
            // Items blocked by the same item are not drawn here, and Start and StartEnd do not
            // start them.
            if (Item != null && !Item.IsBlockedBySameItem)
            {
                MyObject.Draw(GameCore.SpriteBatch);
            }
        }

        /// <summary>
        /// The item leaves cargo (index -1) and is bound to this slot. Pass false to skip
        /// rebuilding the hero's ship configuration, as the constructor does.
        /// </summary>
        public void SetItem(HeroItem item, bool bReconfigurateShip = true)
        {
            Item = item;
            if (Item != null)
            {
                Item.CargoIndex = -1;
                Item.SetSlot(this);
            }
            if (bReconfigurateShip && MyHero != null)
                MyHero.RebuildShipConfiguration();
        }

        public void DestroyMyObject()
        {
            if (MyObject != null)
            {
                MyObject.Destroy();
                MyObject = null;
            }
        }

        public void Destroy()
        {
            DestroyMyObject();
            IsDestroyed = true;
        }

        /// <summary>
        /// Replaces any earlier object with a new one parented to this slot, so it follows the
        /// slot's transform. Its layer comes from ParentObject when set, otherwise from the hero's
        /// object. The item is not started while the editor is enabled.
        /// </summary>
        public void Start()
        {
            DestroyMyObject();
            MyObject = new GameObject();
            MyObject.ParentTransformation = this;
            MyObject.ActiveMode = ActiveModeEnum.AlwaysActive;
            MyObject.Activate();
            MyObject.SetLayer(ParentObject != null ? ParentObject.MyLayer : MyHero.MyObject.MyLayer);
            if (Item != null && !Item.IsBlockedBySameItem && !GameCore.IsEditorEnabled)
            {
                Item.StartInSlot();
            }
        }

        /// <summary>
        /// Second start phase after Start, under the same conditions for the item.
        /// </summary>
        public void StartEnd()
        {
            if (Item != null && !Item.IsBlockedBySameItem && !GameCore.IsEditorEnabled)
            {
                Item.StartInSlotEnd();
            }
        }

        /// <summary>
        /// Returns true only when the item's type matches the slot family. Gun slots take weapons,
        /// gem slots take gems, and bomb and missile slots take their own types. Device slots take
        /// devices, and equipment slots take equipment, armor or shields. A null item or any other
        /// slot type gives false.
        /// </summary>
        public bool IsCompatible(HeroItem item)
        {
            if (item == null)
                return false;

            switch (SlotType)
            {
                case HeroSlotEnum.front_gun:
                case HeroSlotEnum.top_gun:
                case HeroSlotEnum.bottom_gun:
                case HeroSlotEnum.rear_gun:
                    if (item.IsTypeWeapon)
                        return true;
                    break;
                case HeroSlotEnum.gem_front:
                case HeroSlotEnum.gem_top:
                case HeroSlotEnum.gem_bottom:
                case HeroSlotEnum.gem_rear:
                    if (item.IsTypeGem)
                        return true;
                    break;
                case HeroSlotEnum.bomb:
                    if (item.IsTypeBomb)
                        return true;
                    break;
                case HeroSlotEnum.missile:
                    if (item.IsTypeMissile)
                        return true;
                    break;
                case HeroSlotEnum.primary_device:
                case HeroSlotEnum.secondary_device:
                    if (item.IsTypeDevice)
                        return true;
                    break;
                case HeroSlotEnum.equipment_1:
                case HeroSlotEnum.equipment_2:
                case HeroSlotEnum.equipment_3:
                case HeroSlotEnum.equipment_4:
                case HeroSlotEnum.equipment_5:
                case HeroSlotEnum.equipment_6:
                    if (item.IsTypeEquipment || item.IsTypeArmor || item.IsTypeShield)
                        return true;
                    break;
            }

            return false;
        }

        public override string ToString()
        {
            return SlotType.ToString();
        }
    }
}
