/*
 * Slides a shop panel in from the right screen edge and shows the current shop offer as a vertical
 * list of item rows, grouped under category dividers, with mouse, wheel, slider and keyboard
 * navigation, selection and buying. Show calls PrepareSlots, which builds the row and divider
 * lists with fixed panel-relative offsets; Update and Draw both read those lists. Each Update
 * clamps and eases _scrollOffsetY toward _targetScrollOffsetY, drives the slider, parses input,
 * then recomputes every row's screen position from Position, offset and scroll. Cursor, selection,
 * focus and buying all go through the owning ShopMenu and its cargo panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SyreVel.JnG;

namespace SyreVel.Menu
{
    /// <summary>
    /// One shop row: the offered item plus its panel-relative layout offset; the inherited Position
    /// is rewritten every frame by UpdateSlots.
    /// </summary>
    public class ShopSlot : Transformation
    {
        public HeroItem Item;
        /// <summary>
        /// Set once by PrepareSlots; scrolling never changes it, only the Position derived from it.
        /// </summary>
        public Vector2 Offset;
    }

    /// <summary>
    /// Header row placed before each run of consecutive offer items that share a category.
    /// </summary>
    public class ShopDivider : Transformation
    {
        public Vector2 Offset;
        public ShopDividerTypeEnum Type;
        /// <summary>
        /// Frame index into ShopMenu.AtlasSlotTypeIcon; -1 is set only for the None category.
        /// </summary>
        public int SymbolFrame;
        /// <summary>
        /// Added to the divider's Position before the icon is scaled and centred horizontally in
        /// DrawSlots.
        /// </summary>
        public Vector2 SymbolOffset;

        /// <summary>
        /// The checks run in a fixed order and the first match wins, so an item flagged as both
        /// weapon and gem counts as Weapon. Equipment, shield and armor share one category. A null
        /// item gives None; any non-null item gives a value other than None.
        /// </summary>
        public static ShopDividerTypeEnum GetDividerType(HeroItem item)
        {
            if (item == null)
                return ShopDividerTypeEnum.None;

            if (item.IsTypeWeapon)
                return ShopDividerTypeEnum.Weapon;

            if (item.IsTypeBomb)
                return ShopDividerTypeEnum.Bomb;

            if (item.IsTypeMissile)
                return ShopDividerTypeEnum.Missile;

            if (item.IsTypeDevice)
                return ShopDividerTypeEnum.Device;

            if (item.IsTypeEquipment || item.IsTypeShield || item.IsTypeArmor)
                return ShopDividerTypeEnum.Equipment;

            if (item.IsTypeGem)
                return ShopDividerTypeEnum.Gem;

            return ShopDividerTypeEnum.Other;
        }

        /// <summary>
        /// None stands for "no item", which ParseInput also uses as the starting category when no
        /// row has the cursor.
        /// </summary>
        public enum ShopDividerTypeEnum
        { 
            Weapon, Gem, Missile, Bomb, Device, Equipment, Other, None
        }
    }

    public class PanelShop : PanelWithSlider
    {
        const int MAX_VISIBLE_ROWS = 14;
        const int BUTTON_WIDTH = 70;
        const int BUTTON_HEIGHT = 68;
        /// <summary>
        /// Vertical pitch of one row; also the height of a row's hover box and the step of one
        /// mouse-wheel notch.
        /// </summary>
        const int SLOT_Y_DISTANCE = 66;
        /// <summary>
        /// Height one divider adds to the list; PrepareSlots advances by the same 33 and
        /// GetMaxScrollOffsetY counts dividers with it.
        /// </summary>
        const int DIVIDER_Y_DISTANCE = 33;
        
        readonly Vector2 _butonOffset = new Vector2(-334, 45);

        /// <summary>
        /// Current scroll: 0 at the top and negative as the list moves up, kept within 0 to
        /// -GetMaxScrollOffsetY through its target.
        /// </summary>
        float _scrollOffsetY;
        /// <summary>
        /// Written by the wheel, keys, slider drag and ScrollToSlot; UpdateScrolling clamps it each
        /// frame before easing toward it.
        /// </summary>
        float _targetScrollOffsetY;
        /// <summary>
        /// Recomputed each Update; also decides whether the slider is updated and drawn.
        /// </summary>
        bool _isSliderVisible;

        List<ShopSlot> _slotList;
        List<ShopDivider> _dividerList;

        /// <summary>
        /// Index into _slotList under the cursor, or -1 when no row has it.
        /// </summary>
        public int CursorSlotIndex = -1;
        /// <summary>
        /// Row chosen by a click; clicking that same row again cancels the selection.
        /// </summary>
        int _selectedSlotIndex = -1;

        public PanelShop(ShopMenu shopMenu)
            : base(shopMenu)
        {
            Init();
        }

        public override void Init()
        {
            base.Init();

            // X 2320 is the hidden position that Hide slides back to; Show slides the panel to
            // 1920.
            Position = new Vector2(2320, 0);

            _sliderObject.MyObject.Position.X = -25;

            _atlasFrame = GameCore.GetSpriteAtlas("shop_panel", true);
            _atlasBackground = GameCore.GetSpriteAtlas("shop_panel_bgr", true);
        }

        public override void Show(float showDelay)
        {
            base.Show(showDelay);

            TargetPosition = new Vector2(1920, 0);

            // Rebuilding on every Show makes the rows match the shop offer as it is at that
            // moment.
            PrepareSlots();
        }

        public override void Hide()
        {
            base.Hide();

            TargetPosition = new Vector2(2320, 0);
        }

        /// <summary>
        /// Clears the menu's previous selection, stores the index, hands the item to the menu,
        /// takes focus and switches to Selected mode, then moves the cursor onto the row, which may
        /// scroll it into view.
        /// </summary>
        void SelectSlotItem(int slotIndex)
        {
            HeroItem item = GetSlotItem(slotIndex);

            _shopMenu.CancelSelection();
            _selectedSlotIndex = slotIndex;

            _shopMenu.SetSelectedItem(item);

            _shopMenu.ChangeFocus(this);
            _shopMenu.SetMode(SelectionModeEnum.Selected);

            SetCursorSlot(slotIndex);
        }

        /// <summary>
        /// Acts as a toggle: a click on the selected row cancels and plays the hide sound.
        /// Otherwise the row is selected only if it holds an item that is not already the menu's
        /// selected item; an out-of-range index yields null and does nothing.
        /// </summary>
        public void ClickToSlot(int slotIndex)
        {
            if (slotIndex == _selectedSlotIndex)
            {
                _shopMenu.CancelSelection();
                GameCore.PlaySound("menu_item_tv_hide");
                return;
            }

            HeroItem item = GetSlotItem(slotIndex);

            if (item != null && item != _shopMenu.SelectedItem)
                SelectSlotItem(slotIndex);
        }

        /// <summary>
        /// Buys the row's item into the first empty cargo index. When the ship has a free slot for
        /// the item, the price is checked first; a too-expensive item shows a red message at the
        /// row centre and plays the denied sound, otherwise it is bought with true and the
        /// selection is cancelled. Without a free ship slot BuyItem is called with false.
        /// </summary>
        public void DoubleClickToSlot(int slotIndex)
        {
            HeroItem item = GetSlotItem(slotIndex);

            if (item == null)
                return;

            if (_shopMenu.BigShipSlotSet.IsAnySlotFreeForItem(item))
            {
                if (item.IsTooExpensive)
                {
                    _shopMenu.AddCursorMessage(
                        TextBundle.GetText("cursor_text_too_expensive"), GetSlotPosition(slotIndex) + ShopMenu.SLOT_CENTER_OFFSET, Color.Red);
                    GameCore.PlaySound("menu_denied");
                    return;
                }

                _shopMenu.PanelCargo.BuyItem(GameJnG.Cargo.GetFirstEmptyIndex(), item, true);

                _shopMenu.CancelSelection();
                return;
            }

            _shopMenu.PanelCargo.BuyItem(GameJnG.Cargo.GetFirstEmptyIndex(), item, false);
        }

        /// <summary>
        /// Changes the target only when the row is off the visible band. Example with panel Y 0 and
        /// a row at offset 1000: above the band, the target becomes -950 and the row lands at 1000
        /// + 124 - 950 = 174; at or past 1070, the target becomes -170 and the row lands at 954.
        /// Rows already in the band leave the target unchanged.
        /// </summary>
        public void ScrollToSlot(int index)
        {
            if (index < 0 || index >= _slotList.Count)
                return;

            ShopSlot currentSlot = _slotList[index];

            if (currentSlot.Position.Y < 50 || index == 0)
            {
                _targetScrollOffsetY = - currentSlot.Offset.Y + 50;
                return;
            }

            if (currentSlot.Position.Y >= 1070 || index == _slotList.Count - 1)
            {
                _targetScrollOffsetY = -currentSlot.Offset.Y + 830;
                return;
            }
        }

        /// <summary>
        /// Picks the first row whose bottom edge lies below slotY, since Y &gt;= slotY already
        /// implies Y + 66 &gt; slotY. Example: rows at 174 and 240 with slotY 200 pick the first
        /// (174 + 66 = 240 &gt; 200). When no row qualifies the cursor stays, but focus still moves
        /// here.
        /// </summary>
        public void SetCursorSlotByY(float slotY)
        {
            for (int i = 0; i < _slotList.Count; i++)
            {
                if (_slotList[i].Position.Y >= slotY || _slotList[i].Position.Y + SLOT_Y_DISTANCE > slotY)
                {
                    SetCursorSlot(i);
                    break;
                }
            }

            _shopMenu.ChangeFocus(this);
        }

        /// <summary>
        /// Clamps instead of rejecting, so End can pass 9999. On an empty list 0 is clamped to
        /// Count - 1, leaving the cursor at -1, and GetSlotItem and ScrollToSlot then do nothing.
        /// </summary>
        public void SetCursorSlot(int index)
        {
            if (index < 0)
                index = 0;
            else
            if (index >= _slotList.Count)
                index = _slotList.Count - 1;

            // No sound plays while the list is still easing, so rows sliding under a resting
            // mouse, which UpdateSlots re-selects each frame, stay silent.
            if (CursorSlotIndex != index && _targetScrollOffsetY == _scrollOffsetY)
                GameCore.PlaySound("menu_item_select");

            CursorSlotIndex = index;
            _shopMenu.SetCursorItem(GetSlotItem(index));

            ScrollToSlot(index);
            _shopMenu.IsCursorOnSlot = true;

            _shopMenu.ChangeFocus(this);
        }

        public override void CancelCursorSelection()
        {
            base.CancelCursorSelection();
            CursorSlotIndex = -1;
        }

        void ParseInput()
        {
            if (Options.MasterOfTheUniverse && GameCore.Console.IsActive == false)
            {
                if (GameInput.SystemKeyPressed(Keys.I))
                {
                    _shopMenu.CancelSelection();
                    if (GameInput.ControlDown)
                    {
                        if (GameInput.ShiftDown)
                            GameJnG.ShopOffer.Build(999999, 999999);
                        else
                            GameJnG.ShopOffer.Build(GameJnG.StageNumber, 999999);
                    }
                    else
                        GameJnG.ShopOffer.Build(GameJnG.StageNumber, -1);
                }
            }

            if (_shopMenu.IsAnyPopupMenuVisible)
                return;

            // The wheel scrolls while the cursor is within 330 px left of the panel's X, even
            // without focus; Control plus wheel is left to the category jump below. The target
            // snaps to a multiple of 66 and moves one row. Example: target -150 truncates to -2
            // rows (-132), so wheel up gives -66 and wheel down gives -198.
            if (_shopMenu.Cursor.Position.X >= Position.X - 330 && 
                _shopMenu.Cursor.Position.X <= Position.X && !GameInput.ControlDown)
            {
                if (GameInput.GetMouseWheelDelta() > 0)
                    _targetScrollOffsetY = 
                        ((int)(_targetScrollOffsetY / SLOT_Y_DISTANCE)) * SLOT_Y_DISTANCE + SLOT_Y_DISTANCE;
                else
                    if (GameInput.GetMouseWheelDelta() < 0)
                        _targetScrollOffsetY = 
                            ((int)(_targetScrollOffsetY / SLOT_Y_DISTANCE)) * SLOT_Y_DISTANCE - SLOT_Y_DISTANCE;
            }

            // Everything below needs keyboard focus and is skipped while the slider is being
            // dragged.
            if (!HasFocus)
                return;

            if (_isSliderDragged)
                return;

            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeftWithControl))
            {
                CancelCursorSelection();
                _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.front_gun);
                return;
            }

            // Moves the cursor to the first row below it whose category differs. With no cursor
            // the loop starts at -1, whose null item counts as None, so the first row is picked.
            // The new row is placed at 124 + 36 on screen, leaving its divider visible above it.
            // In the last group nothing changes.
            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDownWithControl) ||
                (GameInput.ControlDown && GameInput.GetMouseWheelDelta() < 0))
            {
                ShopDivider.ShopDividerTypeEnum type = ShopDivider.ShopDividerTypeEnum.None;

                if (CursorSlotIndex >= 0)
                    type = ShopDivider.GetDividerType(GetSlotItem(CursorSlotIndex));

                for (int i = CursorSlotIndex; i < _slotList.Count; i++)
                {
                    if (type != ShopDivider.GetDividerType(GetSlotItem(i)))
                    {
                        SetCursorSlot(i);
                        _targetScrollOffsetY = -_slotList[i].Offset.Y + 36;
                        return;
                    }
                }

                return;
            }

            // Two passes: walk up to the nearest row of another category (end of the previous
            // group), then walk further up to that group's first row. Example: categories
            // W,W,M,M,B with the cursor on 4 finds index 3 (M), then stops at 1 (W), so the cursor
            // goes to 2. In the first group both passes fall through to index 0.
            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUpWithControl) ||
                (GameInput.ControlDown && GameInput.GetMouseWheelDelta() > 0))
            {
                ShopDivider.ShopDividerTypeEnum type = ShopDivider.ShopDividerTypeEnum.None;

                if (CursorSlotIndex >= 0)
                    type = ShopDivider.GetDividerType(GetSlotItem(CursorSlotIndex));

                int lastIndex = 0;

                for (int i = CursorSlotIndex; i >= 0; i--)
                {
                    if (type != ShopDivider.GetDividerType(GetSlotItem(i)))
                    {
                        type = ShopDivider.GetDividerType(GetSlotItem(i));
                        lastIndex = i;
                        break;
                    }
                }

                int selIndex = 0;

                for (int i = lastIndex - 1; i >= 0; i--)
                {
                    if (type != ShopDivider.GetDividerType(GetSlotItem(i)))
                    {
                        selIndex = i + 1;
                        break;
                    }
                }

                SetCursorSlot(selIndex);
                // Guards the empty list, where SetCursorSlot(0) leaves the cursor at -1.
                if (selIndex < _slotList.Count)
                    _targetScrollOffsetY = -_slotList[selIndex].Offset.Y + 36;

                return;
            }

            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp))
            {
                // No wrap at the top; MoveDown relies on the clamp in SetCursorSlot to stop at the
                // last row.
                if (CursorSlotIndex > 0)
                    SetCursorSlot(CursorSlotIndex - 1);
            } 
            else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown))
                SetCursorSlot(CursorSlotIndex + 1);
            else if (_shopMenu.KeyPressed(ShopMenuKeys.PageUp))
            {
                // Takes the lowest row that is more than 750 px above the screen top and scrolls
                // it to the top of the list area; with none, the cursor goes to the first row and
                // ScrollToSlot handles the scroll.
                bool isSet = false;

                for (int i = _slotList.Count - 1; i >= 0; i--)
                {
                    if (_slotList[i].Position.Y < -750)
                    {
                        SetCursorSlot(i);
                        _targetScrollOffsetY = -_slotList[i].Offset.Y;
                        isSet = true;
                        break;
                    }
                }

                if (!isSet && _slotList.Count > 0)
                {
                    SetCursorSlot(0);
                }
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.PageDown))
            {
                // Takes the first row below screen Y 1000 and scrolls it to the top of the list
                // area; with none, the cursor goes to the last row.
                bool isSet = false;

                for (int i = 0; i < _slotList.Count; i++)
                {
                    if (_slotList[i].Position.Y > 1000)
                    {
                        SetCursorSlot(i);
                        _targetScrollOffsetY = -_slotList[i].Offset.Y;
                        isSet = true;
                        break;
                    }
                }

                if (!isSet && _slotList.Count > 0)
                {
                    SetCursorSlot(_slotList.Count - 1);
                }
            }
            else
            if (_shopMenu.KeyPressed(ShopMenuKeys.Home))
                SetCursorSlot(0);
            else
                if (_shopMenu.KeyPressed(ShopMenuKeys.End))
                    SetCursorSlot(9999);          
            else    
                if (!_shopMenu.PanelInfo.IsAnyButtonSelected && _shopMenu.KeyPressed(ShopMenuKeys.MoveLeft))
                {
                    // Leaving to the left picks a target by the cursor row's screen height: below
                    // 850 the info panel's default button, or the ship slot equipment_6 when there
                    // is none; below 500 equipment_6; below 250 the test range button; otherwise
                    // top button 4.
                    Vector2 slotPos = GetCursorSlotPosition();

                    if (slotPos.Y > 850)
                    {
                        if (!_shopMenu.PanelInfo.SelectDefaultButton())
                            _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.equipment_6);
                    }
                    else
                        if (slotPos.Y > 500)
                        {
                            _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.equipment_6);
                        }
                        else
                            if (slotPos.Y > 250)
                                _shopMenu.SelectTestRangeButton();
                            else
                                _shopMenu.SelectTopButton(4);

                    CancelCursorSelection();
                }
                else
                    if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight) || _shopMenu.KeyPressed(ShopMenuKeys.MoveRightWithControl))
                    {
                        // Hands the cursor to the cargo panel at roughly the same height as the
                        // current row.
                        _shopMenu.PanelCargo.SetCursorSlotByY(GetCursorSlotPosition().Y - SLOT_Y_DISTANCE + 30, 0);
                        CancelCursorSelection();
                    }
        }

        /// <summary>
        /// Compares by reference and returns the first match, or -1 when the item is not in the
        /// list.
        /// </summary>
        public int GetSlotIndex(HeroItem item)
        {
            for (int i = 0; i < _slotList.Count; i++)
            {
                if (_slotList[i].Item == item)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Total content height minus a 930 px view. Example: 20 rows and 4 dividers give 1320 +
        /// 132 - 930 = 522. Short lists give a negative value, but then the last row's offset is at
        /// most 900, the slider is hidden, and UpdateScrolling forces the target to 0 instead.
        /// </summary>
        public float GetMaxScrollOffsetY()
        {
            int visibleSlotCount = _slotList.Count;

            if (visibleSlotCount < 1)
                visibleSlotCount = 1;

            return (SLOT_Y_DISTANCE * visibleSlotCount) + (_dividerList.Count * DIVIDER_Y_DISTANCE) - 930;
        }

        /// <summary>
        /// Maps the track from Y 173 to 1009 linearly onto the scroll range and back. Example: with
        /// max 522, dragging the cursor to 591 with no grab offset gives -(418 / 836) * 522 = -261.
        /// </summary>
        public void UpdateSlider(float elapsedTime)
        {
            float innerRectHeight = 836;
            float innerRectOffsetY = 173;

            float maxScrollOffsetY = GetMaxScrollOffsetY();

            if (!_shopMenu.IsAnyPopupMenuVisible && _shopMenu.Cursor.IsInRect(_sliderObject.MyObject.WorldPosition.X - 11,
                _sliderObject.MyObject.WorldPosition.Y - 50, 22, 100))
            {
                _isSliderUnderCursor = true;
                _isSliderBarUnderCursor = true;

                // Remembers where on the thumb it was grabbed, so the thumb does not jump to the
                // cursor.
                if (GameInput.MousePressed(GameInput.MouseButton.Left))
                {
                    _isSliderDragged = true;
                    _currsorSliderOffset = _shopMenu.Cursor.Position.Y - _sliderObject.MyObject.WorldPosition.Y;
                }
            }
            else
            {
                _isSliderUnderCursor = false;

                if (_shopMenu.Cursor.IsInRect(WorldPosition.X - 31, WorldPosition.Y + 118, 20, 950))
                    _isSliderBarUnderCursor = true;
                else
                    _isSliderBarUnderCursor = false;
            }

            // Holding the button over the track starts a drag with zero grab offset, so the thumb
            // centre jumps to the cursor.
            if (GameInput.MouseDown(GameInput.MouseButton.Left))
            {
                if (_isSliderBarUnderCursor && !_isSliderDragged)
                {
                    _isSliderDragged = true;
                    _currsorSliderOffset= 0;
                }

                if (_isSliderDragged)
                {
                    _targetScrollOffsetY = - (((_shopMenu.Cursor.Position.Y - innerRectOffsetY - _currsorSliderOffset) / innerRectHeight) * maxScrollOffsetY);
                }
            }
            else
                _isSliderDragged = false;

            UpdateSliderLight(elapsedTime, false);

            // Past the maximum, as while easing toward a clamped target, the thumb is pinned to
            // the bottom of the track.
            if (_scrollOffsetY < -maxScrollOffsetY)
                _sliderObject.MyObject.Position.Y = innerRectOffsetY + innerRectHeight;
            else
                _sliderObject.MyObject.Position.Y = innerRectOffsetY - _scrollOffsetY / maxScrollOffsetY * innerRectHeight;

            _sliderObject.MyObject.Update(elapsedTime);

            if (_isSliderDragged)
                _shopMenu.CursorType = CursorTypeEnum.Selected;
            else
                if (_isSliderUnderCursor || _isSliderBarUnderCursor)
                {
                    _shopMenu.CursorType = CursorTypeEnum.Select;
                    _shopMenu.SetHintText("hint_scroll_shop");
                }
        }

        public void UpdateScrolling(float elapsedTime)
        {
            float maxScrollOffsetY = GetMaxScrollOffsetY();

            // A hidden slider forces the top; otherwise the target is kept in the range 0 to
            // -maxScrollOffsetY.
            if (!_isSliderVisible)
                _targetScrollOffsetY = 0;
            else
            if (_targetScrollOffsetY > 0)
                _targetScrollOffsetY = 0;
            else
                if (_targetScrollOffsetY < -maxScrollOffsetY)
                    _targetScrollOffsetY = -maxScrollOffsetY;

            // Speed in px/s is eight times the remaining distance, times ten while dragging, at
            // least 100. Example: 200 px left gives 1600 px/s, a step of about 26.7 px at 1/60 s.
            float speed = (_scrollOffsetY - _targetScrollOffsetY) * 8 ;
            speed = Math.Abs(speed);

            if (_isSliderDragged)
                speed *= 10;

            if (speed < 100)
                speed = 100;

            Utils.ChangeValueToTarget(ref _scrollOffsetY, _targetScrollOffsetY, speed * elapsedTime);
        }

        /// <summary>
        /// Clears only this panel's selected row index.
        /// </summary>
        public void CancelSelection()
        {
            _selectedSlotIndex = -1;
        }

        public override void Update(float elapsedTime)
        {
            if (State == ShopMenuState.Hidden)
                return;

            base.Update(elapsedTime);

            // With the mouse, a cleared cursor item also clears the row cursor; hovering sets it
            // again in UpdateSlots.
            if (_shopMenu.CursorItem == null && _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
                CursorSlotIndex = -1;

            // The slider appears only when the last row starts below offset 900.
            _isSliderVisible = _slotList.Count > 0 && _slotList[_slotList.Count - 1].Offset.Y > 900;

            UpdateScrolling(elapsedTime);

            if (_isSliderVisible)
                UpdateSlider(elapsedTime);

            // Input runs before UpdateSlots, so with the mouse a hovered row can take the cursor
            // back in the same frame.
            ParseInput();

            // Update      
            UpdateSlots(elapsedTime);

            if (!_shopMenu.IsAnyPopupMenuVisible)
            {
                // Row actions need focus, no slider drag and a row under the cursor.
                if (!_isSliderDragged && HasFocus && CursorSlotIndex >= 0)
                {
                    // Shift plus action buys directly, like a double-click.
                    if (_shopMenu.KeyPressed(ShopMenuKeys.ActionWithShift))
                        DoubleClickToSlot(CursorSlotIndex);
                    else
                    // Player wants to select slot
                    if (_shopMenu.KeyPressed(ShopMenuKeys.Select))
                    {
                        if (GameInput.DoubleClick)
                            DoubleClickToSlot(CursorSlotIndex);
                        else
                            ClickToSlot(CursorSlotIndex);
                    }
                    else
                    // Player wants quick buy
                    if (_shopMenu.KeyPressed(ShopMenuKeys.ActionWithControl))
                    {
                        // Quick buy checks the price, then buys into the first empty cargo index
                        // with false and leaves the selection unchanged.
                        HeroItem item = GetSlotItem(CursorSlotIndex);

                        if (item != null)
                        {
                            if (!item.IsTooExpensive)
                                _shopMenu.PanelCargo.BuyItem(GameJnG.Cargo.GetFirstEmptyIndex(), item, false);
                            else
                            {
                                _shopMenu.AddCursorMessage(
                                    TextBundle.GetText("cursor_text_too_expensive"), GetSlotPosition(CursorSlotIndex) + 
                                    ShopMenu.SLOT_CENTER_OFFSET, Color.Red);
                                GameCore.PlaySound("menu_denied");
                            }
                        }
                    }
                    else
                    if (_shopMenu.KeyPressed(ShopMenuKeys.Action))
                        ClickToSlot(CursorSlotIndex);
                }

                // CancelAll clears only an existing selection, in Selected mode.
                if (_shopMenu.KeyPressed(ShopMenuKeys.CancelAll) && _shopMenu.SelectionMode == SelectionModeEnum.Selected)
                    _shopMenu.CancelSelection();
            }
        }

        /// <summary>
        /// Returns null for any out-of-range index, including -1, which several callers rely on
        /// instead of checking bounds.
        /// </summary>
        public HeroItem GetSlotItem(int slotIndex)
        {
            if (slotIndex >= 0 && slotIndex < _slotList.Count)
            {
                return _slotList[slotIndex].Item;
            }

            return null;
        }

        /// <summary>
        /// Screen position including scroll; Vector2.Zero when the item is absent.
        /// </summary>
        public Vector2 GetSlotPosition(HeroItem item)
        {
            ShopSlot slot = _slotList.FirstOrDefault(s => s.Item == item);

            if (slot != null)
                return slot.Position;

            return Vector2.Zero;
        }

        public Vector2 GetSlotPosition(int slotIndex)
        {
            if (slotIndex >= 0 && slotIndex < _slotList.Count)
            {
                return _slotList[slotIndex].Position;
            }

            return Vector2.Zero;
        }

        public Vector2 GetCursorSlotPosition()
        {
            return GetSlotPosition(CursorSlotIndex);
        }

        /// <summary>
        /// Walks the offer in order and starts a new divider whenever the category differs from the
        /// previous item's, so an unsorted offer repeats dividers. Example: W, W, M gives a W
        /// divider at 0, rows at 33 and 99, an M divider at 165 and a row at 198.
        /// </summary>
        public void PrepareSlots()
        {
            _slotList = new List<ShopSlot>();
            _dividerList = new List<ShopDivider>();

            ShopDivider lastDivider = null;

            float slotOffsetY = 0;

            for (int i = 0; i < GameJnG.ShopOffer.ItemList.Count; i++)
            {
                if (lastDivider == null || lastDivider.Type != ShopDivider.GetDividerType(GameJnG.ShopOffer.ItemList[i]))
                {
                    lastDivider = new ShopDivider();
                    lastDivider.Type = ShopDivider.GetDividerType(GameJnG.ShopOffer.ItemList[i]);

                    // Each category gets its icon frame and icon offset; only None, from a null
                    // item, gets -1.
                    switch (lastDivider.Type)
                    {
                        case ShopDivider.ShopDividerTypeEnum.Weapon:
                            lastDivider.SymbolFrame = 0;
                            lastDivider.SymbolOffset = new Vector2(55, 11);
                            break;

                        case ShopDivider.ShopDividerTypeEnum.Missile:
                            lastDivider.SymbolFrame = 2;
                            lastDivider.SymbolOffset = new Vector2(40, 11);
                            break;

                        case ShopDivider.ShopDividerTypeEnum.Bomb:
                            lastDivider.SymbolFrame = 3;
                            lastDivider.SymbolOffset = new Vector2(33, 11);
                            break;

                        case ShopDivider.ShopDividerTypeEnum.Device:
                            lastDivider.SymbolFrame = 4;
                            lastDivider.SymbolOffset = new Vector2(29, 12);
                            break;

                        case ShopDivider.ShopDividerTypeEnum.Equipment:
                            lastDivider.SymbolFrame = 5;
                            lastDivider.SymbolOffset = new Vector2(47, 12);
                            break;

                        case ShopDivider.ShopDividerTypeEnum.Gem:
                            lastDivider.SymbolFrame = 6;
                            lastDivider.SymbolOffset = new Vector2(25, 12);
                            break;

                        case ShopDivider.ShopDividerTypeEnum.Other:
                            lastDivider.SymbolFrame = 8;
                            lastDivider.SymbolOffset = new Vector2(32, 14);
                            break;

                        default:
                            lastDivider.SymbolFrame = -1;
                            break;
                    }

                    lastDivider.Offset = new Vector2(-286, slotOffsetY);
                    _dividerList.Add(lastDivider);

                    slotOffsetY += 33;
                }

                ShopSlot ShopSlot = new ShopSlot();
                ShopSlot.Item = GameJnG.ShopOffer.ItemList[i];
                ShopSlot.Offset = new Vector2(-289, slotOffsetY);
                slotOffsetY += SLOT_Y_DISTANCE;
                _slotList.Add(ShopSlot);
            }

            // Gives every row a screen position right away, before the first Update or Draw.
            UpdateSlots(0);

        }

        /// <summary>
        /// Screen position is panel Position plus offset plus scroll, plus a fixed header of 123
        /// for dividers and 124 for rows.
        /// </summary>
        void UpdateSlots(float elapsedTime)
        {
            for (int i = 0; i < _dividerList.Count; i++)
            {
                ShopDivider d = _dividerList[i];
                d.Position = Position + d.Offset;
                d.Position.Y += 123 + _scrollOffsetY;
            }

            for (int i = 0; i < _slotList.Count; i++)
            {
                ShopSlot slot = _slotList[i];

                slot.Position = Position + slot.Offset;

                slot.Position.Y += 124 + _scrollOffsetY;

                // Hover selection works only with the mouse, only for rows inside the 50 to 1070
                // band, and uses a 255 by 66 box; it calls SetCursorSlot every frame the row stays
                // hovered.
                if (!_shopMenu.IsAnyPopupMenuVisible && !_isSliderDragged && !_isSliderUnderCursor &&
                    _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse &&
                    slot.Position.Y > 50 && slot.Position.Y < 1070 &&
                    _shopMenu.Cursor.IsInRect(slot.Position.X - 3, slot.Position.Y - 1, 255, SLOT_Y_DISTANCE))
                {
                    SetCursorSlot(i);
                }
            }
        }

        void DrawSlots()
        {
            // Shared left edge of divider labels and row texts.
            float textX = Position.X - 205;

            // Dividers
            for (int i = 0; i < _dividerList.Count; i++)
            {
                ShopDivider divider = _dividerList[i];

                _shopMenu.AtlasBigButton.DrawFrame(_shopMenu.SpriteBatchLight, 2, Color.White, divider, BlendModeEnum.Normal);

                Transformation dividersimbol = Transformation.CreateByPosition(divider.Position + divider.SymbolOffset);
                dividersimbol.Scale *= 0.75f;
                // The icon is scaled to 0.75, then moved left by half its unscaled frame width.
                dividersimbol.Position.X -= _shopMenu.AtlasSlotTypeIcon.GetFrameRectangle(divider.SymbolFrame).Width / 2;

                _shopMenu.AtlasSlotTypeIcon.DrawFrame(_shopMenu.SpriteBatchLight, divider.SymbolFrame,
                    Color.White, dividersimbol, BlendModeEnum.Normal);

                // The label text key is built from the enum name, so each category needs a
                // matching shop_divider_ entry.
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, string.Format("{0}", TextBundle.GetText(string.Format("shop_divider_{0}", divider.Type.ToString()))), textX, divider.Position.Y + 10 - 6 * Options.FontScale, ShopMenu.FONT_SCALE_TEXT_NORMAL, null, TextAlign.Left, 0, 1.0f, -1f, BlendModeEnum.Normal);
            }

            // Slots
            for (int i = 0; i < _slotList.Count; i++)
            {
                ShopSlot slot = _slotList[i];

                // Rows are in increasing Y, so rows above 50 are skipped and drawing stops at the
                // first row below 1080.
                if (slot.Position.Y < 50)
                    continue;

                if (slot.Position.Y > 1080)
                    break;

                _shopMenu.DrawSlot(_shopMenu.AtlasSlot, slot, slot.Item, 1, false);

                // Selection uses slot frame 2 and the cursor frame 1; both can be drawn on one
                // row.
                if (slot.Item != null && slot.Item == _shopMenu.SelectedItem)
                    _shopMenu.AtlasSlot.DrawFrame(_shopMenu.SpriteBatchLight, 2, _shopMenu.GetSlotSelectedColor(), slot, BlendModeEnum.Default);

                if (CursorSlotIndex == i)
                    _shopMenu.AtlasSlot.DrawFrame(_shopMenu.SpriteBatchLight, 1, _shopMenu.GetSlotCursorColor(), slot, BlendModeEnum.Default);

                float posY = slot.Position.Y + 2;

                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, string.Format("{0}", slot.Item.GetShopName()), textX, posY, ShopMenu.FONT_SCALE_TEXT_NORMAL, null, TextAlign.Left, 0, 1.0f, -1f, BlendModeEnum.Normal);
                // The flag tells FormatPrice whether the price exceeds the player's cash.
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, string.Format("{0}", Utils.FormatPrice(slot.Item.Price, slot.Item.Price > GameJnG.Cash)), textX, posY + 26, ShopMenu.FONT_SCALE_TEXT_NORMAL, null, TextAlign.Left, 0, 1.0f, -1f, BlendModeEnum.Normal);
            }

            if (_slotList.Count == 0)
            {
                // With no rows a centred message appears instead of the list.
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, TextBundle.GetText("shop_no_offer"), WorldPosition.X - 160, WorldPosition.Y + 520, ShopMenu.FONT_SCALE_TEXT_NORMAL, new Color(200, 200, 200), TextAlign.Center, 0, 1, -1, BlendModeEnum.Normal);
            }
        }

        public override void Draw()
        {
            if (State == ShopMenuState.Hidden)
                return;

            // Background, Slots
            _shopMenu.SpriteBatchBegin(true);

            // Drawn in layers: background, rows, then four frame layers on top of the rows, the
            // label, the arrow and the slider.
            _atlasBackground.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, this, BlendModeEnum.Default);
            DrawSlots();

            // Frame
            _spriteRenderer.SetAtlas(_atlasFrame, null);

            for (int i = 0; i < 4; i++)
            {
                _spriteRenderer.Frame = i;
                _spriteRenderer.Draw(this, _shopMenu.SpriteBatchLight, BlendModeEnum.Normal);
            }

            Vector2 labelPos = Position + new Vector2(-158, 46);
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, TextBundle.GetText("shop_panel_label_shop"), labelPos.X, labelPos.Y - 11 * Options.FontScale, ShopMenu.FONT_SCALE_PRICE_TV, null, TextAlign.Center, 0, 1.0f, -1f, BlendModeEnum.Normal);

            Transformation arrowDown = Transformation.CreateByPosition(Position + new Vector2(-30, 122));
            // The arrow's alpha follows the slider-light value kept by the base panel.
            _atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 4, new Color(255, 255, 255, (int)_currSliderBarLightAlpha), arrowDown, BlendModeEnum.Normal);

            // Slider
            if (_isSliderVisible)
                _sliderObject.Draw();

            _shopMenu.SpriteBatchEnd(true);
        }
    }
}
