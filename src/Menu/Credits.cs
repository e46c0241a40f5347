/*
 * Scrolls a credits roll upward on the main menu level's "credits" layer and closes it on player
 * input. Show resets the counters, clears pending input and sets Visible; Update then spawns one
 * text object per timer expiry, fades objects near the top, checks for input that calls Hide, and
 * in FadeOut lowers a shared alpha factor until SetState(Hidden) clears the layer. _alphaFactor
 * scales every object's alpha, so the whole roll dims together during the fade.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Menu
{
    public class Credits
    {
        public CreditsStateEnum State;
        public Layer MyLayer;

        private float _timer;
        private MainMenu _mainMenu;
        private Font.BMFont.BMFont _font;
        private int _lineNumber;
        /// <summary>
        /// Counts Update calls since Show, so input is ignored on the very first update after the
        /// credits open.
        /// </summary>
        private int _updateNumber;
        /// <summary>
        /// Multiplier from 0 to 1 applied to every credit line's alpha; 1 while shown, falling to 0
        /// during FadeOut.
        /// </summary>
        private float _alphaFactor;

        private const float SCALE_NORMAL = 0.6f;

        public Credits(MainMenu mainMenu, Font.BMFont.BMFont font)
        {
            this._mainMenu = mainMenu;
            this._font = font;
        }

        public void Update(float elapsedTime)
        {
            // The layer is looked up again on every update rather than cached once.
            MyLayer = _mainMenu.Level.GetLayerById("credits");
            // A new line is spawned only when the countdown in _timer reaches 0, so each branch
            // below sets the delay before the next line.
            if (MyLayer != null && Utils.ChangeValueToTarget(ref _timer, 0, elapsedTime))
            {
                string text = TextBundle.GetText($"credits_{_lineNumber}");
                float textScale;
                switch (_lineNumber)
                {
                    case 0:
                        // The first line is drawn at full scale and the next one follows 0.65 s
                        // later.
                        _timer = 0.65f;
                        textScale = 1f;
                        break;
                    case 14:
                        _lineNumber = 0;
                        _timer = 7f;
                        return;
                    default:
                        textScale = SCALE_NORMAL;
                        _timer = (_lineNumber % 2 == 0) ? 0.5f : 1.2f;
                        break;
                }
                CreditsObject co = new CreditsObject(_font, text);
                co.IsMovable = true;
                // Starts just below y 1080, offset further by the font scale, and rises at 70
                // units per second.
                co.Position = new Vector2(960f, 1080f + 50f * Options.FontScale);
                co.DestroyOutOfView = OutOfFrame.OnTop;
                co.SetVelocity(0, -70);
                co.SetScale(textScale);
                MyLayer.AddGameObject(co);
                _lineNumber++;
            }

            // Skipping the first update keeps a press that opened the credits from closing them at
            // once.
            if (_updateNumber > 0)
            {
                if (
                    (!GameCore.Console.IsActive && GameInput.SystemGetPressedKey(true) != Keys.None)
                    || GameInput.SystemGPButtonPressedAll(Buttons.X)
                    || GameInput.SystemGPButtonPressedAll(Buttons.B)
                    || GameInput.SystemGPButtonPressedAll(Buttons.Back)
                    || GameInput.SystemGPButtonPressedAll(Buttons.Start)
                    || GameInput.MousePressed(GameInput.MouseButton.Left)
                    || GameInput.MousePressed(GameInput.MouseButton.Right)
                    || GameInput.MousePressed(GameInput.MouseButton.Middle))
                {
                    Hide();
                }
            }

            if (State == CreditsStateEnum.FadeOut)
            {
                // At three units per second, the factor falls from 1 to 0 in about a third of a
                // second.
                if (Utils.ChangeValueToTarget(ref _alphaFactor, 0, 3 * elapsedTime))
                {
                    SetState(CreditsStateEnum.Hidden);
                }
            }

            float yLimit = 450;
            foreach (GameObject go in MyLayer.GameObjectList)
            {
                if (go.WorldPosition.Y < yLimit)
                {
                    go.Destroy();
                }
                else if (go.WorldPosition.Y < yLimit + 100)
                {
                    // Between y 450 and 550 the alpha ramps linearly: at y 500 with factor 1, 255
                    // × 0.5 = 127.
                    go.Alpha = (byte)Math.Max(0, 255 * ((go.WorldPosition.Y - yLimit) / 100) * _alphaFactor);
                }
                else
                {
                    go.Alpha = (byte)Math.Max(0, 255 * _alphaFactor);
                }
            }

            _updateNumber++;
        }

        public void SetState(CreditsStateEnum state)
        {
            State = state;
            switch (State)
            {
                case CreditsStateEnum.Hidden:
                    _alphaFactor = 0;
                    MyLayer.Clear();
                    break;
            }
        }

        public void Show()
        {
            // Resets every counter so each opening starts again from the first line with no delay.
            _lineNumber = 0;
            _timer = 0;
            _updateNumber = 0;
            _alphaFactor = 1;
            if (MyLayer != null)
            {
                MyLayer.Clear();
            }
            // Drops presses already pending so the input that opened the credits is not read
            // again.
            GameInput.CancelMousePressed();
            GameInput.CancelButtonPressed();
            GameInput.CancelKeyPressed();
            GameInput.ClearLastKeyboadState();
            SetState(CreditsStateEnum.Visible);
        }

        public void Hide()
        {
            SetState(CreditsStateEnum.FadeOut);
            GameCore.PlaySound("menu_yesno_hide", 100, 0, false);
        }
    }
}
