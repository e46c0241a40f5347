/*
 * Shows the player's cargo in the shop as a scrolling grid of item slots, three columns wide,
 * along with a sort button, a drag slider, two turning decorative wheels and the cash readout.
 * Each frame, Update runs the sort button, then keyboard and wheel input, then an eased scroll
 * toward _targetScrollOffsetY, then the slider and mouse hover, and finally slot actions. Input
 * changes _targetScrollOffsetY rather than the live offset. UpdateScrolling clamps the target and
 * moves _scrollOffsetY toward it, and slot positions, the visible range and the wheel angle all
 * read that offset. Clicks go through ClickToSlot, RightClickToSlot and DoubleClickToSlot, which
 * select, buy, swap or install items through the owning ShopMenu and GameJnG.Cargo.
 */
using System;
using System.IO.Compression;
using System.Linq;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SyreVel;
using SyreVel.JnG;
using Steamworks;
using IndexSet = System.UInt64;

namespace SyreVel.Menu
{
    public class PanelCargo : PanelWithSlider
    {
        /// <summary>
        /// Row count used for the visible range and for page jumps; one page step moves 12 rows,
        /// which is MAX_VISIBLE_ROWS * 3 - 3 = 36 slots.
        /// </summary>
        const int MAX_VISIBLE_ROWS = 13;
        /// <summary>
        /// Vertical pitch of one slot row in pixels; it is also the wheel scroll step and the
        /// height of a slot's hover box.
        /// </summary>
        const int SLOT_Y_DISTANCE = 66;

        /// <summary>
        /// Only reset to 0 by ResetToDefault within this class.
        /// </summary>
        public int OldSlotIndexOnRight;
        /// <summary>
        /// Slot under the keyboard or mouse cursor, or -1 for none. SetCursorSlot clamps it, while
        /// SetCursorSlotByY and SetVisibleCursorSlot assign it without clamping.
        /// </summary>
        public int CursorSlotIndex { get; protected set; } = -1;

        /// <summary>
        /// While true, the arrow keys leave the sort button instead of moving within the grid.
        /// </summary>
        public bool IsSortButtonSelected;
        SpriteRenderer _sortButtonSpriteRenderer;
        SpriteAtlas _atlasSortButtonHighlihgt;

        private Vector2 _sortButtonPosition;
        private float _sortButtonAlpha;

        /// <summary>
        /// Current scroll in pixels: zero at the top and negative further down. Slot Y positions
        /// add it directly.
        /// </summary>
        private float _scrollOffsetY;
        /// <summary>
        /// Where scrolling is heading. UpdateScrolling clamps it to [-GetMaxScrollOffsetY(), 0]
        /// every frame before easing _scrollOffsetY toward it.
        /// </summary>
        private float _targetScrollOffsetY;
        /// <summary>
        /// Accumulates the signed scroll speed so the decorative wheels turn while the grid moves.
        /// </summary>
        private float _wheelRotation;
        /// <summary>
        /// Strength of the cash highlight. SetCashEffect sets it to 1 and Update lowers it at 5 per
        /// second, so the effect lasts 0.2 seconds.
        /// </summary>
        float _cashTimer;

        /// <summary>
        /// Init runs during construction, so the atlases and the sort button renderer exist before
        /// the first Update or Draw.
        /// </summary>
        public PanelCargo(ShopMenu shopMenu)
            : base(shopMenu)
        {
            Init();
        }

        public bool IsSelectAvailable
        {
            get { return true; }
        }

        public override void Init()
        {
            base.Init();
            // Starts off-screen at x = -400, the same spot that Hide targets.
            Position = new Vector2(-400, 0);
            _sliderObject.MyObject.Position.X = 293;

            _atlasFrame = GameCore.GetSpriteAtlas("shop_panel_cargo");
            _atlasBackground = GameCore.GetSpriteAtlas("shop_panel_cargo_bgr");
            _atlasSortButtonHighlihgt = GameCore.GetSpriteAtlas("shop_sort_button_highlight");
            _sortButtonSpriteRenderer = GameCore.Allocator.GetSpriteRenderer(GameCore.GetSpriteAtlas("shop_sort_button"));
            // Plays the idle animation once without looping; Sort later switches it to the press
            // animation.
            _sortButtonSpriteRenderer.ChangeAnim("idle", 0.5f);
            _sortButtonSpriteRenderer.Animator.IsLooped = false;
        }

        public void SetCashEffect()
        {
            _cashTimer = 1;
        }

        public void ResetToDefault()
        {
            // Sets both offsets, so the view jumps to the top with no eased scroll and no wheel
            // spin afterwards.
            _scrollOffsetY = 0f;
            _targetScrollOffsetY = 0f;
            _wheelRotation = 0f;
            OldSlotIndexOnRight = 0;
        }

        public override void Show(float showDelay)
        {
            base.Show(showDelay);

            TargetPosition = new Vector2(0, 0);
        }

        public override void Hide()
        {
            base.Hide();

            TargetPosition = new Vector2(-400, 0);
        }

        public HeroItem GetSlotItem(int slotIndex)
        {
            // Callers treat a null result as an empty slot.
            return GameJnG.Cargo.GetItem(slotIndex);
        }

        public Vector2 GetSlotPosition(int index)
        {
            // The column is index % 3 and the row is index / 3. For example, index 7 is column 1,
            // row 2, so it sits at (34 + 83, 131 + 132 + _scrollOffsetY) relative to Position.
            return Position + new Vector2(34 + (index % 3) * 83, 131 + (index / 3) * SLOT_Y_DISTANCE + _scrollOffsetY);
        }

        public int GetSlotIndex(int indexX, int indexY)
        {
            // Row-major order: column 2 in row 4 gives 14.
            return indexY * 3 + indexX;
        }

        public int GetSlotIndex(HeroItem item)
        {
            // Searches the cargo's key/value pairs by reference, where the key is the slot index.
            // Returns -1 for null or for an item that is not in cargo.
            if (item == null) return -1;

            foreach (var pair in GameJnG.Cargo.Items)
            {
                if (pair.Value == item) return pair.Key;
            }

            return -1;
        }

        public int GetSlotRow(int index)
        {
            // Integer division truncates toward zero, so index -1 gives row 0.
            return index / 3;
        }

        public IntRange GetVisibleSlotRange()
        {
            IntRange range = new IntRange();
            // From is the first slot of the topmost row at or above the scroll position. For
            // example, offset -140 gives 140 / 66 = 2.12, truncated to row 2, so From = 6 and To =
            // 6 + 41 = 47.
            range.From = (int)(-_scrollOffsetY / SLOT_Y_DISTANCE) * 3;            
            // From + 41 is column 2 of the row 13 rows below From, so the range spans 14 whole
            // rows.
            range.To = range.From + MAX_VISIBLE_ROWS * 3 + 2;

            return range;
        }

        /// <summary>
        /// Try swap cargo item with favorite ship slot.
        /// </summary>
        /// <param name="slotIndex"></param>
        public void DoubleClickToSlot(int slotIndex)
        {
            // The item is read from CursorSlotIndex; slotIndex is used only to position the
            // refusal message.
            HeroItem slotItem = GetSlotItem(CursorSlotIndex);
            if (slotItem != null)
            {
                SelectItem(slotItem);

                // First tries a free ship slot. If none takes the item, an item with a shop action
                // runs it through PanelInfo; otherwise a red no-free-slot message and a denied
                // sound follow.
                if (_shopMenu.BigShipSlotSet.TryAddItemToFreeSlot(slotItem))
                {
                    // Cargo drops the item only after the ship slot has accepted it.
                    GameJnG.Cargo.RemoveItem(slotItem);
                    _shopMenu.CancelSelection();
                }
                else if (slotItem.Data.ShopAction != ItemShopActionEnum.None)
                {
                    _shopMenu.PanelInfo.DoItemAction(slotItem);
                }
                else
                {
                    _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_no_free_slot"), 
                        GetSlotPosition(slotIndex) + ShopMenu.SLOT_CENTER_OFFSET, Color.Red);
                    GameCore.PlaySound("menu_denied");
                }
            }
        }

        public void ClickToSlot(int cargoSlotIndex)
        {
            HeroItem slotItem = GetSlotItem(cargoSlotIndex);

            // Clicking an unselected item selects it. Clicking an empty slot or the already
            // selected item falls through to RightClickToSlot, which places the selection there or
            // deselects it.
            if (slotItem != null && slotItem != _shopMenu.SelectedItem)
            {
                SelectItem(slotItem);
            }
            else
            {
                RightClickToSlot(cargoSlotIndex);
            }
        }

        /// <summary>
        /// Place or swap items.
        /// </summary>
        /// <param name="cargoSlotIndex"></param>
        public void RightClickToSlot(int cargoSlotIndex)
        {
            HeroItem slotItem = GetSlotItem(cargoSlotIndex);
            // Set when a buy or swap completes; afterwards the selection is cleared and focus
            // returns to this panel.
            bool doneAction = false;

            if (_shopMenu.SelectedItem != null)
            {
                // A shop item can only go into an empty slot and must be affordable; otherwise a
                // red cursor message and a denied sound are shown.
                if (_shopMenu.SelectedItem.Place == ItemPlaceEnum.InShop)
                {

                    if (slotItem != null)
                    {
                        _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_full_slot"), GetSlotPosition(cargoSlotIndex) + ShopMenu.SLOT_CENTER_OFFSET, Color.Red);
                        GameCore.PlaySound("menu_denied");
                    }
                    else if (_shopMenu.SelectedItem.IsTooExpensive)
                    {
                        _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_too_expensive"), GetSlotPosition(cargoSlotIndex) + ShopMenu.SLOT_CENTER_OFFSET, Color.Red);
                        GameCore.PlaySound("menu_denied");
                    }
                    else
                    {
                        doneAction = true;
                        BuyItem(cargoSlotIndex, _shopMenu.SelectedItem);
                    }
                }
                else if (slotItem == _shopMenu.SelectedItem)
                {
                    _shopMenu.CancelSelection();
                    GameCore.PlaySound("menu_item_tv_hide");
                }
                else if (_shopMenu.SelectedItem.Place == ItemPlaceEnum.InHeroSlot)
                {
                    // A hero-slot item swaps with this cargo slot when the slot is empty or the
                    // hero slot's IsCompatible accepts the cargo item. Both items start their fly
                    // animations before SwapItemWithSlot changes the data.
                    if (slotItem == null || _shopMenu.SelectedItem.MySlot.IsCompatible(slotItem))
                    {
                        doneAction = true;
                        _shopMenu.ItemFlySet.StartToCargo(_shopMenu.SelectedItem, cargoSlotIndex);
                        if (slotItem != null)
                        {
                            _shopMenu.ItemFlySet.StartToHeroSlot(slotItem, _shopMenu.SelectedItem.MySlot.SlotType);
                        }
                        GameJnG.Cargo.SwapItemWithSlot(cargoSlotIndex, _shopMenu.MyHero.MyShip, _shopMenu.SelectedItem.MySlot.SlotType);
                    }
                    else
                    {
                        _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_incompatible_swap"),
                            GetSlotPosition(cargoSlotIndex) + ShopMenu.SLOT_CENTER_OFFSET, Color.Red);
                    }
                }
                else if (slotItem == null || _shopMenu.SelectedItem.Place != ItemPlaceEnum.InHeroSlot)
                {
                    doneAction = true;
                    _shopMenu.ItemFlySet.StartToCargo(_shopMenu.SelectedItem, cargoSlotIndex);
                    if (slotItem != null)
                    {
                        _shopMenu.ItemFlySet.StartToCargo(slotItem, _shopMenu.SelectedItem.CargoIndex);
                    }
                 
                    GameJnG.Cargo.SwapItems(cargoSlotIndex, _shopMenu.SelectedItem.CargoIndex);
                }
            }
            else
            {
                SelectItem(slotItem);
            }

            if (doneAction)
            {
                _shopMenu.CancelSelection();
                _shopMenu.ChangeFocus(this);
            }
        }

        // For special cases
        public void PlaceItem(int slotIndex, HeroItem item)
        {
            // Detaches the item from its current owner before storing it in cargo: shop items
            // leave the shop offer and hero-slot items clear their slot. Items in other places are
            // not detached.
            switch (item.Place)
            {
                case ItemPlaceEnum.InShop:
                    GameJnG.ShopOffer.RemoveItem(item);
                    break;
                case ItemPlaceEnum.InHeroSlot:
                    if (item != null) item.MySlot.SetItem(null);
                    break;
            }

            GameJnG.Cargo.SetItem(slotIndex, item);
        }

        public void BuyItem(int slotIndex, HeroItem shopItem, bool tryInstalToBigShip = false)
        {
            _shopMenu.CancelSelection();

            // A loadout item without a loadout gets a free one before purchase.
            if (shopItem.Data.ItemType == ItemTypeEnum.Loadout && shopItem.Loadout == null)
            {
                shopItem.CreateFreeLoadout();
            }

            // Main slot
            if (tryInstalToBigShip && shopItem != null && _shopMenu.BigShipSlotSet.TryAddItemToFreeSlot(shopItem))
            {
                _shopMenu.BuyItem(shopItem);
                GameJnG.ShopOffer.RemoveItem(shopItem);
                return;
            }

            // Cargo
            _shopMenu.ItemFlySet.StartToCargo(shopItem, slotIndex);
            _shopMenu.BuyItem(shopItem);
            PlaceItem(slotIndex, shopItem);
            ScrollToSlot(slotIndex);
        }

        public void SelectItem(HeroItem item)
        {
            // Clears any earlier selection, then selects the item, focuses this panel and shows
            // the item at the cursor. For an item not in cargo, GetSlotIndex gives -1, which is
            // below From; ScrollToSlotTop(-1) then targets row 0, so the grid scrolls to the top.
            _shopMenu.CancelSelection();
            _shopMenu.SetSelectedItem(item);
            _shopMenu.ChangeFocus(this);
            _shopMenu.SetCursorItem(item);      
            ScrollToSlot(GetSlotIndex(item));
        }
       

        public override void SetFocus(bool focus)
        {
            base.SetFocus(focus);
        }

        public void CancelSelection()
        {
        }

        private void ScrollToSlotTop(int index)
        {
            // Puts the slot's row at the top of the view; for example, index 10 is row 3, giving a
            // target of -198. A negative row gives a positive target, which UpdateScrolling clamps
            // to 0.
            _targetScrollOffsetY = -GetSlotRow(index) * SLOT_Y_DISTANCE;
        }

        public void ScrollToSlot(int index)
        {
            IntRange visibleRange = GetVisibleSlotRange();
            // Scrolls only when the slot lies beyond To - 6 or before From; slots in between leave
            // the target unchanged.
            if (index > visibleRange.To - 6)
            {
                // Aligns the slot's row as the 13th visible row, then moves 22 pixels further. For
                // example, at offset 0 To is 41, and index 45 (row 15) exceeds 35, so the target
                // becomes -(15 - 12) * 66 - 22 = -220.
                _targetScrollOffsetY = -(GetSlotRow(index) - MAX_VISIBLE_ROWS + 1) * SLOT_Y_DISTANCE - 22;
            }
            else if (index < visibleRange.From)
            {
                ScrollToSlotTop(index);
            }
        }

        public void SetCursorSlot(int index)
        {
            // The upper bound is the larger of two values: column 2 of the row after the last
            // occupied row, and To - 3. For example, last index 10 gives 10 + 5 - 1 = 14, while at
            // offset 0 To - 3 is 38, so the cursor may reach 38. The lower bound of 0 keeps Home
            // and Page Up from going negative.
            index = Utils.Clamp(index, 0, Math.Max(GameJnG.Cargo.GetLastIndex() + 5 - GameJnG.Cargo.GetLastIndex() % 3, GetVisibleSlotRange().To - 3));
            // The sound plays only when the index changes. The cursor item, scrolling and focus
            // are refreshed on every call, because mouse hover calls this each frame.
            if (CursorSlotIndex != index)
            {
                CursorSlotIndex = index;
                GameCore.PlaySound("menu_item_select");
            }        
            _shopMenu.SetCursorItem(GetSlotItem(CursorSlotIndex));
            // With a mouse, the view does not follow the cursor, so hovering never scrolls the
            // grid.
            if (GameCore.CurrentController != GameInput.ControllerTypeEnum.Mouse)
            {
                ScrollToSlot(CursorSlotIndex);
            }

            _shopMenu.IsCursorOnSlot = true;
            _shopMenu.ChangeFocus(this);
        }

        public void SetCursorSlotByY(float slotY, int column)
        {
            // Used when the cursor enters the grid from another panel or from the sort button. The
            // index defaults to To when no slot in the column matches.
            var visibleSlotRange = GetVisibleSlotRange();
            CursorSlotIndex = visibleSlotRange.To;
            UnselectSortButton();
            // (From + column) % 3 equals column because From is a multiple of 3, so the walk
            // starts at row 0 of that column. A slot past y = 950 stops the walk and takes the
            // slot one row up; otherwise the first slot whose Y reaches slotY is taken.
            for (int i = (visibleSlotRange.From + column) % 3; i <= visibleSlotRange.To; i += 3)
            {
                Vector2 slotPos = GetSlotPosition(i);
                if (slotPos.Y > 950)
                {
                    CursorSlotIndex = i - 3;
                    break;
                }
                else if (slotPos.Y >= slotY)
                {
                    CursorSlotIndex = i;
                    break;
                }
            }

            GameCore.PlaySound("menu_item_select");
            _shopMenu.SetCursorItem(GetSlotItem(CursorSlotIndex));
            _shopMenu.ChangeFocus(this);
        }

        public void SetVisibleCursorSlot(int row, int column)
        {
            IntRange visibleSlotRange = GetVisibleSlotRange();
            // Counts from the first visible row without clamping; for example, From 6 with row 2
            // and column 1 gives 13.
            CursorSlotIndex = visibleSlotRange.From + row * 3 + column;
            _shopMenu.SetCursorItem(GetSlotItem(CursorSlotIndex));
            _shopMenu.ChangeFocus(this);
            GameCore.PlaySound("menu_item_select");
        }

        public override void CancelCursorSelection()
        {
            base.CancelCursorSelection();
            // -1 disables the slot actions in Update and the cursor highlight in Draw.
            CursorSlotIndex = -1;
        }

        private void ParseInput()
        {
            // While a popup is open nothing reacts, not even the wheel or Ctrl+S.
            if (_shopMenu.IsAnyPopupMenuVisible)
            {
                return;
            }

            // Ctrl+S sorts even when the panel has no focus.
            if (GameInput.ControlDown && GameInput.SystemKeyPressed(Keys.S))
            {
                Sort();
            }

            // The wheel scrolls whenever the cursor is over the 360-pixel-wide panel, with or
            // without focus.
            if (_shopMenu.Cursor.Position.X >= Position.X && _shopMenu.Cursor.Position.X <= Position.X + 360)
            {
                if (GameInput.GetMouseWheelDelta() > 0)
                {
                    // Snaps the target to a whole row, then moves one row. For example, target
                    // -150 gives (int)(-2.27) = -2, so scrolling up gives -132 + 66 = -66 and
                    // scrolling down gives -132 - 66 = -198.
                    _targetScrollOffsetY = (int)(_targetScrollOffsetY / SLOT_Y_DISTANCE) * SLOT_Y_DISTANCE + SLOT_Y_DISTANCE;
                }
                else if (GameInput.GetMouseWheelDelta() < 0)
                {
                    _targetScrollOffsetY = (int)(_targetScrollOffsetY / SLOT_Y_DISTANCE) * SLOT_Y_DISTANCE - SLOT_Y_DISTANCE;
                }
            }

            // Keyboard navigation needs focus and is ignored while the slider is dragged.
            if (!HasFocus || _isSliderDragged)
            {
                return;
            }
            // Ctrl+Right jumps to the big ship's front gun slot; Ctrl+Left jumps to the shop panel
            // at this slot's height.
            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRightWithControl, true))
            {
                UnselectSortButton();
                _shopMenu.CancelCursorSelection();
                _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.front_gun);
                return;
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeftWithControl, true))
            {
                UnselectSortButton();
                // The slot position is read before CancelCursorSelection sets the index to -1.
                _shopMenu.PanelShop.SetCursorSlotByY(GetSlotPosition(CursorSlotIndex).Y - 36f);
                CancelCursorSelection();
                return;
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp, true))
            {
                // From the sort button, Up goes to the first top button; in the grid, Up moves one
                // row and stops at row 0.
                if (IsSortButtonSelected)
                {
                    _shopMenu.SelectTopButton(0);
                    return;
                }
                else if (CursorSlotIndex >= 3)
                {
                    SetCursorSlot(CursorSlotIndex - 3);
                }
                return;
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown, true))
            {
                // From the sort button, Down goes to the rear gun slot. In the grid, Down moves a
                // row while the cursor is at or above the last occupied row or above row 12, and
                // SetCursorSlot clamps the result.
                if (IsSortButtonSelected)
                {
                    _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.rear_gun);
                    return;
                }
                else if (GetSlotRow(CursorSlotIndex) <= GetSlotRow(GameJnG.Cargo.GetLastIndex()) || GetSlotRow(CursorSlotIndex) < MAX_VISIBLE_ROWS - 1)
                {
                    SetCursorSlot(CursorSlotIndex + 3);
                    return;
                }
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.PageUp, true) || _shopMenu.KeyPressed(ShopMenuKeys.MoveUpWithControl, true))
            {
                if (CursorSlotIndex >= 0)
                {
                    // Moves the cursor and the view up 12 rows. ScrollToSlotTop runs after
                    // SetCursorSlot and overrides any target that SetCursorSlot's own ScrollToSlot
                    // set; a negative top row is clamped to 0 later.
                    IntRange rangeVisibl = GetVisibleSlotRange();
                    SetCursorSlot(CursorSlotIndex - MAX_VISIBLE_ROWS * 3 + 3);
                    ScrollToSlotTop(rangeVisibl.From - MAX_VISIBLE_ROWS * 3 + 3);
                }
                return;
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.PageDown, true) || _shopMenu.KeyPressed(ShopMenuKeys.MoveDownWithControl, true))
            {
                // The same 12-row jump downward; SetCursorSlot caps the cursor, and
                // UpdateScrolling clamps the new view top against GetMaxScrollOffsetY.
                IntRange rangeVisibl = GetVisibleSlotRange();
                SetCursorSlot(CursorSlotIndex + MAX_VISIBLE_ROWS * 3 - 3);
                ScrollToSlotTop(rangeVisibl.From + MAX_VISIBLE_ROWS * 3 - 3);
                return;
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.Home, true))
            {
                SetCursorSlot(0);
                return;
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.End, true))
            {
                SetCursorSlot(GameJnG.Cargo.GetLastIndex());
                return;
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight, true))
            {
                // From the sort button, Right goes to the first top button. From column 2, Right
                // leaves the grid: to the sort button if the slot is above y = 300, otherwise to
                // the rear gun slot.
                if (IsSortButtonSelected)
                {
                    _shopMenu.SelectTopButton(0);
                    return;
                }
                else if (CursorSlotIndex % 3 < 2)
                {
                    SetCursorSlot(CursorSlotIndex + 1);
                    return;
                }
                else
                {
                    var slotPosY = GetSlotPosition(CursorSlotIndex).Y;
                    _shopMenu.CancelCursorSelection();
                    if (slotPosY < 300)
                    {
                        SelectSortButton();
                    }
                    else
                    {
                        _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.rear_gun);
                    }
                    return;
                }
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, true))
            {
                if (IsSortButtonSelected)
                {
                    // Left from the sort button returns to column 2 of the grid at the button's
                    // height.
                    SetCursorSlotByY(_sortButtonPosition.Y - 36f, 2);
                    return;
                }
                else if (CursorSlotIndex % 3 > 0)
                {
                    SetCursorSlot(CursorSlotIndex - 1);
                    return;
                }
                else
                {
                    var visibleSlotRange = GetVisibleSlotRange();
                    _shopMenu.PanelShop.SetCursorSlotByY(GetSlotPosition(CursorSlotIndex).Y - 36f);
                    CancelCursorSelection();
                    return;
                }
            }
        }

        public float GetMaxScrollOffsetY()
        {
            // The limit is the last occupied row minus 11, with a minimum of one row, plus 87
            // pixels. For example, last index 50 is row 16, and 16 - 11 = 5 gives 5 * 66 + 87 =
            // 417; any last index below 36 gives 66 + 87 = 153.
            int maxRow = GameJnG.Cargo.GetLastIndex() / 3 - MAX_VISIBLE_ROWS + 2;
            if (maxRow < 1) maxRow = 1;
            return SLOT_Y_DISTANCE * maxRow + 87;
        }

        public Vector2 GetCursorSlotPosition()
        {
            return GetSlotPosition(CursorSlotIndex);
        }

        public void UpdateSlider(float elapsedTime)
        {
            IntRange visibleSlotRange = GetVisibleSlotRange();

            // The handle's Y runs from 168 down to 168 + 742 as the offset goes from 0 to -max.
            float _sliderEmptyHeight = 742;
            float _sliderTop = 168;
            float maxScrollOffsetY = GetMaxScrollOffsetY();

            // The handle's hit box is 22 x 100 around its world position. Pressing inside it
            // starts a drag that keeps the grab offset, so the handle does not jump under the
            // cursor.
            if (!_shopMenu.IsAnyPopupMenuVisible &&
                _shopMenu.Cursor.IsInRect(_sliderObject.MyObject.WorldPosition.X - 11, _sliderObject.MyObject.WorldPosition.Y - 50, 22, 100))
            {
                _isSliderUnderCursor = true;
                _isSliderBarUnderCursor = true;

                if (GameInput.MousePressed(GameInput.MouseButton.Left))
                {
                    _isSliderDragged = true;
                    _currsorSliderOffset = _shopMenu.Cursor.Position.Y - _sliderObject.MyObject.WorldPosition.Y;
                }
            }
            else
            {
                _isSliderUnderCursor = false;
                // Away from the handle, the 20 x 836 bar area still counts as under the cursor.
                if (_shopMenu.Cursor.IsInRect(WorldPosition.X + 287, WorldPosition.Y + 128, 20, 836))
                {
                    _isSliderBarUnderCursor = true;
                }
                else
                {
                    _isSliderBarUnderCursor = false;
                }
            }

            if (!_shopMenu.IsAnyPopupMenuVisible && GameInput.MouseDown(GameInput.MouseButton.Left))
            {
                // Holding the mouse on the bar starts a drag with a zero grab offset, so the
                // handle follows the cursor's Y directly.
                if (_isSliderBarUnderCursor && !_isSliderDragged)
                {
                    _isSliderDragged = true;
                    _currsorSliderOffset = 0;
                }

                if (_isSliderDragged)
                {
                    // Maps the cursor's Y linearly onto the scroll range; for example, a cursor at
                    // 168 + 371 with no grab offset gives -0.5 * max. UpdateScrolling clamps
                    // values beyond the range.
                    _targetScrollOffsetY = -((_shopMenu.Cursor.Position.Y - _sliderTop - _currsorSliderOffset) / _sliderEmptyHeight) * maxScrollOffsetY;
                }
            }
            else
            {
                _isSliderDragged = false;
            }

            // The slider light is told whether the view is still moving toward its target.
            UpdateSliderLight(elapsedTime, _scrollOffsetY != _targetScrollOffsetY);

            // Past the limit, the handle is pinned to the bottom of the track.
            if (_scrollOffsetY < -maxScrollOffsetY)
            {
                _sliderObject.MyObject.Position.Y = _sliderTop + _sliderEmptyHeight;
            }
            else
            {
                _sliderObject.MyObject.Position.Y = _sliderTop - (float)_scrollOffsetY / maxScrollOffsetY * _sliderEmptyHeight;
            }
            _sliderObject.MyObject.Update(elapsedTime);

            // Sets the cursor type, and the hint text when hovering, for the slider.
            if (_isSliderDragged)
            {
                _shopMenu.CursorType = CursorTypeEnum.Selected;
            }
            else if (_isSliderUnderCursor || _isSliderBarUnderCursor)
            {
                _shopMenu.CursorType = CursorTypeEnum.Select;
                _shopMenu.SetHintText("hint_scroll_cargo");
            }
        }

        public void UpdateScrolling(float elapsedTime)
        {
            float maxScrollOffsetY = GetMaxScrollOffsetY();

            // Keeps the target inside [-max, 0], wherever it was set from.
            if (_targetScrollOffsetY > 0)
            {
                _targetScrollOffsetY = 0;
            }
            else if (_targetScrollOffsetY < -maxScrollOffsetY)
            {
                _targetScrollOffsetY = -maxScrollOffsetY;
            }

            // Speed is eight times the remaining distance per second; for example, 132 pixels left
            // gives 1056 per second.
            float delta = (_scrollOffsetY - _targetScrollOffsetY) * 8;

            if (_isSliderDragged)
            {
                // Dragging multiplies the speed by ten, so the grid keeps up with the handle.
                delta *= 10;
            }

            // The wheel angle follows the signed speed, so the wheels turn one way when scrolling
            // down and the other way when scrolling up.
            _wheelRotation += delta / 50 * elapsedTime;

            delta = Math.Abs(delta);
            // A floor of 100 per second lets the last few pixels finish instead of the step
            // shrinking toward zero.
            if (delta < 100) delta = 100;

            Utils.ChangeValueToTarget(ref _scrollOffsetY, _targetScrollOffsetY, delta * elapsedTime);
        }

        public void SelectSortButton()
        {
            // On the first call only, takes the cursor off the slot grid, plays the sound and
            // focuses this panel.
            if (!IsSortButtonSelected)
            {
                CancelCursorSelection();
                IsSortButtonSelected = true;
                GameCore.PlaySound("menu_item_select");
                _shopMenu.ChangeFocus(this);
            }
        }

        public void UnselectSortButton()
        {
            IsSortButtonSelected = false;
        }

        private void UpdateSortButton(float elapsedTime)
        {
            // The button moves with the panel. With a mouse, its selection follows hovering over a
            // 64 x 64 box around it.
            _sortButtonPosition = Position + new Vector2(342, 158);

            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
            {
                if (_shopMenu.Cursor.IsInRect(_sortButtonPosition.X - 32, _sortButtonPosition.Y - 32, 64, 64))
                {
                    SelectSortButton();
                }
                else
                {
                    IsSortButtonSelected = false;
                }
            }

            if (IsSortButtonSelected)
            {
                // The highlight alpha fades at 1200 per second, about 0.21 seconds for the full 0
                // to 255 range.
                Utils.ChangeValueToTarget(ref _sortButtonAlpha, 255, 1200 * elapsedTime);
                _shopMenu.SetHintText("hint_sort_cargo");
                _shopMenu.CursorType = CursorTypeEnum.Select;

                // Select sorts while the button holds the cursor.
                if (_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.Select))
                {
                    Sort();
                }
            }
            else
            {
                Utils.ChangeValueToTarget(ref _sortButtonAlpha, 0, 1200 * elapsedTime);
            }

            _sortButtonSpriteRenderer.Update(elapsedTime);
        }

        void Sort()
        {
            // ScrollToSlot(0) moves the view only when slot 0 is above the visible range, that is,
            // when the grid is scrolled down.
            GameJnG.Cargo.Sort();
            _sortButtonSpriteRenderer.ChangeAnim("shop_sort_button_press", 0.25f);
            ScrollToSlot(0);
        }

        public override void Update(float elapsedTime)
        {
            // A hidden panel skips updating; in every other state, base.Update runs first.
            if (State == ShopMenuState.Hidden) return;
            base.Update(elapsedTime);

            if (!IsSelectAvailable) return;

            // ParseInput sees the drag state left by the previous frame's UpdateSlider, and input
            // may change the scroll target before UpdateScrolling eases toward it.
            UpdateSortButton(elapsedTime);

            ParseInput();
            Utils.ChangeValueToTarget(ref _cashTimer, 0, 5 * elapsedTime);
            UpdateScrolling(elapsedTime);

            UpdateSlider(elapsedTime);

            // Update hover
            bool isSlotHovered = false;

            // Mouse hover picks the first visible slot whose 85 x 66 box contains the cursor. This
            // happens only inside the grid area and while neither the slider nor a popup is
            // engaged.
            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse 
                && !_isSliderDragged 
                && !_isSliderUnderCursor 
                && !_shopMenu.IsAnyPopupMenuVisible 
                && !_isSliderBarUnderCursor 
                && _shopMenu.Cursor.IsInRect(Position.X + 30, Position.Y + 115, 280, 852)
                )
            {
                IntRange visibleSlotRange = GetVisibleSlotRange();
                for (int i = visibleSlotRange.From; i <= visibleSlotRange.To; i++)
                {
                    Vector2 slotPos = GetSlotPosition(i);
                    if (_shopMenu.Cursor.IsInRect(slotPos.X - 3, slotPos.Y - 1, 85, SLOT_Y_DISTANCE))
                    {
                        SetCursorSlot(i);
                        isSlotHovered = true;
                        break;
                    }
                }
            }

            // With a mouse, leaving the slots clears the cursor unless _shopMenu.CursorItem is
            // set.
            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse && !isSlotHovered && _shopMenu.CursorItem == null)
            {
                CursorSlotIndex = -1;
            }

            // Input
            if (!_isSliderDragged && HasFocus && CursorSlotIndex >= 0 && !_shopMenu.IsAnyPopupMenuVisible)
            {
                if (_shopMenu.KeyPressed(ShopMenuKeys.ActionWithControl, true))
                {
                    HeroItem item = GetSlotItem(CursorSlotIndex);
                    _shopMenu.SellItem(item);
                    return;
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.ActionWithShift, true))
                {
                    DoubleClickToSlot(CursorSlotIndex);
                    return;
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.Action, true))
                {
                    RightClickToSlot(CursorSlotIndex);
                    return;
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.Select, true))
                {
                    // A double click counts only when nothing is selected or when this slot's item
                    // is selected; otherwise it is handled as a single click.
                    if (GameInput.DoubleClick && (_shopMenu.SelectedItem == null || _shopMenu.SelectedItem == GetSlotItem(CursorSlotIndex)))
                    {
                        DoubleClickToSlot(CursorSlotIndex);
                    }
                    else
                    {
                        ClickToSlot(CursorSlotIndex);
                    }
                    return;
                }
            }
        }

        void DrawWheels()
        {
            // The two wheels sit at fixed offsets from the panel. The second one, 3 pixels right
            // and 59 lower, turns 1.5 times as fast in the opposite direction.
            Transformation wheelTransform = new Transformation(this);
            wheelTransform.Position.X += 332;
            wheelTransform.Position.Y += 333;
            wheelTransform.Rotation = _wheelRotation;
            _shopMenu.AtlasWheel.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, wheelTransform, BlendModeEnum.Normal);

            wheelTransform.Position.X += 3;
            wheelTransform.Position.Y += 59;
            wheelTransform.Rotation = -_wheelRotation * 1.5f; 
            _shopMenu.AtlasWheel.DrawFrame(_shopMenu.SpriteBatchLight, 1, Color.White, wheelTransform, BlendModeEnum.Normal);
        }

        private void DrawSortButton()
        {
            Transformation t = Transformation.CreateByPosition(_sortButtonPosition);
           
            _sortButtonSpriteRenderer.Draw(t, _shopMenu.SpriteBatchLight, BlendModeEnum.Normal);

            // The additive highlight is drawn only while its alpha is above 0.
            if (_sortButtonAlpha > 0)
            {
                _atlasSortButtonHighlihgt.DrawFrame(_shopMenu.SpriteBatchLight, 0, new Color(255, 255, 255, (int)_sortButtonAlpha), t, BlendModeEnum.Additive);
            }
        }


        public override void Draw()
        {
            if (State == ShopMenuState.Hidden) return;

            _shopMenu.SpriteBatchBegin(true);

            // Background
            _spriteRenderer.SetAtlas(_atlasBackground);
            _spriteRenderer.Frame = 0;
            _spriteRenderer.Draw(this, _shopMenu.SpriteBatchLight, BlendModeEnum.Normal);

            // Slots
            IntRange visibleSlotRange = GetVisibleSlotRange();
            // Draws from one row above the visible range through two rows below To, since To + 6
            // is column 2 two rows further.
            visibleSlotRange.From = Math.Max(0, visibleSlotRange.From - 3);
            for (int i = visibleSlotRange.From; i < visibleSlotRange.To + 7; i++)
            {
                Transformation slotTransform = Transformation.CreateByPosition(GetSlotPosition(i));
                HeroItem item = GetSlotItem(i);

                _shopMenu.DrawSlot(_shopMenu.AtlasSlot, slotTransform, item);
                // Selection and cursor highlights appear only in the Visible state.
                if (State == ShopMenuState.Visible)
                {
                    if (_shopMenu.SelectedItem != null &&
                        _shopMenu.SelectedItem.Place == ItemPlaceEnum.InCargo &&
                        i == _shopMenu.SelectedItem.CargoIndex)
                    {
                        _shopMenu.AtlasSlot.DrawFrame(_shopMenu.SpriteBatchLight, 2, _shopMenu.GetSlotSelectedColor(), slotTransform, BlendModeEnum.Additive);
                    }

                    if (i == CursorSlotIndex)
                    {
                        _shopMenu.AtlasSlot.DrawFrame(_shopMenu.SpriteBatchLight, 1, _shopMenu.GetSlotCursorColor(), slotTransform, BlendModeEnum.Additive);
                    }
                }
            }

            // Loadout
            foreach(var h in GameJnG.HeroList)
            {
                if (!h.IsLoadoutSwapperEnabled)
                    continue;
                var loadoutCargo = GameJnG.Cargo.GetFirstLoadoutItem(h);
                if (loadoutCargo != null)
                {
                    var transform = Transformation.CreateByPosition(GetSlotPosition(GetSlotIndex(loadoutCargo)));
                    transform.Position.X += 40;
                    transform.Position.Y += 25;
                    _shopMenu.AtlasLoadout.DrawFrame(_shopMenu.SpriteBatchLight, 1 + h.PlayerNumber, new Color(255, 255, 255, (int)Color.A), transform, BlendModeEnum.Normal);
                }
            }

            _spriteRenderer.SetAtlas(_atlasFrame);
            // Frame layers 0 to 4 are drawn over the slots. The wheels are drawn right after layer
            // 0, so later layers cover them.
            for (int i = 0; i <= 4; i++)
            {
                _spriteRenderer.Frame = i;
                _spriteRenderer.Draw(this, _shopMenu.SpriteBatchLight, BlendModeEnum.Normal);

                if (i == 0)
                {
                    DrawWheels();
                }
            }

            Transformation panelNameTransform = new Transformation(this);
            panelNameTransform.Position += new Vector2(158, 111);
            _shopMenu.AtlasPanelLabel.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, panelNameTransform, BlendModeEnum.Default);
            GameCore.FontNoBorder.Write(_shopMenu.SpriteBatchLight, TextBundle.GetText("shop_panel_label_cargo"), panelNameTransform.Position.X, panelNameTransform.Position.Y - 8.5f * Options.FontScale, ShopMenu.FONT_SCALE_LABEL_SMALL, new Color(45, 30, 20, 220), TextAlign.Center, 130, 1, -1, BlendModeEnum.Normal);

            // The cash label keeps the same x but uses a fixed y of 976.
            panelNameTransform.Position.Y = 976;
            _shopMenu.AtlasPanelLabel.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, panelNameTransform, BlendModeEnum.Default);
            GameCore.FontNoBorder.Write(_shopMenu.SpriteBatchLight, TextBundle.GetText("shop_panel_label_cash"), panelNameTransform.Position.X, panelNameTransform.Position.Y - 8.5f * Options.FontScale, ShopMenu.FONT_SCALE_LABEL_SMALL, new Color(45, 30, 20, 220), TextAlign.Center, 130, 1, -1, BlendModeEnum.Normal);

            DrawSortButton();

            // Draw slider shadow
            Transformation sliderShadowTransform = Transformation.CreateByPosition(Position + new Vector2(288, 122));
            _atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 6, new Color(255, 255, 255, (int)_currSliderBarLightAlpha), sliderShadowTransform, BlendModeEnum.Normal);
            _sliderObject.Draw();
            string cash = "✐ "+Utils.FormatMoney(GameJnG.Cash);
            // While _cashTimer runs, the text rises by 4 * timer, grows by (0.1, 0.3) * timer, and
            // fades from white to yellow. For example, at 0.5 it is 2 pixels higher, scaled by
            // +0.05 and +0.15, with a blue value of 127.
            if (_cashTimer > 0)
            {
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, cash, Position.X + 159, Position.Y + 995 - 4 * _cashTimer, ShopMenu.FONT_SCALE_CASH + new Vector2(0.1f * _cashTimer, 0.3f * _cashTimer), new Color(255, 255, (int)(255 * _cashTimer)), TextAlign.Center);
            }
            else
            {
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, cash, Position.X + 159, Position.Y + 995, ShopMenu.FONT_SCALE_CASH, new Color(255, 255, 0), TextAlign.Center);
            }

            _shopMenu.SpriteBatchEnd(true);
        }
    }
}
