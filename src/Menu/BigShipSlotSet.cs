/*
 * Runs the ship-slot section of the shop menu for one hero. It builds one BigShipSlot per hero
 * slot, slides the section in and out, turns mouse, keyboard and pad input into cursor moves and
 * item transfers, and draws the pads, slots, highlights and connector lights. Update runs every
 * frame: it advances the slide and animation timers, recomputes the pad positions that Draw and
 * the player-switch button use, then reads input through ParseInput and the click handlers. Every
 * transfer between shop offer, cargo and hero slots goes through the owning ShopMenu's selection,
 * and SelectedItem.Place chooses the path.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel.Menu
{
    /// <summary>
    /// Shop section bound to one Hero. It reads and writes that hero's slot items through each
    /// BigShipSlot's HeroSlot, and asks the owning ShopMenu for selection, focus, sounds and the
    /// neighbouring panels.
    /// </summary>
    public class BigShipSlotSet : ShopMenuSection
    {
        // -- public fields
        public ShopMenuState State;
        public Hero MyHero;
        /// <summary>
        /// Indexed by (int)HeroSlotEnum, so SlotArray[(int)HeroSlotEnum.gem_front] is the gem_front
        /// slot. Navigation, drawing and the connectors all rely on this mapping.
        /// </summary>
        public BigShipSlot[] SlotArray;
        /// <summary>
        /// Slot under the keyboard, pad or mouse cursor, or null when the cursor is elsewhere. Draw
        /// highlights it, and the action keys in Update act on it.
        /// </summary>
        public BigShipSlot CursorSlot;

        /// <summary>
        /// Pad positions are recomputed from Position on every Update, so they follow the slide
        /// animation. Draw places the four pad frames at them.
        /// </summary>
        public Vector2 EquipPadPosition;
        public Vector2 FrontGunPadPosition;
        public Vector2 RearGunPadPosition;
        public Vector2 HexPadPosition;
        /// <summary>
        /// Where Update slides Position to: y 469 when shown and y 1200 when hidden, with x fixed
        /// at 345.
        /// </summary>
        public Vector2 TargetPosition;

        // -- private fields
        private ShopMenu _shopMenu;
        private SpriteAtlas _atlasBarbiePad;
        private SpriteAtlas _atlasSlotConnection;
        private Button _buttonPlayerSwitch;
        /// <summary>
        /// Grows by 3 per second. Its sine drives the pulsing alpha of the compatibility LEDs and
        /// the slot connectors.
        /// </summary>
        private float _ledFadeFactor;
        /// <summary>
        /// Current frame, 0 to 3, of every connector animation. The timer field that follows counts
        /// down the time left on that frame.
        /// </summary>
        private int _slotConenectonFrame;
        private float _slotConenectonFrameTimer;
        #region base methods
        /// <summary>
        /// Only stores the menu. Slots, atlases and the player-switch button are built in Init, so
        /// Init must run before any method that touches them.
        /// </summary>
        public BigShipSlotSet(ShopMenu menu)
        {
            _shopMenu = menu;
            var values = Enum.GetValues(typeof(HeroSlotEnum));
        }
        public void Init(Hero hero)
        {
            MyHero = hero;
            // Fixed slot count. SetCursorSlotByType checks type indexes against the same 18.
            var nSlotCount = 18;
            SlotArray = new BigShipSlot[nSlotCount];
            _atlasBarbiePad = GameCore.GetSpriteAtlas("shop_barbie_pad", true);
            _atlasSlotConnection = GameCore.GetSpriteAtlas("shop_slot_connection", true);
            // Starts below the visible area at y 800, the same start point Show uses.
            Position = new Vector2(345, 800);
            // Each ship slot is placed at the index of its HeroSlotEnum key, so the array order
            // follows the enum order rather than the dictionary order.
            foreach (var pair in MyHero.MyShip.Slots)
            {
                var bigSlot = new BigShipSlot(_shopMenu, pair.Value);
                SlotArray[(int)pair.Key] = bigSlot;
            }
            // Clicking the button swaps the shown hero through ShopMenu.SwapHero. Show hides the
            // button when only one player is in the game.
            _buttonPlayerSwitch = new Button(_shopMenu, ShopButtonType.Normal);
            _buttonPlayerSwitch.OnClick += OnPlayerSwitchClick;
        }

        public void SetTexts()
        {
            if (_buttonPlayerSwitch != null)
            {
                // The caption key is built from the one-based player number: PlayerNumber 0 gives
                // "button_player_switch_1" and PlayerNumber 1 gives "button_player_switch_2".
                _buttonPlayerSwitch.Caption = TextBundle.GetText(string.Format("button_player_switch_{0}", MyHero.PlayerNumber + 1));
            }
        }

        /// <summary>
        /// Reads the button directly, so Init must have run first.
        /// </summary>
        public bool IsPlayerButtonSelected
        {
            get { return _buttonPlayerSwitch.IsSelected; }
        }

        public void SelectPlayerButton()
        {
            // Drops the slot cursor first so that only the button shows as selected.
            CancelCursorSelection();
            _buttonPlayerSwitch.Select(true);
        }

        public void UnselectPlayerButton()
        {
            if (_buttonPlayerSwitch != null)
            {
                _buttonPlayerSwitch.Unselect();
            }
        }

        private void OnPlayerSwitchClick(Button button)
        {
            _shopMenu.SwapHero();
        }

        public void Show()
        {
            State = ShopMenuState.Showing;
            // Show always restarts the slide from y 800 to y 469, a rise of 331 units, even if the
            // section was mid-slide.
            Position = new Vector2(345, 800);
            TargetPosition = new Vector2(345, 469);
            // PlayerCount is read only here, so the button's visibility is set each time the
            // section is shown.
            _buttonPlayerSwitch.IsVisible = GameJnG.PlayerCount > 1;
        }

        public void Hide()
        {
            State = ShopMenuState.Hiding;
            // Hide slides down to y 1200. Update changes State to Hidden only when Position gets
            // there.
            TargetPosition = new Vector2(345, 1200);
        }

        public void CancelSelection()
        {
        }

        /// <summary>
        /// Clears only this section's cursor and leaves the menu's selected item as it is.
        /// </summary>
        public override void CancelCursorSelection()
        {
            CursorSlot = null;
        }
        #endregion
        #region actions

        /// <summary>
        /// Moves an equipped item into the first empty cargo index. It does nothing unless the item
        /// is currently in a hero slot.
        /// </summary>
        public void RemoveItemToCargo(HeroItem item)
        {
            if (item != null && item.Place == ItemPlaceEnum.InHeroSlot)
            {
                // The hero slot is taken before the item is stored in cargo, so the slot the item
                // came from can still be emptied afterwards.
                var slot = item.MySlot;
                var index = GameJnG.Cargo.GetFirstEmptyIndex();
                // The fly animation toward the cargo index starts before the data changes. The
                // cargo panel then scrolls so that index is in view.
                _shopMenu.ItemFlySet.StartToCargo(item, index);
                GameJnG.Cargo.SetItem(index, item);
                _shopMenu.PanelCargo.ScrollToSlot(index);
                slot.SetItem(null);
                // Ends with the menu selection cancelled, so an item moved this way is never left
                // selected.
                _shopMenu.CancelSelection();
            }
        }

        /// <summary>
        /// Left click. A filled slot whose item is not already selected becomes the selection.
        /// Anything else, such as an empty slot or the selected item itself, goes through the
        /// right-click rules, so with a shop item selected a left click on an empty slot buys it.
        /// </summary>
        private void ClickToSlot(BigShipSlot slot)
        {
            var heroItem = slot.HeroSlot.Item;
            if (heroItem != null && heroItem != _shopMenu.SelectedItem)
            {
                SelectSlotItem(slot);
                SetCursorSlot(slot);
            }
            else
            {
                RightClickToSlot(slot);
            }
        }

        /// <summary>
        /// Right click; what is selected and where it lives choose the branch. With no selection,
        /// the slot's item is selected. The slot's own item is deselected. A shop item is bought if
        /// it fits and is affordable. Another hero-slot item swaps places. A cargo item is
        /// equipped, and any displaced item goes to its cargo index.
        /// </summary>
        private void RightClickToSlot(BigShipSlot slot)
        {
            // Set only when an item actually moved. At the end it cancels the selection and
            // returns focus to this section.
            var bDoChangeFocus = false;

            var heroItem = slot.HeroSlot.Item;
            // With nothing selected, an empty slot does nothing.
            if (_shopMenu.SelectedItem == null)
            {
                // select item in hero slot
                if (heroItem != null)
                {
                    SelectSlotItem(slot);
                    SetCursorSlot(slot);
                }
            }
            // clear selection
            else if (heroItem == _shopMenu.SelectedItem)
            {
                _shopMenu.CancelSelection();
                GameCore.PlaySound("menu_item_tv_hide");
            }
            // buy item
            else if (_shopMenu.SelectedItem.Place == ItemPlaceEnum.InShop)
            {
                // Compatibility is checked before price, so an item that is both incompatible and
                // too expensive shows only the incompatible-slot message.
                if (!slot.IsCompatible(_shopMenu.SelectedItem))
                {
                    _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_incompatible_slot"), slot.Position + ShopMenu.SLOT_CENTER_OFFSET, Color.Red);
                    GameCore.PlaySound("menu_denied");
                }
                else if (_shopMenu.SelectedItem.IsTooExpensive)
                {
                    _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_too_expensive"), slot.Position + ShopMenu.SLOT_CENTER_OFFSET, Color.Red);
                    GameCore.PlaySound("menu_denied");
                }
                else
                {
                    // BuyItem handles the charge, the shop offer and any item already in the slot.
                    BuyItem(slot, _shopMenu.SelectedItem);
                    bDoChangeFocus = true;
                }
            }
            // exchange slots
            else if (_shopMenu.SelectedItem.Place == ItemPlaceEnum.InHeroSlot)
            {
                if (slot.IsCompatible(_shopMenu.SelectedItem))
                {
                    // Both fly animations read the selected item's current slot before the swap
                    // writes anything, so they start from where the items are now.
                    _shopMenu.ItemFlySet.StartToHeroSlot(_shopMenu.SelectedItem, slot.HeroSlot.SlotType);
                    if (heroItem != null)
                    {
                        _shopMenu.ItemFlySet.StartToHeroSlot(heroItem, _shopMenu.SelectedItem.MySlot.SlotType);
                        // The old slot receives the target's item, or is emptied, before the
                        // target slot receives the selected item. For example, selecting the
                        // front_gun item and right clicking a filled top_gun slot leaves the two
                        // guns exchanged.
                        _shopMenu.SelectedItem.MySlot.SetItem(heroItem);
                    }
                    else
                    {
                        _shopMenu.SelectedItem.MySlot.SetItem(null);
                    }
                    slot.HeroSlot.SetItem(_shopMenu.SelectedItem);
                    bDoChangeFocus = true;
                }
                else
                {
                    _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_incompatible_slot"), slot.Position + ShopMenu.SLOT_CENTER_OFFSET, Color.Red);
                    GameCore.PlaySound("menu_denied");
                }
            }
            // buy item from cargo to slot
            else if (_shopMenu.SelectedItem.Place == ItemPlaceEnum.InCargo)
            {
                // The selected item's cargo index is where a displaced hero item goes, so
                // equipping from cargo is a swap with that cargo place.
                var item = _shopMenu.SelectedItem;
                if (item == null || slot.IsCompatible(item))
                {
                    _shopMenu.ItemFlySet.StartToHeroSlot(item, slot.HeroSlot.SlotType);
                    if (heroItem != null)
                    {
                        _shopMenu.ItemFlySet.StartToCargo(heroItem, item.CargoIndex);
                        GameJnG.Cargo.SetItem(item.CargoIndex, heroItem);
                        bDoChangeFocus = true;
                    }
                    else
                    {
                        // With the target slot empty, the item simply leaves the cargo.
                        GameJnG.Cargo.RemoveItem(item);
                        bDoChangeFocus = true;
                    }
                    // Both branches above set the flag, so reaching here after a passing
                    // compatibility check always equips the item.
                    if (bDoChangeFocus)
                    {
                        slot.HeroSlot.SetItem(item);
                    }
                }
                else
                {
                    _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_incompatible_slot"), slot.Position + ShopMenu.SLOT_CENTER_OFFSET, Color.Red);
                    GameCore.PlaySound("menu_denied");
                }
            }
            if (bDoChangeFocus)
            {
                _shopMenu.CancelSelection();
                _shopMenu.ChangeFocus(this);
            }
        }

        /// <summary>
        /// Moves the slot's item to cargo, except on the Mia screen. An empty slot does nothing.
        /// </summary>
        private void DoubleClickToSlot(BigShipSlot slot)
        {

            if (_shopMenu.CurrentScreen != ShopScreenEnum.Mia)
            {
                var item = slot.HeroSlot.Item;
                if (item != null)
                {
                    // CursorSlot is saved and restored around the move, so the cursor stays on the
                    // emptied slot whatever the selection cancel inside RemoveItemToCargo did to
                    // it.
                    var slotTmp = CursorSlot;
                    RemoveItemToCargo(item);
                    CursorSlot = slotTmp;
                }
            }
        }

        /// <summary>
        /// True if at least one empty slot accepts the item. Slots are checked in enum-index order,
        /// and the first match ends the scan.
        /// </summary>
        public bool IsAnySlotFreeForItem(HeroItem item)
        {
            foreach (var bigSlot in SlotArray)
            {
                if (bigSlot.HeroSlot.Item == null && bigSlot.IsCompatible(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the item into the first empty compatible slot in enum-index order and starts its
        /// fly animation. Returns false and changes nothing when no slot fits. Only the slot is
        /// written; whatever holds the item now is left to the caller.
        /// </summary>
        public bool TryAddItemToFreeSlot(HeroItem item)
        {
            foreach (var bigSlot in SlotArray)
            {
                if (bigSlot.HeroSlot.Item == null && bigSlot.IsCompatible(item))
                {
                    _shopMenu.ItemFlySet.StartToHeroSlot(item, bigSlot.HeroSlot.SlotType);
                    bigSlot.HeroSlot.SetItem(item);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Order of steps: the menu charges for the item, its fly animation starts, it leaves the
        /// shop offer, any item already in the slot goes to cargo, and then the slot takes the
        /// bought item.
        /// </summary>
        public void BuyItem(BigShipSlot slot, HeroItem shopItem)
        {
            _shopMenu.BuyItem(shopItem);
            _shopMenu.ItemFlySet.StartToHeroSlot(shopItem, slot.HeroSlot.SlotType);
            GameJnG.ShopOffer.RemoveItem(shopItem);
            var heroItem = slot.HeroSlot.Item;
            if (heroItem != null)
            {
                // The displaced item goes to cargo rather than being sold. RemoveItemToCargo also
                // cancels the selection.
                RemoveItemToCargo(heroItem);
            }
            slot.HeroSlot.SetItem(shopItem);
        }

        /// <summary>
        /// Cancels any earlier selection, selects the slot's item (which may be null) and puts the
        /// menu into Selected mode.
        /// </summary>
        public void SelectSlotItem(BigShipSlot slot)
        {
            _shopMenu.CancelSelection();
            _shopMenu.SetSelectedItem(slot.HeroSlot.Item);
            _shopMenu.SetMode(SelectionModeEnum.Selected);
        }

        /// <summary>
        /// Focus moves to this section first. The select sound plays only when the cursor actually
        /// changes, so mouse hover calling this every frame plays it once per slot. Other panels'
        /// button and sort selections are cleared so that only one cursor shows.
        /// </summary>
        public void SetCursorSlot(BigShipSlot slot)
        {
            _shopMenu.ChangeFocus(this);
            if (CursorSlot != slot)
            {
                CursorSlot = slot;
                GameCore.PlaySound("menu_item_select");
            }
            _shopMenu.SetCursorItem(slot.HeroSlot.Item);
            _shopMenu.IsCursorOnSlot = true;
            _shopMenu.PanelInfo.UnselectAllButtons();
            _shopMenu.PanelCargo.UnselectSortButton();
        }

        public void SetCursorSlotByType(HeroSlotEnum type)
        {
            // Guards the array index against values past the 18 slots allocated in Init.
            if ((int)type < 18)
            {
                SetCursorSlot(SlotArray[(int)type]);
            }
        }

        /// <summary>
        /// Keyboard and pad navigation between slots and out to the neighbouring panels. Only one
        /// direction is handled per call, checked in this order: control moves, then up, down, left
        /// and right.
        /// </summary>
        private void ParseInput()
        {
            // Navigation normally starts from CursorSlot. With no cursor, it falls back to the
            // slot of a selected hero-slot item, but only when the cursor item is absent or also
            // in a hero slot, no cargo slot is under the cursor and no info button is selected.
            var bSlot = CursorSlot;
            if (bSlot == null)
            {
                if (_shopMenu.SelectedItem != null &&
                    _shopMenu.SelectedItem.Place == ItemPlaceEnum.InHeroSlot)
                {
                    if (_shopMenu.CursorItem == null || _shopMenu.CursorItem.Place == ItemPlaceEnum.InHeroSlot)
                    {
                        if (_shopMenu.PanelCargo.CursorSlotIndex < 0 && !_shopMenu.PanelInfo.IsAnyButtonSelected)
                        {
                            bSlot = SlotArray[(int)_shopMenu.SelectedItem.MySlot.SlotType];
                        }
                    }
                }
            }
            if (bSlot != null)
            {
                // The with-control moves require a real CursorSlot, so they never fire from the
                // fallback slot. They jump to the panel on that side.
                if (_shopMenu.PanelTopButtons.State == ShopMenuState.Visible &&
                    CursorSlot != null &&
                    _shopMenu.KeyPressed(ShopMenuKeys.MoveUpWithControl, true))
                {
                    // The top button is chosen by the slot's X, so the jump lands on the button
                    // above it.
                    _shopMenu.PanelTopButtons.SelectButtonByX(bSlot.Position.X);
                    CancelCursorSelection();
                }
                else if (_shopMenu.CurrentScreen != ShopScreenEnum.Mia &&
                    CursorSlot != null && 
                    _shopMenu.KeyPressed(ShopMenuKeys.MoveDownWithControl, true))
                {
                    if (_shopMenu.PanelInfo.SelectDefaultButton())
                    {
                        _shopMenu.CancelCursorSelection();
                    }
                }
                else if (CursorSlot != null && 
                    _shopMenu.KeyPressed(ShopMenuKeys.MoveLeftWithControl, true))
                {
                    if (_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
                    {
                        // The cargo slot is chosen by the slot's Y minus 36, so the cursor lands
                        // on the row beside it. On other screens, left goes to the face TV
                        // instead.
                        _shopMenu.PanelCargo.SetCursorSlotByY(bSlot.Position.Y - 36, 2);
                    }
                    else if (_shopMenu.CurrentScreen != ShopScreenEnum.Mia)
                    {
                        _shopMenu.PanelHeroStats.SelectFaceTV(true);
                    }
                }
                else if (CursorSlot != null && 
                    _shopMenu.KeyPressed(ShopMenuKeys.MoveRightWithControl, true))
                {
                    if (_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
                    {
                        _shopMenu.PanelShop.SetCursorSlotByY(bSlot.Position.Y - 36);
                    }
                    else if (_shopMenu.CurrentScreen != ShopScreenEnum.Mia)
                    {
                        // On screens other than Shop and Mia, right lands on the ship parameter
                        // slider nearest Y minus 20. The Mia check that follows is the only case
                        // left.
                        _shopMenu.PanelShipParams.SelectSliderByY(bSlot.Position.Y - 20);
                    }
                    else if (_shopMenu.CurrentScreen == ShopScreenEnum.Mia)
                    {
                        _shopMenu.PanelMia.SelectDefaultButton();
                    }
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp, true))
                {
                    // Up from rear_gun on the Shop screen leaves to the cargo sort button. The
                    // other top-row slots leave to the top button above them when that panel is
                    // visible.
                    if (CursorSlot != null && 
                        CursorSlot.HeroSlot.SlotType == HeroSlotEnum.rear_gun && _shopMenu.CurrentScreen == ShopScreenEnum.Shop)
                    {
                        CancelCursorSelection();
                        _shopMenu.PanelCargo.SelectSortButton();
                    }
                    else if (CursorSlot != null && 
                        _shopMenu.PanelTopButtons.State == ShopMenuState.Visible &&
                        (CursorSlot.HeroSlot.SlotType == HeroSlotEnum.missile ||
                        CursorSlot.HeroSlot.SlotType == HeroSlotEnum.rear_gun ||
                        CursorSlot.HeroSlot.SlotType == HeroSlotEnum.gem_rear ||
                        CursorSlot.HeroSlot.SlotType == HeroSlotEnum.top_gun ||
                        CursorSlot.HeroSlot.SlotType == HeroSlotEnum.gem_top))
                    {
                        _shopMenu.PanelTopButtons.SelectButtonByX(bSlot.Position.X);
                    }
                    else if (bSlot.HeroSlot.SlotType >= HeroSlotEnum.equipment_1 && bSlot.HeroSlot.SlotType <= HeroSlotEnum.equipment_6 && _shopMenu.CurrentScreen != ShopScreenEnum.Mia)
                    {
                        // The range check relies on equipment_1 to equipment_6 being consecutive
                        // enum values. On the Mia screen, up from an equipment slot falls to the
                        // switch below, where it stays put.
                        _shopMenu.SelectTestRangeButton();
                    }
                    else
                    {
                        // The remaining up moves walk the grid: bottom_gun to front_gun to
                        // top_gun, and top_gun wraps to bottom_gun. Likewise gem_bottom goes to
                        // gem_front to gem_top, bomb goes to primary_device, and both devices go
                        // to missile. rear_gun reselects itself, while missile, gem_top and the
                        // equipment slots stay put.
                        switch (bSlot.HeroSlot.SlotType)
                        {
                            case HeroSlotEnum.missile:
                            case HeroSlotEnum.equipment_1:
                            case HeroSlotEnum.equipment_2:
                            case HeroSlotEnum.equipment_3:
                            case HeroSlotEnum.equipment_4:
                            case HeroSlotEnum.equipment_5:
                            case HeroSlotEnum.equipment_6:
                            case HeroSlotEnum.gem_top:
                                break;
                            case HeroSlotEnum.top_gun:
                                SetCursorSlotByType(HeroSlotEnum.bottom_gun);
                                break;
                            case HeroSlotEnum.front_gun:
                                SetCursorSlotByType(HeroSlotEnum.top_gun);
                                break;
                            case HeroSlotEnum.bottom_gun:
                                SetCursorSlotByType(HeroSlotEnum.front_gun);
                                break;
                            case HeroSlotEnum.rear_gun:
                                SetCursorSlotByType(HeroSlotEnum.rear_gun);
                                break;
                            case HeroSlotEnum.gem_front:
                                SetCursorSlotByType(HeroSlotEnum.gem_top);
                                break;
                            case HeroSlotEnum.gem_bottom:
                                SetCursorSlotByType(HeroSlotEnum.gem_front);
                                break;
                            case HeroSlotEnum.primary_device:
                            case HeroSlotEnum.secondary_device:
                                SetCursorSlotByType(HeroSlotEnum.missile);
                                break;
                            case HeroSlotEnum.bomb:
                                SetCursorSlotByType(HeroSlotEnum.primary_device);
                                break;
                            default:
                                break;
                        }
                    }
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown, true))
                {
                    // Down is the reverse walk: top_gun to front_gun to bottom_gun, gem_top to
                    // gem_front to gem_bottom, missile to primary_device, and the devices to bomb.
                    // The rear slots go to the player button when it is visible. The bottom row
                    // and equipment leave to the info panel's default button, except on the Mia
                    // screen.
                    switch (bSlot.HeroSlot.SlotType)
                    {
                        case HeroSlotEnum.top_gun:
                            SetCursorSlotByType(HeroSlotEnum.front_gun);
                            break;
                        case HeroSlotEnum.front_gun:
                            SetCursorSlotByType(HeroSlotEnum.bottom_gun);
                            break;
                        case HeroSlotEnum.rear_gun:
                        case HeroSlotEnum.gem_rear:
                            if (_buttonPlayerSwitch.IsVisible)
                            {
                                _shopMenu.SelectPlayerButton();
                            }
                            break;
                        case HeroSlotEnum.gem_top:
                            SetCursorSlotByType(HeroSlotEnum.gem_front);
                            break;
                        case HeroSlotEnum.gem_front:
                            SetCursorSlotByType(HeroSlotEnum.gem_bottom);
                            break;
                        case HeroSlotEnum.primary_device:
                        case HeroSlotEnum.secondary_device:
                            SetCursorSlotByType(HeroSlotEnum.bomb);
                            break;
                        case HeroSlotEnum.missile:
                            SetCursorSlotByType(HeroSlotEnum.primary_device);
                            break;
                        case HeroSlotEnum.bottom_gun:
                        case HeroSlotEnum.bomb:
                        case HeroSlotEnum.equipment_1:
                        case HeroSlotEnum.equipment_2:
                        case HeroSlotEnum.equipment_3:
                        case HeroSlotEnum.equipment_4:
                        case HeroSlotEnum.equipment_5:
                        case HeroSlotEnum.equipment_6:
                        case HeroSlotEnum.gem_bottom:
                            if (_shopMenu.CurrentScreen != ShopScreenEnum.Mia &&
                                _shopMenu.PanelInfo.SelectDefaultButton())
                            {
                                // The cursor is cleared only if the info panel actually selected a
                                // button, so it stays put when the panel has none.
                                _shopMenu.CancelCursorSelection();
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, true))
                {
                    // Left moves from each gun to the gem slot beside it, from the gems to the
                    // device column, and back along the equipment row.
                    switch (bSlot.HeroSlot.SlotType)
                    {
                        case HeroSlotEnum.top_gun:
                            SetCursorSlotByType(HeroSlotEnum.gem_top);
                            break;
                        case HeroSlotEnum.front_gun:
                            {
                                var heroSlotEnum = HeroSlotEnum.gem_front;
                                SetCursorSlotByType(heroSlotEnum);
                                break;
                            }
                        case HeroSlotEnum.bottom_gun:
                            SetCursorSlotByType(HeroSlotEnum.gem_bottom);
                            break;
                        case HeroSlotEnum.rear_gun:
                            if (_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
                            {
                                // rear_gun is the left edge. On the Shop screen it goes to a cargo
                                // slot; elsewhere it goes to a hero stats medal and clears the
                                // slot cursor.
                                _shopMenu.PanelCargo.SetVisibleCursorSlot(6, 2);
                            }
                            else
                            {
                                _shopMenu.CancelCursorSelection();
                                _shopMenu.PanelHeroStats.HighliteMedal(5);
                            }
                            break;
                        case HeroSlotEnum.gem_top:
                            SetCursorSlotByType(HeroSlotEnum.missile);
                            break;
                        case HeroSlotEnum.gem_front:
                            SetCursorSlotByType(HeroSlotEnum.secondary_device);
                            break;
                        case HeroSlotEnum.gem_bottom:
                            SetCursorSlotByType(HeroSlotEnum.bomb);
                            break;
                        case HeroSlotEnum.gem_rear:
                            SetCursorSlotByType(HeroSlotEnum.rear_gun);
                            break;
                        case HeroSlotEnum.primary_device:
                            SetCursorSlotByType(HeroSlotEnum.gem_rear);
                            break;
                        case HeroSlotEnum.secondary_device:
                            SetCursorSlotByType(HeroSlotEnum.primary_device);
                            break;
                        case HeroSlotEnum.missile:
                            SetCursorSlotByType(HeroSlotEnum.gem_rear);
                            break;
                        case HeroSlotEnum.bomb:
                            {
                                var heroSlotEnum = HeroSlotEnum.primary_device;
                                SetCursorSlotByType(heroSlotEnum);
                                break;
                            }
                        case HeroSlotEnum.equipment_1:
                            SetCursorSlotByType(HeroSlotEnum.bottom_gun);
                            break;
                        case HeroSlotEnum.equipment_2:
                        case HeroSlotEnum.equipment_3:
                        case HeroSlotEnum.equipment_4:
                        case HeroSlotEnum.equipment_5:
                        case HeroSlotEnum.equipment_6:
                            if (CursorSlot != null)
                            {
                                // Steps one enum value down, so equipment_3 goes to equipment_2.
                                // equipment_1 is handled above and goes to bottom_gun.
                                SetCursorSlotByType(CursorSlot.HeroSlot.SlotType - 1);
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight, true))
                {
                    // Right mirrors left: the gems go to their gun, the devices to the gems, every
                    // gun to equipment_1, and the cursor moves along the equipment row.
                    switch (bSlot.HeroSlot.SlotType)
                    {
                        case HeroSlotEnum.top_gun:
                            SetCursorSlotByType(HeroSlotEnum.equipment_1);
                            break;
                        case HeroSlotEnum.front_gun:
                            SetCursorSlotByType(HeroSlotEnum.equipment_1);
                            break;
                        case HeroSlotEnum.bottom_gun:
                            SetCursorSlotByType(HeroSlotEnum.equipment_1);
                            break;
                        case HeroSlotEnum.rear_gun:
                            {
                                var heroSlotEnum = HeroSlotEnum.gem_rear;
                                SetCursorSlotByType(heroSlotEnum);
                                break;
                            }
                        case HeroSlotEnum.gem_top:
                            SetCursorSlotByType(HeroSlotEnum.top_gun);
                            break;
                        case HeroSlotEnum.gem_front:
                            SetCursorSlotByType(HeroSlotEnum.front_gun);
                            break;
                        case HeroSlotEnum.gem_bottom:
                            SetCursorSlotByType(HeroSlotEnum.bottom_gun);
                            break;
                        case HeroSlotEnum.gem_rear:
                            SetCursorSlotByType(HeroSlotEnum.primary_device);
                            break;
                        case HeroSlotEnum.primary_device:
                            SetCursorSlotByType(HeroSlotEnum.secondary_device);
                            break;
                        case HeroSlotEnum.secondary_device:
                            SetCursorSlotByType(HeroSlotEnum.gem_front);
                            break;
                        case HeroSlotEnum.missile:
                            SetCursorSlotByType(HeroSlotEnum.gem_top);
                            break;
                        case HeroSlotEnum.bomb:
                            SetCursorSlotByType(HeroSlotEnum.gem_bottom);
                            break;
                        case HeroSlotEnum.equipment_1:
                        case HeroSlotEnum.equipment_2:
                        case HeroSlotEnum.equipment_3:
                        case HeroSlotEnum.equipment_4:
                        case HeroSlotEnum.equipment_5:
                            if (CursorSlot != null)
                            {
                                // Steps one enum value up, so equipment_2 goes to equipment_3.
                                // equipment_6 is the right edge and is handled below.
                                SetCursorSlotByType(CursorSlot.HeroSlot.SlotType + 1);
                            }
                            break;
                        case HeroSlotEnum.equipment_6:
                            // equipment_6 leaves to the panel on the right, which depends on the
                            // screen: shop slots by Y, ship parameter slider 3, or the Mia default
                            // button.
                            if (_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
                            {
                                _shopMenu.PanelShop.SetCursorSlotByY(bSlot.Position.Y - 36);
                            }
                            else if (_shopMenu.CurrentScreen == ShopScreenEnum.HeroProfile)
                            {
                                _shopMenu.PanelShipParams.SelectSlider(3);
                            }
                            else if (_shopMenu.CurrentScreen == ShopScreenEnum.Mia)
                            {
                                _shopMenu.PanelMia.SelectDefaultButton();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        #endregion
        #region update

        /// <summary>
        /// Per-frame step, in this order: slide and animation timers, pad positions, input (unless
        /// a popup is open), then the player-switch button. Draw uses the positions computed here.
        /// </summary>
        public void Update(float elapsedTime)
        {
            // Position moves toward TargetPosition by a step of 1500 * elapsedTime, for example 25
            // units at 1/60 s, so the 331-unit show slide takes about 14 frames. When the call
            // reports arrival, Showing becomes Visible and Hiding becomes Hidden.
            if (Utils.ChangeValueToTarget(ref Position, TargetPosition, 1500f * elapsedTime))
            {
                switch (State)
                {
                    case ShopMenuState.Showing:
                        State = ShopMenuState.Visible;
                        break;
                    case ShopMenuState.Hiding:
                        State = ShopMenuState.Hidden;
                        break;
                }
            }
            _ledFadeFactor += elapsedTime * 3;
            // The timer counts down by elapsedTime. When it runs out it restarts at 0.04 s and the
            // connector frame advances, wrapping from 3 back to 0, so one 4-frame cycle lasts
            // about 0.16 s.
            if (Utils.ChangeValueToTarget(ref _slotConenectonFrameTimer, 0.0f, elapsedTime))
            {
                _slotConenectonFrameTimer = 0.04f;
                ++_slotConenectonFrame;
                if (_slotConenectonFrame > 3)
                {
                    _slotConenectonFrame = 0;
                }
            }
            // The pads are laid out from Position. At the visible Position (345, 469), the hex pad
            // is at (544, 407), the front gun pad at (753, 410) and the equipment pad at (1005,
            // 539).
            RearGunPadPosition = Position;
            HexPadPosition = RearGunPadPosition + new Vector2(199, -62);
            FrontGunPadPosition = HexPadPosition + new Vector2(209, 3);
            EquipPadPosition = (Position + new Vector2(660, 70));
            var bCursorOnSlot = false;
            if (!_shopMenu.IsAnyPopupMenuVisible)
            {
                // Keyboard navigation is skipped while a top button is selected, a hero stats item
                // is highlighted or the Mission screen is shown, so those owners keep the arrow
                // keys.
                if (_shopMenu.PanelTopButtons.SelectedButtonIndex < 0 && !_shopMenu.PanelHeroStats.IsAnyItemHighlited && _shopMenu.CurrentScreen != ShopScreenEnum.Mission)
                {
                    ParseInput();
                }
                foreach (var bigSlot in SlotArray)
                {
                    bigSlot.Update(elapsedTime);
                    // Mouse hover selects a slot only while the section is fully Visible and no
                    // top button is selected. The hit box is 82 by 65 from the slot's
                    // WorldPosition, and if boxes overlap, the last slot in the array wins.
                    if (_shopMenu.PanelTopButtons.SelectedButtonIndex < 0 &&
                        _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse &&
                        _shopMenu.Cursor.IsInRect(bigSlot.WorldPosition, 82, 65) &&
                       State == ShopMenuState.Visible)
                    {
                        SetCursorSlot(bigSlot);
                        bCursorOnSlot = true;
                    }
                }
                // With the mouse, leaving every slot clears the cursor. Keyboard and pad cursors
                // persist.
                if (!bCursorOnSlot && _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
                {
                    CancelCursorSelection();
                }
                if (CursorSlot != null && _shopMenu.PanelTopButtons.SelectedButtonIndex < 0)
                {
                    // Action keys on the cursor slot: control sells the item (except on Mia),
                    // shift moves it to cargo, Select acts as a left click and Action as a right
                    // click. A double click moves the item to cargo when nothing is selected or
                    // the slot's own item is selected.
                    if (_shopMenu.KeyPressed(ShopMenuKeys.ActionWithControl, true) && _shopMenu.CurrentScreen != ShopScreenEnum.Mia)
                    {
                        // CursorSlot is kept across the sale so the cursor stays on the slot
                        // whatever SellItem changes.
                        var slotTmp = CursorSlot;
                        _shopMenu.SellItem(CursorSlot.HeroSlot.Item);
                        CursorSlot = slotTmp;
                    }
                    else if (_shopMenu.KeyPressed(ShopMenuKeys.ActionWithShift, true))
                    {
                        DoubleClickToSlot(CursorSlot);
                    }
                    else if (_shopMenu.KeyPressed(ShopMenuKeys.Select, true))
                    {
                        if (GameInput.DoubleClick &&
                            (_shopMenu.SelectedItem == null ||
                            _shopMenu.SelectedItem == CursorSlot.HeroSlot.Item))
                        {
                            DoubleClickToSlot(CursorSlot);
                        }
                        else
                        {
                            ClickToSlot(CursorSlot);
                        }
                    }
                    else if (_shopMenu.KeyPressed(ShopMenuKeys.Action, true))
                    {
                        if (GameInput.DoubleClick &&
                            (_shopMenu.SelectedItem == null ||
                            _shopMenu.SelectedItem == CursorSlot.HeroSlot.Item))
                        {
                            DoubleClickToSlot(CursorSlot);
                        }
                        else
                        {
                            RightClickToSlot(CursorSlot);
                        }
                    }
                }
                _buttonPlayerSwitch.IsInputEnabled = true;
            }
            else
            {
                // While a popup is open, the slots still animate but take no input, and the button
                // is disabled.
                _buttonPlayerSwitch.IsInputEnabled = false;
                foreach (var bigSlot in SlotArray)
                {
                    bigSlot.Update(elapsedTime);
                }
            }
            // The button sits at a fixed offset below the rear gun pad, for example (450, 659)
            // when the section is at (345, 469), so it slides with the pads.
            _buttonPlayerSwitch.Position = RearGunPadPosition + new Vector2(105, 190);
            _buttonPlayerSwitch.Update(elapsedTime);
            if (_buttonPlayerSwitch.IsSelected)
            {
                // While the button is selected, the menu shows the select cursor and the
                // player-switch hint.
                _shopMenu.CursorType = CursorTypeEnum.Select;
                _shopMenu.SetHintText("hint_switch_players");
            }
        }

        /// <summary>
        /// Returns the cursor slot's Position, or Vector2.Zero when there is no cursor.
        /// </summary>
        public Vector2 GetCursorSlotPosition()
        {
            if (CursorSlot != null)
            {
                return CursorSlot.Position;
            }
            return Vector2.Zero;
        }
        #endregion
        #region draw
        /// <summary>
        /// Center of a slot in world space: WorldPosition plus (37, 27), the same offset Draw uses
        /// for the compatibility LED.
        /// </summary>
        public Vector2 GetSlotCenterPosition(HeroSlotEnum heroSlot)
        {
            return SlotArray[(int)heroSlot].WorldPosition + new Vector2(37, 27);
        }

        /// <summary>
        /// Draws a slot-type icon above a few slot types only; all other types return without
        /// drawing. The base point is the slot's Position plus 37 across and 25 up, then shifted
        /// per type; for example, top_gun moves 40 to the left.
        /// </summary>
        public void DrawTitle(BigShipSlot slot)
        {
            var xCoord = slot.Position.X + 41 - 4;
            var yCoord = slot.Position.Y - 25;
            var frameIndex = 0;
            switch (slot.HeroSlot.SlotType)
            {
                case HeroSlotEnum.top_gun:
                    xCoord -= 40;
                    frameIndex = 0;
                    break;
                case HeroSlotEnum.rear_gun:
                    xCoord += 40;
                    frameIndex = 1;
                    break;
                case HeroSlotEnum.missile:
                    frameIndex = 2;
                    break;
                case HeroSlotEnum.bomb:
                    frameIndex = 3;
                    yCoord += 103;
                    break;
                case HeroSlotEnum.primary_device:
                    xCoord -= 50;
                    yCoord += 55;
                    frameIndex = 4;
                    break;
                case HeroSlotEnum.equipment_3:
                    xCoord += 40;
                    frameIndex = 5;
                    break;
                default:
                    return;
            }
            _shopMenu.AtlasSlotTypeIcon.DrawFrame(_shopMenu.SpriteBatchLight, frameIndex, Color, Transformation.CreateByPosition(xCoord, yCoord));
            // The primary_device icon is drawn a second time, 196 units to the right.
            if (slot.HeroSlot.SlotType == HeroSlotEnum.primary_device)
            {
                _shopMenu.AtlasSlotTypeIcon.DrawFrame(_shopMenu.SpriteBatchLight, frameIndex, Color, Transformation.CreateByPosition(xCoord + 196, yCoord));
            }
        }

        /// <summary>
        /// Draws animated connectors between gem slots and gun slots, and between the two device
        /// slots. A connector uses its normal animation when the linked slot is filled and the RED_
        /// variant when it is empty, always at the current frame from 0 to 3.
        /// </summary>
        private void DrawSlotConnections()
        {
            // The int channels convert to the float constructor overload, so the color is white.
            // Its alpha pulses between half and all of ShowHidePercentage as the sine runs over -1
            // to 1.
            var heroSLotConnectionColor = new Color(1, 1, 1, _shopMenu.ShowHidePercentage * (3 + Utils.Sin(_ledFadeFactor)) / 4);
            BigShipSlot bSlot;
            var bRedLED = false;
            int nFrame;
            // With the main gem enabled, the front and bottom gems link diagonally toward top_gun.
            // The top gem's link is drawn whenever either of them is filled, so any filled gem
            // lights the path to top_gun.
            if (MyHero.IsMainGemEnabled)
            {
                bSlot = SlotArray[(int)HeroSlotEnum.gem_front];
                if (bSlot.HeroSlot.Item != null)
                {
                    var topHeroSlot = SlotArray[(int)HeroSlotEnum.top_gun];
                    // Marks that a lower gem is filled, so the gem_top connector below is drawn
                    // even when gem_top is empty.
                    bRedLED = true;
                    nFrame = topHeroSlot.HeroSlot.Item != null ? _atlasSlotConnection.AnimFrames["SE"][_slotConenectonFrame]
                        : _atlasSlotConnection.AnimFrames["RED_SE"][_slotConenectonFrame];
                    var transf = Transformation.CreateByPosition(bSlot.WorldPosition + new Vector2(55, 61));
                    _atlasSlotConnection.DrawFrame(_shopMenu.SpriteBatchLight, nFrame, heroSLotConnectionColor, transf, BlendModeEnum.Normal);
                }
                bSlot = SlotArray[(int)HeroSlotEnum.gem_bottom];
                if (bSlot.HeroSlot.Item != null)
                {
                    var topHeroSlot = SlotArray[(int)HeroSlotEnum.top_gun];
                    bRedLED = true;
                    nFrame = topHeroSlot.HeroSlot.Item != null ? _atlasSlotConnection.AnimFrames["NE"][_slotConenectonFrame]
                        : _atlasSlotConnection.AnimFrames["RED_NE"][_slotConenectonFrame];
                    var transf = Transformation.CreateByPosition(bSlot.WorldPosition + new Vector2(55, -6));
                    _atlasSlotConnection.DrawFrame(_shopMenu.SpriteBatchLight, nFrame, heroSLotConnectionColor, transf, BlendModeEnum.Normal);
                }
                bSlot = SlotArray[(int)HeroSlotEnum.gem_top];
                if (bSlot.HeroSlot.Item != null || bRedLED)
                {
                    var topHeroSlot = SlotArray[(int)HeroSlotEnum.top_gun];
                    nFrame = topHeroSlot.HeroSlot.Item != null ? _atlasSlotConnection.AnimFrames["E"][_slotConenectonFrame]
                        : _atlasSlotConnection.AnimFrames["RED_E"][_slotConenectonFrame];
                    var transf = Transformation.CreateByPosition(bSlot.WorldPosition + new Vector2(74, 27));
                    _atlasSlotConnection.DrawFrame(_shopMenu.SpriteBatchLight, nFrame, heroSLotConnectionColor, transf, BlendModeEnum.Normal);
                }
            }
            else
            {
                // Without the main gem, each gem links straight east to its own gun: gem_front to
                // front_gun, gem_top to top_gun and gem_bottom to bottom_gun.
                bSlot = SlotArray[(int)HeroSlotEnum.gem_front];
                if (bSlot.HeroSlot.Item != null)
                {
                    var topHeroSlot = SlotArray[(int)HeroSlotEnum.front_gun];
                    nFrame = topHeroSlot.HeroSlot.Item != null ? _atlasSlotConnection.AnimFrames["E"][_slotConenectonFrame]
                        : _atlasSlotConnection.AnimFrames["RED_E"][_slotConenectonFrame];
                    var transf = Transformation.CreateByPosition(bSlot.WorldPosition + new Vector2(74, 27));
                    _atlasSlotConnection.DrawFrame(_shopMenu.SpriteBatchLight, nFrame, heroSLotConnectionColor, transf, BlendModeEnum.Normal);
                }
                bSlot = SlotArray[(int)HeroSlotEnum.gem_top];
                if (bSlot.HeroSlot.Item != null)
                {
                    var topHeroSlot = SlotArray[(int)HeroSlotEnum.top_gun];
                    nFrame = topHeroSlot.HeroSlot.Item != null ? _atlasSlotConnection.AnimFrames["E"][_slotConenectonFrame]
                        : _atlasSlotConnection.AnimFrames["RED_E"][_slotConenectonFrame];
                    var transf = Transformation.CreateByPosition(bSlot.WorldPosition + new Vector2(74, 27));
                    _atlasSlotConnection.DrawFrame(_shopMenu.SpriteBatchLight, nFrame, heroSLotConnectionColor, transf, BlendModeEnum.Normal);
                }
                bSlot = SlotArray[(int)HeroSlotEnum.gem_bottom];
                if (bSlot.HeroSlot.Item != null)
                {
                    var topHeroSlot = SlotArray[(int)HeroSlotEnum.bottom_gun];
                    nFrame = topHeroSlot.HeroSlot.Item != null ? _atlasSlotConnection.AnimFrames["E"][_slotConenectonFrame]
                        : _atlasSlotConnection.AnimFrames["RED_E"][_slotConenectonFrame];
                    var transf = Transformation.CreateByPosition(bSlot.WorldPosition + new Vector2(74, 27));
                    _atlasSlotConnection.DrawFrame(_shopMenu.SpriteBatchLight, nFrame, heroSLotConnectionColor, transf, BlendModeEnum.Normal);
                }
            }
            // The rear gem links west to rear_gun in both main gem cases.
            bSlot = SlotArray[(int)HeroSlotEnum.gem_rear];
            if (bSlot.HeroSlot.Item != null)
            {
                var topHeroSlot = SlotArray[(int)HeroSlotEnum.rear_gun];
                nFrame = topHeroSlot.HeroSlot.Item != null ? _atlasSlotConnection.AnimFrames["W"][_slotConenectonFrame]
                    : _atlasSlotConnection.AnimFrames["RED_W"][_slotConenectonFrame];
                var transf = Transformation.CreateByPosition(bSlot.WorldPosition + new Vector2(-1, 27));
                _atlasSlotConnection.DrawFrame(_shopMenu.SpriteBatchLight, nFrame, heroSLotConnectionColor, transf, BlendModeEnum.Normal);
            }
            // The device link is drawn as two connectors, one east and one west 20 units lower.
            // Both use the normal animation only when both device slots are filled, so one empty
            // device turns both red.
            if (MyHero.IsConnectedDevicesEnabled)
            {
                var bSlot1 = SlotArray[(int)HeroSlotEnum.primary_device];
                var bSlot2 = SlotArray[(int)HeroSlotEnum.secondary_device];
                nFrame = bSlot1.HeroSlot.Item != null && bSlot2.HeroSlot.Item != null ? _atlasSlotConnection.AnimFrames["E"][_slotConenectonFrame]
                    : _atlasSlotConnection.AnimFrames["RED_E"][_slotConenectonFrame];
                var transf = Transformation.CreateByPosition(bSlot1.WorldPosition + new Vector2(84, 18));
                _atlasSlotConnection.DrawFrame(_shopMenu.SpriteBatchLight, nFrame, heroSLotConnectionColor, transf, BlendModeEnum.Normal);
                nFrame = bSlot1.HeroSlot.Item != null && bSlot2.HeroSlot.Item != null ? _atlasSlotConnection.AnimFrames["W"][_slotConenectonFrame]
                    : _atlasSlotConnection.AnimFrames["RED_W"][_slotConenectonFrame];
                transf.Position.Y += 20;
                _atlasSlotConnection.DrawFrame(_shopMenu.SpriteBatchLight, nFrame, heroSLotConnectionColor, transf, BlendModeEnum.Normal);
            }
        }

        /// <summary>
        /// Draw order sets the layering: pads, then each slot with its LED and highlights, then
        /// loadout warnings, connectors and slot-type icons, and finally the player button on top,
        /// all in one sprite batch.
        /// </summary>
        public void Draw()
        {
            _shopMenu.SpriteBatchBegin(true);
            var transf = Transformation.CreateByPosition(FrontGunPadPosition);
            _atlasBarbiePad.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color, transf);
            transf.Position = RearGunPadPosition;
            _atlasBarbiePad.DrawFrame(_shopMenu.SpriteBatchLight, 1, Color, transf);
            transf.Position = HexPadPosition;
            _atlasBarbiePad.DrawFrame(_shopMenu.SpriteBatchLight, 2, Color, transf);
            transf.Position = EquipPadPosition;
            _atlasBarbiePad.DrawFrame(_shopMenu.SpriteBatchLight, 3, Color, transf);
            // Same pulsing alpha as the slot connectors.
            var ledColor = new Color(1, 1, 1, _shopMenu.ShowHidePercentage * (3 + Utils.Sin(_ledFadeFactor)) / 4);
            foreach (var bigSlot in SlotArray)
            {
                bigSlot.Draw();
                // The LED marks every slot that would accept the selected item.
                if (bigSlot.IsCompatible(_shopMenu.SelectedItem))
                {
                    var transf2 = new Transformation(bigSlot.WorldTransformation);
                    transf2.Position += new Vector2(37, 27);
                    _shopMenu.AtlasGemSlot.DrawFrame(_shopMenu.SpriteBatchLight, 7, ledColor, transf2, BlendModeEnum.Additive);
                }
                // Gem slots take their highlight frames from the gem atlas; other slots take them
                // from the normal slot atlas.
                var atlasSlot = bigSlot.HeroSlot.IsGemType ? _shopMenu.AtlasGemSlot: _shopMenu.AtlasSlot;
                if (_shopMenu.SelectedItem != null && bigSlot.HeroSlot.Item == _shopMenu.SelectedItem)
                {
                    var slotColor = _shopMenu.GetSlotSelectedColor();
                    // Highlight alpha is scaled by the section's own alpha so it fades with the
                    // section. For example, alpha 200 with Color.A 128 gives 200 * 128 / 255,
                    // about 100.
                    slotColor.A = (byte)((float)slotColor.A * Color.A / 255);
                    atlasSlot.DrawFrame(_shopMenu.SpriteBatchLight, 2, slotColor, bigSlot.WorldTransformation, BlendModeEnum.Additive);
                }
                if (bigSlot == CursorSlot)
                {
                    var slotColor = _shopMenu.GetSlotCursorColor();
                    slotColor.A = (byte)((float)slotColor.A * Color.A / 255);
                    atlasSlot.DrawFrame(_shopMenu.SpriteBatchLight, 1, slotColor, bigSlot.WorldTransformation, BlendModeEnum.Additive);
                }
            }
            // Loadout check for the item on the info panel's TV. The pool of owned items is the
            // cargo plus everything equipped.
            var item = _shopMenu.PanelInfo.TVItem;
            if (item != null && item.Loadout != null)
            {
                var heroItemList = new List<HeroItem>(GameJnG.Cargo.Items.Values);
                foreach (var bigSlot in SlotArray)
                {
                    if (bigSlot.HeroSlot.Item != null)
                    {
                        heroItemList.Add(bigSlot.HeroSlot.Item);
                    }
                }
                foreach (var bigSlot in SlotArray)
                {
                    var entryLoadout = item.Loadout.GetEntryForSlot(bigSlot.HeroSlot);
                    if (entryLoadout != null)
                    {
                        // Each loadout entry claims one owned item with the same data Id and level
                        // and removes it from the pool, so two entries for the same item need two
                        // copies. With only one copy owned, the later slot in array order shows
                        // the missing text.
                        var heroItem = heroItemList.FirstOrDefault(o =>
                        {
                            return Utils.Equals(o.Data.Id, entryLoadout.ItemData.Id) && o.Level == entryLoadout.ItemLevel;
                        });
                        if (heroItem != null)
                        {
                            heroItemList.Remove(heroItem);
                        }
                        else
                        {
                            // The missing text is centered on the slot in red at 0.45 scale, using
                            // the section's alpha.
                            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, TextBundle.GetText("shop_loadout_missing"), bigSlot.WorldTransformation.Position.X + 37, bigSlot.WorldTransformation.Position.Y + 21, new Vector2(0.45f), new Color(255, 0, 0, (int)Color.A), TextAlign.Center);
                        }
                    }
                }
            }
            DrawSlotConnections();
            foreach (var bigSlot in SlotArray)
            {
                DrawTitle(bigSlot);
            }
            // The button takes the section color so it fades with the rest of the section.
            _buttonPlayerSwitch.Color = Color;
            _buttonPlayerSwitch.Draw(null);

            _shopMenu.SpriteBatchEnd(true);
        }
        #endregion
    }
}
