/*
 * Runs a snake-style minigame on the Atarix screen that decides whether the cargo item shown in
 * the shop's info panel is unlocked or turned into crate debris. Show builds the snake, places
 * five points and opens a three-entry menu: manual play, auto-hack using a stored chance, or
 * leave. SetState is the one switch between Menu, Play, AutoHacking, Fail and Win, and it applies
 * each state's side effects on entry. Update runs the timer, snake or auto-hack tick for the
 * current state. Draw layers the board, points, timer, diodes and a result overlay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using SyreVel.JnG;

namespace SyreVel.Menu.Atarix
{
    public class AtarixTron : AtarixContent
    {
        public enum TronStateEnum { Menu, Play, Fail, Win, AutoHacking }
        /// <summary>
        /// Board size in cells. CheckPosition treats anything outside 0..GAME_W-1 by 0..GAME_H-1 as
        /// wall.
        /// </summary>
        public static int GAME_W = 38;
        public static int GAME_H = 18;
        public TronStateEnum TronState;
        private List<TronRect> _pointList;
        private TronSnake _snake;
        /// <summary>
        /// SpriteBatch is reassigned at the start of every Draw. GamePosition is recomputed in
        /// every Update as the board's top-left corner.
        /// </summary>
        internal SpriteBatch SpriteBatch;
        internal Vector2 GamePosition;
        internal SpriteAtlas Atlas;
        /// <summary>
        /// Item data for the debris crate that replaces the cargo item on Fail.
        /// </summary>
        private HeroItemData _crateDebrisData;
        /// <summary>
        /// Counts down to 0 in Play and AutoHacking. After an auto-hack ends it is parked at 999,
        /// so no further tick fires and Draw skips the snake and timer.
        /// </summary>
        private float _hackTimer;
        private float _maxHackTime;
        /// <summary>
        /// Rolled once when auto-hacking starts, and it decides whether the run clears all points
        /// or fails with two left.
        /// </summary>
        private bool _autohackWin;

        public AtarixTron(Atarix atarix, ShopMenu shopMenu) : base(atarix, shopMenu)
        {
            _snake = new TronSnake(this);
            Atlas = GameCore.GetSpriteAtlas("atarix_tron");
            _crateDebrisData = GameCore.GetHeroItemData("other/crate_debris");
            _menuItemList = new List<string> { };
            _menuOffsetY = 132;

            for (int i = 0; i < 3; i++)
                _menuItemList.Add("---");
        }

        public override void RegisterEvents()
        {
            _atarix.OnUpButtonClick += OnUpButtonClick;
            _atarix.OnDownButtonClick += OnDownButtonClick;
            _atarix.OnLeftButtonClick += OnLeftButtonClick;
            _atarix.OnRightButtonClick += OnRightButtonClick;
            _atarix.OnActionButtonClick += OnActionButtonClick;
            _atarix.OnOffButtonClick += OnOffButtonClick;
        }

        /// <summary>
        /// The branch reads _selectedMenuItemIndex, not menuItem. Entry 1 starts auto-hacking,
        /// entry 2 behaves like the off button (hiding the device from Menu), and any other index
        /// starts Play.
        /// </summary>
        protected override void OnMenuItemClick(int menuItem)
        {
            base.OnMenuItemClick(menuItem);

            if (_selectedMenuItemIndex == 1)
                SetState(TronStateEnum.AutoHacking);
            else if (_selectedMenuItemIndex == 2)
                OnOffButtonClick();
            else
                SetState(TronStateEnum.Play);
        }

        private void OnActionButtonClick()
        {
            // Action confirms in Menu and dismisses a result screen. During Play or AutoHacking it
            // does nothing.
            if (TronState == TronStateEnum.Menu)
                OnMenuItemClick(_selectedMenuItemIndex);
            else if (TronState == TronStateEnum.Fail || TronState == TronStateEnum.Win)
                OnOffButtonClick();
        }

        private void OnOffButtonClick()
        {
            // Off during Play gives up, and the Fail state replaces the item with debris. During
            // AutoHacking it is ignored so the rolled outcome plays out. In Menu, Fail or Win it
            // hides the device.
            if (TronState == TronStateEnum.Play)
                SetState(TronStateEnum.Fail);
            else if (TronState != TronStateEnum.AutoHacking)
                _atarix.Hide();
        }

        private void OnUpButtonClick()
        {
            if (TronState == TronStateEnum.Menu)
            {
                if (_selectedMenuItemIndex > 0)
                    _selectedMenuItemIndex--;
                else
                    _selectedMenuItemIndex = _menuItemList.Count - 1;

                GameCore.PlaySound("atarix_menu");
            }
        }

        private void OnRightButtonClick()
        {
        }

        private void OnDownButtonClick()
        {
            if (TronState == TronStateEnum.Menu)
            {
                if (_selectedMenuItemIndex < _menuItemList.Count - 1)
                    _selectedMenuItemIndex++;
                else
                    _selectedMenuItemIndex = 0;

                GameCore.PlaySound("atarix_menu");
            }
        }

        private void OnLeftButtonClick()
        {
        }

        public override void SetTexts()
        {
            for (int i = 0; i < _menuItemList.Count; i++)
                _menuItemList[i] = TextBundle.GetText(String.Format("atarix_hack_menu_item_{0}", i));
        }

        /// <summary>
        /// Removing the last point wins and raises the stored auto-hack chance by 10, capped at
        /// 100, so 95 becomes 100. Auto-hacking removes points with RemoveAt directly, so it never
        /// raises the chance.
        /// </summary>
        public void RemovePoint(TronRect pointRect)
        {
            _pointList.Remove(pointRect);
            GameCore.PlaySound("tron_point");
            if (_pointList.Count == 0)
            {
                SetState(TronStateEnum.Win);
                GameJnG.AtarixAutoHackChance += 10;
                if (GameJnG.AtarixAutoHackChance > 100)
                    GameJnG.AtarixAutoHackChance = 100;
            }
        }

        /// <summary>
        /// Each point covers a 2x2 block from its X, Y; a point at (4,7) matches x 4-5 and y 7-8.
        /// Returns the first match, or null.
        /// </summary>
        public TronRect GetRectAtPos(int x, int y)
        {
            foreach (TronRect rect in _pointList)
                if (x >= rect.X && x <= rect.X + 1 && y >= rect.Y && y <= rect.Y + 1)
                    return rect;
            return null;
        }

        /// <summary>
        /// Checks run in the order wall, snake, point, so an off-board cell is always reported as a
        /// wall.
        /// </summary>
        public TronRect.RectTypeEnum CheckPosition(int x, int y)
        {
            if (x < 0 || y < 0 || x >= GAME_W || y >= GAME_H)
                return TronRect.RectTypeEnum.Wall;
            if (_snake.IsOnPosition(x, y))
                return TronRect.RectTypeEnum.Snake;
            if (GetRectAtPos(x, y) != null)
                return TronRect.RectTypeEnum.Point;
            return TronRect.RectTypeEnum.None;
        }

        /// <summary>
        /// _pointList is created only in PlacePoints, so Draw needs Show to have run first. The
        /// snake is built before points are placed so PlacePoints can steer clear of its cells
        /// through CheckPosition.
        /// </summary>
        public override void Show()
        {
            base.Show();
            _snake.Build();
            SetState(TronStateEnum.Menu);

            PlacePoints();
        }

        private void PlacePoints()
        {
            _pointList = new List<TronRect> { };
            // Five points, matching the five diodes drawn by DrawDiodes.
            for (int i = 0; i < 5; i++)
            {
                int x, y;
                do
                {
                    x = Utils.GetRandom(1, GAME_W - 3);
                    y = Utils.GetRandom(1, GAME_H - 3);
                }
                while (CheckPosition(x, y) != TronRect.RectTypeEnum.None || (x >= GAME_W/2-2 && x <= GAME_W/2+1 && y >= GAME_H/2-2 && y <= GAME_H/2+1));
                var rect = new TronRect(this);
                rect.X = x;
                rect.Y = y;
                rect.Frame = 7;
                rect.Type = TronRect.RectTypeEnum.Point;
                _pointList.Add(rect);
            }
        }

        /// <summary>
        /// Side effects run every time this is called, so repeating a state repeats its sound and
        /// item changes.
        /// </summary>
        public void SetState(TronStateEnum state)
        {
            TronState = state;
            switch (state)
            {
                case TronStateEnum.Play:
                    // The limit shrinks by 1 per 20 chance points with a floor of 6. Chance 0
                    // gives 14, 60 gives 11 and 100 gives 9.
                    _maxHackTime = Math.Max(6f, 14f - GameJnG.AtarixAutoHackChance / 20f);
                    _hackTimer = _maxHackTime;
                    GameCore.PlaySound("tron_start");
                break;
                case TronStateEnum.AutoHacking:
                    _hackTimer = 0.4f;
                    // Rolled once up front. With chance 30, the run wins when the roll is at most
                    // 30.
                    _autohackWin = GameJnG.AtarixAutoHackChance >= Utils.GetRandom(1, 100);
                    GameCore.PlaySound("tron_start");
                    break;
                case TronStateEnum.Fail:
                    // The slot index is saved first so the debris crate lands where the removed
                    // item was, and the crate then becomes the cargo selection.
                    if (_shopMenu.PanelInfo.TVItem != null && _shopMenu.PanelInfo.TVItem.Place == ItemPlaceEnum.InCargo)
                    {
                        int cargoIndex = _shopMenu.PanelInfo.TVItem.CargoIndex;
                        GameJnG.Cargo.RemoveItem(_shopMenu.PanelInfo.TVItem);
                        HeroItem crate = new HeroItem(_crateDebrisData);
                        GameJnG.Cargo.SetItem(cargoIndex, crate);
                        _shopMenu.PanelCargo.SelectItem(crate);
                    }
                    GameCore.PlaySound("tron_fail");
                break;
                case TronStateEnum.Win:
                    if (_shopMenu.PanelInfo.TVItem != null && _shopMenu.PanelInfo.TVItem.Place == ItemPlaceEnum.InCargo)
                    {
                        // The item from DoGetItem is selected in the cargo panel, and the unlock
                        // counter is increased and stored through the Steam manager.
                        _shopMenu.PanelCargo.SelectItem(_shopMenu.PanelInfo.TVItem.DoGetItem());
                        TotalStats.CargoUnlockCount++;
                        GameCore.SteamManager.SetAndStoreAll();
                    }
                    GameCore.PlaySound("tron_win");
                break;
                case TronStateEnum.Menu:
                    // At a full chance of 100 the cursor starts on auto-hack; otherwise it starts
                    // on manual play.
                    _selectedMenuItemIndex = GameJnG.AtarixAutoHackChance >= 100 ? 1 : 0;
                break;
            }
        }

        private void ParseGameInput()
        {
            // Only the first held key in the order up, right, down, left is applied each frame.
            if (GameInput.KeyDown(GameInput.KeyTypeEnum.MoveUp))
                _snake.ChangeMoveDirection((int)TronSnake.DirectionEnum.Up);
            else if (GameInput.KeyDown(GameInput.KeyTypeEnum.MoveRight))
                _snake.ChangeMoveDirection((int)TronSnake.DirectionEnum.Right);
            else if (GameInput.KeyDown(GameInput.KeyTypeEnum.MoveDown))
                _snake.ChangeMoveDirection((int)TronSnake.DirectionEnum.Down);
            else if (GameInput.KeyDown(GameInput.KeyTypeEnum.MoveLeft))
                _snake.ChangeMoveDirection((int)TronSnake.DirectionEnum.Left);
        }

        private void UpdateAutoHacking(float elapsedTime)
        {
            // The branch runs once the timer reaches 0, which is every 0.4 while the run lasts.
            if (Utils.ChangeValueToTarget(ref _hackTimer, 0, elapsedTime))
            {
                _hackTimer = 0.4f;
                // Trace of a losing run from five points: the first three ticks remove points and
                // leave two, then the fourth tick fails. A winning run removes one point per tick
                // until none are left.
                if (_pointList.Count < 3 && !_autohackWin)
                {
                    SetState(TronStateEnum.Fail);
                    _hackTimer = 999;
                }
                else
                {
                    if (_pointList.Count > 0)
                        _pointList.RemoveAt(0);
                }

                // This check also runs in the tick right after a Fail, but it is only reached with
                // zero points on the winning path.
                if (_pointList.Count == 0)
                {
                    SetState(TronStateEnum.Win);
                    _hackTimer = 999;
                }
            }
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            if (TronState == TronStateEnum.Play)
                ParseGameInput();
            // The board's top-left corner is 185 left of and 80 above the device position; Draw
            // and DrawDiodes place everything from it.
            GamePosition = _atarix.Position + new Vector2(-185, -80);
            switch (TronState)
            {
                case TronStateEnum.Play:
                    // A timer that reaches zero fails the round, which replaces the item with
                    // debris.
                    if (Utils.ChangeValueToTarget(ref _hackTimer, 0f, elapsedTime))
                        SetState(TronStateEnum.Fail);
                    _snake.Update(elapsedTime);
                break;
                case TronStateEnum.AutoHacking:
                    UpdateAutoHacking(elapsedTime);
                break;
                case TronStateEnum.Menu:
                        UpdateMouseInMenu();
                    break;
            }
        }

        private void DrawResultText(string id, Color color)
        {
            // The sprite batch is ended so the triangle batch can shade a translucent box over the
            // board, and then it is restarted for the text.
            _shopMenu.SpriteBatchEnd(false);
            _shopMenu.TriangleBatch.Begin(BlendState.NonPremultiplied, GameCore.ViewPortMatrix);
            _shopMenu.TriangleBatch.DrawRect(GamePosition.X - 15, GamePosition.Y - 15, 420, 220, new Color(0, 0, 0, 150));
            _shopMenu.TriangleBatch.End();
            _shopMenu.SpriteBatchBegin(false);
            string str = TextBundle.GetText(id);
            Vector2 textPos = new Vector2(_atarix.Position.X, _atarix.Position.Y + 122);
            // A black, half-transparent copy offset by 4 gives the text a shadow. It uses the
            // SpriteBatch field set in Draw.
            _font.Write(SpriteBatch, str, textPos.X + 4, textPos.Y + 4, new Vector2(0.8f), new Color(0, 0, 0, 150), TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
            _font.Write(SpriteBatch, str, textPos.X, textPos.Y, new Vector2(0.8f), color, TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
        }

        private void DrawMenu()
        {
            for (int i = 0; i < _menuItemList.Count; i++)
            {
                var trans = new Transformation(_atarix);
                trans.Position.Y = _atarix.Position.Y + _menuOffsetY + i * 30;
                trans.Scale = new Vector2(1.5f, 1.6f);
                string str;
                if (i == 1)
                    str = _menuItemList[i].Replace("|hack_chance|", String.Format("{0}", GameJnG.AtarixAutoHackChance));
                else
                    str = _menuItemList[i];
                if (i == _selectedMenuItemIndex)
                {
                    _atarix.Atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, new Color(0, 200, 0, (int)_atarix.Color.A), trans);
                    _font.Write(_shopMenu.SpriteBatchNoLight, str, trans.Position.X, trans.Position.Y - 9, Atarix.FONT_SCALE_DEFAULT, new Color(0, 0, 0), TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
                }
                else
                    _font.Write(_shopMenu.SpriteBatchNoLight, str, trans.Position.X, trans.Position.Y - 9, Atarix.FONT_SCALE_DEFAULT, new Color(0, 180, 0), TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
            }
        }

        private void DrawDiodes()
        {
            var trans = Transformation.CreateByPosition(GamePosition);
            trans.Position.X += 96;
            trans.Position.Y += 250;
            for (int i = 0; i < 5; i++)
            {
                Color color;
                // Green diodes count collected points: with 2 points left, the first 3 are green
                // and the last 2 red.
                if (i < 5 - _pointList.Count)
                    color = new Color(0, 255, 0);
                else 
                    color = Color.Red;

                Atlas.DrawFrame(SpriteBatch, 9, color, trans, BlendModeEnum.Additive);
                trans.Position.X += 45;
            }

            if (TronState == TronStateEnum.Play)
                _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("atarix_tron_hacking"), _atarix.Position.X, trans.Position.Y - 40, Atarix.FONT_SCALE_DEFAULT, new Color(255, 255, 255), TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
            else if (TronState == TronStateEnum.AutoHacking)
                _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("atarix_tron_auto_hacking"), _atarix.Position.X, trans.Position.Y - 40, Atarix.FONT_SCALE_DEFAULT, new Color(0, 150, 255), TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
        }

        private void DrawAutoHacking()
        {

        }

        private void DrawTimer()
        {
            // The fraction of time left sets the bar's width and colour. For example, 3 left of 10
            // gives 0.3, which is yellow, and anything below 0.3 is red.
            float progress = _hackTimer / _maxHackTime;

            Transformation trans = new Transformation(_atarix);
            trans.Position.Y -= 118;
            trans.Scale = new Vector2(progress, 0.8f);

            Color color;
            if (progress < 0.3f)
                color = new Color(255, 0, 0, (int)_atarix.Color.A);
            else if (progress < 0.5f)
                color = new Color(255, 255, 0, (int)_atarix.Color.A);
            else
                color = new Color(0, 255, 0, (int)_atarix.Color.A);
            _atarix.Atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, color, trans);

            // Once the bar is empty the heading changes to the time-out message in red.
            if (progress > 0f)
                _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("atarix_tron_time_to_fialure"), _atarix.Position.X, _atarix.Position.Y - 150, Atarix.FONT_SCALE_DEFAULT, new Color(255, 255, 255), TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
            else
                _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("atarix_tron_time_out"), _atarix.Position.X, _atarix.Position.Y - 135, Atarix.FONT_SCALE_DEFAULT, new Color(255, 0, 0), TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
        }

        public override void Draw()
        {
            base.Draw();
            // Set before any drawing below uses it.
            SpriteBatch = _shopMenu.SpriteBatchNoLight;
            var trans = Transformation.CreateByPosition(GamePosition);
            trans.Position.X -= 15;
            trans.Position.Y -= 15;
            Atlas.DrawFrame(SpriteBatch, 0, Color.White, trans);
            trans.Position.X = _atarix.Position.X;
            trans.Position.Y -= 90;
            Atlas.DrawFrame(SpriteBatch, 8, Color.White, trans);

            foreach (var point in _pointList)
                point.Draw();

            if (TronState == TronStateEnum.Menu)
            {
                _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("atarix_tron_connected"), _atarix.Position.X, _atarix.Position.Y - 140, Atarix.FONT_SCALE_DEFAULT, new Color(255, 255, 255), TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
                DrawMenu();
            }
            else if (TronState == TronStateEnum.AutoHacking)
            {
                DrawDiodes();
                DrawAutoHacking();
            }
            else
            {
                // After a manual round the snake and timer stay visible on Fail or Win, but after
                // an auto-hack the parked 999 hides them.
                if (_hackTimer < 999f)
                {
                    _snake.Draw();
                    DrawTimer();
                }
                DrawDiodes();
            }

            // The result overlay is drawn last so it covers the board.
            if (TronState == TronStateEnum.Fail)
                DrawResultText("atarix_tron_fail", new Color(255, 0, 0));
            else if (TronState == TronStateEnum.Win)
                DrawResultText("atarix_tron_win", new Color(0, 255, 0));
        }
    }
}
