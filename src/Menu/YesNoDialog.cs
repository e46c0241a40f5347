/*
 * A two-button confirmation popup whose question is looked up in TextBundle by the id given to the
 * constructor. Callers subscribe to OnYesButtonPressed or OnNoButtonPressed. Either button hides
 * the dialog first and then raises its event if it has handlers. Show refreshes texts, resets the
 * cursor, input and press effects, centres the dialog and picks the starting selection. Update
 * reads keys unless the console is open, and Draw fades the question and buttons with the dialog's
 * alpha.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SyreVel.JnG;

namespace SyreVel.Menu
{
    public class YesNoDialog : PopupDialog
    {
        public delegate void OnEventHandler();
        public event OnEventHandler OnYesButtonPressed;
        public event OnEventHandler OnNoButtonPressed;

        Button _buttonYes;
        Button _buttonNo;
        /// <summary>
        /// May be null; then no question is looked up or drawn, only the buttons.
        /// </summary>
        string _textId;
        string _yesNoQuestionText;        

        public YesNoDialog(ShopMenu shopMenu, string textId) : base(shopMenu)
        {
            _textId = textId;            
            Init();
        }

        public override void Init()
        {
            base.Init();

            _atlasBgr = _shopMenu.AtlasYesNoDialog;

            _buttonYes = new Button(_shopMenu, ShopButtonType.Normal);
            _buttonYes.Position = new Vector2(-_buttonYes.Width / 2, 110);
            _buttonYes.ParentTransformation = this;
            _buttonYes.OnClick += OnClickButtonYes;
            // Both buttons use the press effect, which Show cancels every time the dialog opens.
            _buttonYes.HasPressEffectEnabled = true;

            _buttonNo = new Button(_shopMenu, ShopButtonType.Normal);            
            _buttonNo.Position = new Vector2(_buttonNo.Width / 2, 110);
            _buttonNo.ParentTransformation = this;
            _buttonNo.OnClick += OnClickButtonNo;
            _buttonNo.HasPressEffectEnabled = true;
        }

        public void SetTexts()
        {
            _buttonYes.Caption = TextBundle.GetText("game_menu_button_yes");
            _buttonNo.Caption = TextBundle.GetText("game_menu_button_no");
            if (_textId != null)
            {
                _yesNoQuestionText = TextBundle.GetText(_textId);
            }
        }

        void OnClickButtonYes(Button button)
        {
            // Hide, including its hide sound, runs before the event is raised, so handlers see the
            // dialog already closing.
            Hide();
            if (OnYesButtonPressed != null)
                OnYesButtonPressed();
        }

        void OnClickButtonNo(Button button)
        {
            Hide();
            if (OnNoButtonPressed != null)
                OnNoButtonPressed();
        }

        void ParseInput()
        {
            // Cancel covers CancelAll, CancelSelection, a right click and the gamepad B button,
            // and counts as choosing No by clicking that button.
            if (_shopMenu.KeyPressed(ShopMenuKeys.CancelAll, true) || _shopMenu.KeyPressed(ShopMenuKeys.CancelSelection, true) ||
                GameInput.MousePressed(GameInput.MouseButton.Right) || GameInput.SystemGPButtonPressedAll(Buttons.B))
            {
                _buttonNo.Click();
                return;
            }

            // Left and Right both swap the selection; with neither selected, Left picks No and
            // Right picks Yes.
            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, false))
            {
                if (_buttonNo.IsSelected)
                {
                    _buttonNo.Unselect();
                    _buttonYes.Select(true);
                    return;
                }

                if (_buttonYes.IsSelected)
                {
                    _buttonYes.Unselect();
                    _buttonNo.Select(true);
                    return;
                }

                _buttonNo.Select(true);
                return;
            }

            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight, false))
            {
                if (_buttonNo.IsSelected)
                {
                    _buttonNo.Unselect();
                    _buttonYes.Select(true);
                    return;
                }

                if (_buttonYes.IsSelected)
                {
                    _buttonYes.Unselect();
                    _buttonNo.Select(true);
                    return;
                }

                _buttonYes.Select(true);
            }
        }

        public override void Show()
        {
            base.Show();
            SetTexts();

            _shopMenu.Cursor.UpdatePosition();
            _shopMenu.Cursor.IsPositionChanged = false;
            _shopMenu.ShopInput.CancelKeyPressed();

            // Clears any press effect left from the previous time the dialog was used.
            _buttonYes.CancelPressEffect();
            _buttonNo.CancelPressEffect();
            
            Position.X = 960f;
            Position.Y = 540f;

            // With a keyboard neither button starts selected; with any other controller Yes does.
            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Keyboard)
            {
                _buttonYes.SetUnselected();
            }
            else
            {
                _buttonYes.SetSelected();
            }
            _buttonNo.SetUnselected();

            // for show yesno menu after show pause
            if (GameJnG.PopupMenuOptions.State != ShopMenuState.Hidden)
                State = ShopMenuState.Visible;
            GameCore.PlaySound("menu_yesno_show", 100f, 0f, false);
        }

        public override void Hide()
        {
            base.Hide();
            GameCore.PlaySound("menu_yesno_hide", 100f, 0f, false);
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            // Only input parsing is skipped while the console is open; the buttons still update.
            if (!GameCore.Console.IsActive)
                ParseInput();
            _buttonYes.Update(elapsedTime);
            _buttonNo.Update(elapsedTime);
        }

        public override void Draw()
        {
            _shopMenu.SpriteBatchBegin(true);

            base.Draw();

            // The question sits 80 units above the centre, with alpha Color.A / 255, so a fully
            // opaque dialog (255) gives 1.
            if (_yesNoQuestionText != null)
            {
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, _yesNoQuestionText, WorldPosition.X, WorldPosition.Y -80,
                    ShopMenu.FONT_SCALE_PRICE_TV, null, TextAlign.Center, 500, Color.A / 255f, 40f, BlendModeEnum.Normal);
            }

            // Button alpha is copied from the dialog's Color.A every frame so the buttons fade
            // along with it.
            _buttonYes.Alpha = Color.A;
            _buttonNo.Alpha = _buttonYes.Alpha;
            _buttonYes.Draw(null);
            _buttonNo.Draw(null);

            _shopMenu.SpriteBatchEnd(true);
        }
    }
}
