/*
 * Base class for screens shown inside the panel; subclasses override SetTexts, RegisterEvents,
 * Update, Draw and OnMenuItemClick. It supports a vertical text menu whose items sit 30 px apart,
 * starting at _menuOffsetY below the panel position. UpdateMouseInMenu maps the cursor to an item,
 * plays a sound when the selection changes and calls OnMenuItemClick on a left click.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SyreVel.Menu.Atarix
{
    public class AtarixContent
    {
        public enum AtarixContentStateEnum
        {
            Hidden,
            Hidding,
            Showing,
            Visible
        }

        public AtarixContentStateEnum State;

        protected Atarix _atarix;
        protected ShopMenu _shopMenu;
        protected Font.BMFont.BMFont _font;

        protected List<string> _menuItemList;
        protected int _selectedMenuItemIndex;
        protected int _menuOffsetY;

        public AtarixContent(Atarix atarix, ShopMenu shopMenu)
        {
            _atarix = atarix;
            _shopMenu = shopMenu;
            _font = GameCore.GetBMFont("level_font", true);
        }

        /// <summary>
        /// Resets the selection on every call, even when already visible. State changes only from
        /// Hidden or Hidding, and nothing in this class moves Showing on to Visible.
        /// </summary>
        public virtual void Show()
        {
            _selectedMenuItemIndex = 0;

            if (State == AtarixContentStateEnum.Hidden || State == AtarixContentStateEnum.Hidding)
            {
                State = AtarixContentStateEnum.Showing;
            }
        }

        public virtual void SetTexts()
        {
        }

        public virtual void RegisterEvents()
        {
        }

        public virtual void Update(float elapsedTime)
        {

        }

        public virtual void Draw()
        {

        }

        /// <summary>
        /// Example: item 2 with _menuOffsetY 100 and panel Y 440 lands at Y = 440 + 100 + 60 = 600.
        /// </summary>
        protected Vector2 GetMenuItemPosition(int number)
        {
            return new Vector2(_atarix.Position.X, _atarix.Position.Y + _menuOffsetY + number * 30);
        }

        protected virtual void OnMenuItemClick(int menuItem)
        {

        }

        /// <summary>
        /// _menuItemList has to be set before this runs. Each item's hit box is 400 × 40, centred
        /// horizontally on the item and reaching 20 px above and below its Y. Only the first item
        /// under the cursor counts, and a click returns right after OnMenuItemClick.
        /// </summary>
        protected virtual void UpdateMouseInMenu()
        {
            if(_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
            {
                for (int i = 0; i < _menuItemList.Count; i++)
                {
                    Vector2 itemPosition = GetMenuItemPosition(i);

                    itemPosition.X -= 200;
                    itemPosition.Y -= 20;

                    if (_shopMenu.Cursor.IsInRect(itemPosition, 400, 40))
                    {
                        if (_selectedMenuItemIndex != i)
                        {
                            GameCore.PlaySound("atarix_menu");
                            _selectedMenuItemIndex = i;
                        }

                        _shopMenu.CursorType = CursorTypeEnum.Select;

                        if (GameInput.MousePressed(GameInput.MouseButton.Left))
                        {
                            OnMenuItemClick(i);

                            return;
                        }

                        break;
                    }
                }
            }
        }
    }
}
