/*
 * Shows a welcome page with a background, a block of text and a Continue button, fading in and out
 * through a four-state machine. Show starts the fade-in, and Continue or CancelAll starts the
 * fade-out. Update moves _showPercentage toward 1 or 0, which drives the alpha of everything Draw
 * renders. When the fade-out finishes, it records in Options that the screen was read.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Menu
{
    public class WelcomeScreen : Transformation
    {
        public enum StateEnum
        {
            Hidden,
            Showing,
            Visible,
            Hiding
        }

        public StateEnum State;
        ShopMenu _shopMenu;
        SpriteRenderer _bgrRenderer;
        /// <summary>
        /// Fade amount from 0 (invisible) to 1 (opaque), moved by 5 times elapsedTime per update;
        /// with elapsedTime 0.02 a full fade takes 10 updates.
        /// </summary>
        float _showPercentage;
        Button _buttonContinue;
        /// <summary>
        /// Cleared by Show, so the first Update afterwards sets up the selection instead of reading
        /// input.
        /// </summary>
        bool _isInitialized;

        public WelcomeScreen(ShopMenu shopMenu)
        {
            _shopMenu = shopMenu;
            State = StateEnum.Hidden;

            _bgrRenderer = GameCore.Allocator.GetSpriteRenderer(GameCore.GetSpriteAtlas("welcome_bgr", false), null);


            _buttonContinue = new Button(_shopMenu, ShopButtonType.Big);
            _buttonContinue.Position = new Vector2(960, 940);
            _buttonContinue.OnClick += OnButtonContinueClick;
        }

        private void OnButtonContinueClick(Button btn)
        {
            Hide();
        }

        public void SetTexts()
        {
            _buttonContinue.Caption = TextBundle.GetText("button_continue");
        }

        public void Show()
        {
            SetTexts();
            State = StateEnum.Showing;
            _showPercentage = 0;
            _isInitialized = false;
        }

        /// <summary>
        /// Hiding only starts from Showing or Visible, so further cancels or clicks while already
        /// fading out or hidden change nothing.
        /// </summary>
        public void Hide()
        {
            if (State == StateEnum.Showing || State == StateEnum.Visible)
            {
                State = StateEnum.Hiding;
            }
        }

        public void Update(float elapsedTime)
        {
            switch(State)
            {
                case StateEnum.Showing:
                    // The state advances once ChangeValueToTarget reports that the target has been
                    // reached.
                    if (Utils.ChangeValueToTarget(ref _showPercentage, 1, 5f * elapsedTime))
                    {
                        State = StateEnum.Visible;
                    }
                    break;

                case StateEnum.Hiding:
                    if (Utils.ChangeValueToTarget(ref _showPercentage, 0, 5f * elapsedTime))
                    {
                        State = StateEnum.Hidden;
                        // The flag is set only when the fade-out has fully completed.
                        Options.WasWelcomeScreenReaded = true;
                    }
                    break;
            }

            // init
            if (!_isInitialized)
            {
                // The first update after Show selects Continue and switches the menu to keyboard
                // mode; input is read from the next update on.
                _buttonContinue.SetSelected();
                _shopMenu.CurrentController = GameInput.ControllerTypeEnum.Keyboard;
                _isInitialized = true;
            }
            else
            {
                _buttonContinue.Update(elapsedTime);

                // movement
                if (_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveUp) || _shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveLeft) || 
                    _shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveDown) || _shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveRight))
                {
                    _buttonContinue.Select(true);
                }
            }

            if (State == StateEnum.Showing || State == StateEnum.Visible)
            {
                if (_shopMenu.KeyPressed(ShopMenuKeys.CancelAll, true))
                {
                    Hide();
                }
            }

            // The button fades with the screen: a percentage of 0.5 gives 127.5, which the byte
            // cast truncates to 127.
            _buttonContinue.Alpha = (byte)(_showPercentage * 255);
        }

        public void Draw()
        {
            _bgrRenderer.Color = new Color(Color.White, _showPercentage);
            _bgrRenderer.Draw(this, _shopMenu.SpriteBatchNoLight, BlendModeEnum.Normal);

            // The text's opacity also follows _showPercentage.
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("welcome_text"), 
                480, 250, new Vector2(0.8f), null, TextAlign.Left, 1000, _showPercentage, -1f, BlendModeEnum.Normal);

            _buttonContinue.Draw(_shopMenu.SpriteBatchNoLight);
        } 

    }
}
