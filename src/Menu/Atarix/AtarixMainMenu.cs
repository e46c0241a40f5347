/*
 * Drives the Atarix main menu: three entries labelled from the text bundle, a header frame, a
 * divider frame and a line of text at the bottom. The up and down buttons move the shared
 * selection index and wrap around. The action button passes the selected index to OnMenuItemClick,
 * and that call opens the Tetrix content only for the first entry. The item list, selection index,
 * offset and font come from the AtarixContent base. RegisterEvents wires this class's handlers to
 * the device's buttons.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace SyreVel.Menu.Atarix
{
    public class AtarixMainMenu : AtarixContent
    {
        private SpriteAtlas _atlas;

        public AtarixMainMenu(Atarix atarix, ShopMenu shopMenu) : base(atarix, shopMenu)
        {
            _atlas = GameCore.GetSpriteAtlas("atarix_main_menu");

            // Three placeholder labels fix the entry count. SetTexts later overwrites them by
            // index, so it must run before the real labels appear.
            _menuItemList = new List<string> { };
            for (int i = 0; i < 3; i++)
                _menuItemList.Add("---");
            _menuOffsetY = -10;
        }

        public override void RegisterEvents()
        {
            _atarix.OnUpButtonClick += OnUpButtonClick;
            _atarix.OnDownButtonClick += OnDownButtonClick;
            _atarix.OnActionButtonClick += OnActionButtonClick;
        }

        private void OnUpButtonClick()
        {
            // Moving up from the first entry wraps to the last. With three items, index 0 becomes
            // 2.
            if (_selectedMenuItemIndex > 0)
                _selectedMenuItemIndex--;
            else
                _selectedMenuItemIndex = _menuItemList.Count - 1;

            GameCore.PlaySound("atarix_menu");
        }

        private void OnDownButtonClick()
        {
            // Moving down from the last entry wraps to the first. With three items, index 2
            // becomes 0.
            if (_selectedMenuItemIndex < _menuItemList.Count - 1)
                _selectedMenuItemIndex++;
            else
                _selectedMenuItemIndex = 0;
            GameCore.PlaySound("atarix_menu");
        }

        protected override void OnMenuItemClick(int menuItem)
        {
            // Only entry 0 switches content; entries 1 and 2 do nothing when clicked.
            if (menuItem == 0)
                _atarix.SetContent(_atarix.ContentTetrix);
        }

        private void OnActionButtonClick()
        {
            OnMenuItemClick(_selectedMenuItemIndex);
        }

        public override void SetTexts()
        {
            for (int i = 0; i < _menuItemList.Count; i++)
                _menuItemList[i] = TextBundle.GetText(String.Format("atarix_main_menu_item_{0}", i));
        }

        public override void Show()
        {
            State = AtarixContentStateEnum.Visible;
            GameCore.PlaySound("atarix_show");
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            UpdateMouseInMenu();
        }

        public override void Draw()
        {
            base.Draw();

            var trans = new Transformation(_atarix);
            // The header frame sits 160 units above the position taken from the Atarix
            // transformation.
            trans.Position.Y -= 160;
            _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, _atarix.Color, trans);

            for (int i = 0; i < _menuItemList.Count; i++)
            {
                trans.Position = GetMenuItemPosition(i);
                trans.Scale = new Vector2(1.5f, 1.6f);
                // The selected entry gets a green bar with black text on top, and other entries
                // get green text only. The bar keeps the device colour's alpha so it fades along
                // with the device.
                if (i == _selectedMenuItemIndex)
                {
                    _atarix.Atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, new Color(0, 200, 0, (int)_atarix.Color.A), trans);
                    _font.Write(_shopMenu.SpriteBatchNoLight, _menuItemList[i], trans.Position.X, trans.Position.Y - 9, Atarix.FONT_SCALE_DEFAULT, new Color(0, 0, 0), TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
                }
                else
                    _font.Write(_shopMenu.SpriteBatchNoLight, _menuItemList[i], trans.Position.X, trans.Position.Y - 9, Atarix.FONT_SCALE_DEFAULT, new Color(0, 180, 0), TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
            }

            // Scale is reset because the loop left it at the menu-item scale of 1.5 by 1.6.
            trans.Scale = Vector2.One;
            trans.Position.Y = _atarix.Position.Y + 135;
            _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, _atarix.Color, trans);

            _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("atarix_main_menu_bottom_text"), _atarix.Position.X, _atarix.Position.Y + 175, new Vector2(0.6f, 0.55f), new Color(0, 180, 0), TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
        }
    }
}
