/*
 * Runs a sliding overlay panel inside the shop menu that owns six buttons, three content screens
 * and a show/hide fade. Each frame Update advances the fade, reads keyboard and gamepad input only
 * while Visible, lets the current content update, places the panel from HideAlphaFactor, and then
 * lets the buttons handle mouse hover and clicks. Every button click goes through OnButtonClick,
 * which raises one of six events. SetContent clears all six events before the new content
 * registers, so only the active content listens. Draw paints a black backdrop, then the content,
 * then the frame and buttons in the light sprite batch.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SyreVel.JnG;

namespace SyreVel.Menu.Atarix
{
    public class Atarix : Transformation
    {
        public static readonly Vector2 FONT_SCALE_DEFAULT = new Vector2(0.6f, 0.55f);

        public delegate void OnButtonHandler();


        /// <summary>
        /// Fade state. Update moves Hidding on to Hidden and Showing on to Visible, and keyboard or
        /// gamepad input is parsed only while Visible.
        /// </summary>
        public AtarixStateEnum State;

        /// <summary>
        /// This screen's Update runs every frame and its Draw runs on every Draw call. It is set
        /// only through SetContent, and Update and Draw use it without a null check, so a Show
        /// method must run before the first Update.
        /// </summary>
        public AtarixContent CurrentContent
        {
            get;
            private set;
        }

        public AtarixMainMenu ContentMainMenu
        {
            get;
            private set;
        }

        public AtarixTetrix ContentTetrix
        {
            get;
            private set;
        }

        public AtarixTron ContentTron
        {
            get;
            private set;
        }

        /// <summary>
        /// Frame 0 of this atlas is drawn by Draw as the panel's frame, tinted with the panel's
        /// Color.
        /// </summary>
        public SpriteAtlas Atlas;

        private ShopMenu _shopMenu;

        /// <summary>
        /// Fade progress, from 0 (hidden, off to the left) to 1 (fully shown). Update derives both
        /// Position.X and Alpha from it; for example, 0.5 gives X = 960 - 0.5 * 1260 = 330 and
        /// Alpha 127.
        /// </summary>
        public float HideAlphaFactor;

        public AtarixButton ButtonUp
        {
            get;
            private set;
        }
        public AtarixButton ButtonDown
        {
            get;
            private set;
        }
        public AtarixButton ButtonLeft
        {
            get;
            private set;
        }
        public AtarixButton ButtonRight
        {
            get;
            private set;
        }
        public AtarixButton ButtonAction
        {
            get;
            private set;
        }
        public AtarixButton ButtonQuit
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the six buttons in creation order. UpdateButtons and Draw walk this list, and the
        /// hover check stops at the first button in this order that is under the cursor.
        /// </summary>
        private List<AtarixButton> _buttonList;


        /// <summary>
        /// OnButtonClick raises these. SetContent sets all six to null before the new content
        /// registers, so handlers left by a previous content never fire.
        /// </summary>
        public event OnButtonHandler OnLeftButtonClick;
        public event OnButtonHandler OnRightButtonClick;
        public event OnButtonHandler OnUpButtonClick;
        public event OnButtonHandler OnDownButtonClick;
        public event OnButtonHandler OnActionButtonClick;
        public event OnButtonHandler OnOffButtonClick;


        /// <summary>
        /// InitStatic has to run before any button updates or draws, because the buttons draw from
        /// its static atlases and measure their hit boxes with them. Frame picks each button's
        /// sprite in those atlases. UpdateButtons overwrites the positions set here on every call.
        /// </summary>
        public Atarix(ShopMenu shopMenu)
        {
            _shopMenu = shopMenu;
            Atlas = GameCore.GetSpriteAtlas("atarix_main");

            AtarixButton.InitStatic();
            _buttonList = new List<AtarixButton>();

            ButtonUp = new AtarixButton(this, _shopMenu);
            ButtonUp.Frame = 0;
            ButtonUp.Position = new Vector2(-108, 224);
            ButtonUp.OnClick += OnButtonClick;
            _buttonList.Add(ButtonUp);

            ButtonDown = new AtarixButton(this, _shopMenu);
            ButtonDown.Frame = 1;
            ButtonDown.Position = new Vector2(-107, 284);
            ButtonDown.OnClick += OnButtonClick;
            _buttonList.Add(ButtonDown);

            ButtonLeft = new AtarixButton(this, _shopMenu);
            ButtonLeft.Frame = 2;
            ButtonLeft.Position = new Vector2(-137, 253);
            ButtonLeft.OnClick += OnButtonClick;
            _buttonList.Add(ButtonLeft);

            ButtonRight = new AtarixButton(this, _shopMenu);
            ButtonRight.Frame = 3;
            ButtonRight.Position = new Vector2(-77, 253);
            ButtonRight.OnClick += OnButtonClick;
            _buttonList.Add(ButtonRight);

            ButtonAction = new AtarixButton(this, _shopMenu);
            ButtonAction.Frame = 4;
            ButtonAction.Position = new Vector2(100, 245);
            ButtonAction.OnClick += OnButtonClick;
            _buttonList.Add(ButtonAction);

            ButtonQuit = new AtarixButton(this, _shopMenu);
            ButtonQuit.Frame = 5;
            ButtonQuit.Position = new Vector2(243, 245);
            ButtonQuit.OnClick += OnButtonClick;
            _buttonList.Add(ButtonQuit);

            ContentMainMenu = new AtarixMainMenu(this, _shopMenu);
            ContentTetrix = new AtarixTetrix(this, _shopMenu);
            ContentTron = new AtarixTron(this, _shopMenu);
        }


        /// <summary>
        /// Forwards to all three contents, not only the current one, so every screen gets its texts
        /// whether or not it is shown.
        /// </summary>
        public void SetTexts()
        {
            ContentMainMenu.SetTexts();
            ContentTetrix.SetTexts();
            ContentTron.SetTexts();
        }


        /// <summary>
        /// Matches the clicked button to its event by reference. Quit also starts hiding the whole
        /// panel, but only while the main menu is current; on the other screens it only raises
        /// OnOffButtonClick and leaves the response to that content.
        /// </summary>
        private void OnButtonClick(AtarixButton button)
        {
            if(button == ButtonLeft)
            {
                OnLeftButtonClick?.Invoke();
            }
            else if (button == ButtonRight)
            {
                OnRightButtonClick?.Invoke();
            }
            else if (button == ButtonUp)
            {
                OnUpButtonClick?.Invoke();
            }
            else if (button == ButtonDown)
            {
                OnDownButtonClick?.Invoke();
            }
            else if (button == ButtonAction)
            {
                OnActionButtonClick?.Invoke();
            }
            else if (button == ButtonQuit)
            {
                if(CurrentContent == ContentMainMenu)
                {
                    Hide();
                }
                OnOffButtonClick?.Invoke();
            }
        }


        public void SetState(AtarixStateEnum state)
        {
            this.State = state;
        }


        /// <summary>
        /// Clearing the events first matters: if RegisterEvents ran first, its new handlers would
        /// be wiped. The content's Show runs on every call, even when the panel is already visible.
        /// </summary>
        public void SetContent(AtarixContent content)
        {
            OnUpButtonClick = null;
            OnDownButtonClick = null;
            OnLeftButtonClick = null;
            OnRightButtonClick = null;
            OnActionButtonClick = null;
            OnOffButtonClick = null;

            CurrentContent = content;
            CurrentContent.RegisterEvents();
            CurrentContent.Show();
        }


        /// <summary>
        /// Acts only from Hidden, so a call during Showing, Visible or Hidding changes nothing, and
        /// it cannot reverse a fade-out in progress. On starting, it records whether the shop gate
        /// was open or opening and toggles it, so that Hide can toggle it back.
        /// </summary>
        private void Show()
        {
            if(State == AtarixStateEnum.Hidden)
            {
                _wasGateOpened = _shopMenu.ShopBackground.GateState == GateStateEnum.Opened || _shopMenu.ShopBackground.GateState == GateStateEnum.Opening;

                if(_wasGateOpened)
                {
                    _shopMenu.ShopBackground.ToggleGate();
                }

                SetState(AtarixStateEnum.Showing);
            }
        }


        /// <summary>
        /// Gate state captured by the last Show that started from Hidden. Hide does not clear it.
        /// </summary>
        private bool _wasGateOpened;
        /// <summary>
        /// SetContent runs before Show, so the main menu is swapped in and its selection is reset
        /// even when the panel is mid-fade and Show does nothing.
        /// </summary>
        public void ShowToMainMenu()
        {
            SetContent(ContentMainMenu);
            Show();
        }

        /// <summary>
        /// The sound plays on every call, even when Show does nothing because the panel is not
        /// Hidden.
        /// </summary>
        public void ShowToHackMenu()
        {
            SetContent(ContentTron);
            GameCore.PlaySound("tron_show");
            Show();
        }

        /// <summary>
        /// Starts the fade-out from any state, including partway through a fade-in, so
        /// HideAlphaFactor falls from wherever it is. The gate is toggled back only when Show had
        /// found it open and it is now closed or closing.
        /// </summary>
        public void Hide()
        {
            SetState(AtarixStateEnum.Hidding);

            if(_wasGateOpened)
            {
                if (_shopMenu.ShopBackground.GateState == GateStateEnum.Closed || _shopMenu.ShopBackground.GateState == GateStateEnum.Closing)
                {
                    _shopMenu.ShopBackground.ToggleGate();
                }
            }
            

            GameCore.PlaySound("atarix_hide");
        }



        /// <summary>
        /// The button positions are reset every frame and replace the constructor values. They are
        /// relative to the panel, because each button's parent transformation is this panel. This
        /// runs in every State, so mouse hover and clicks are not gated by State the way keyboard
        /// and gamepad input is.
        /// </summary>
        public void UpdateButtons(float elapsedTime)
        {
            ButtonUp.Position = new Vector2(-86, 280);
            ButtonDown.Position = new Vector2(-85, 340);
            ButtonLeft.Position = new Vector2(-115, 309);
            ButtonRight.Position = new Vector2(-55, 309);
            ButtonAction.Position = new Vector2(122, 303);
            ButtonQuit.Position = new Vector2(265, 303);

            // Each button updates first, which refreshes IsUnderCursor and fades its highlight
            // using last frame's IsSelected. Selection is then cleared, so at most one button ends
            // up selected.
            foreach(AtarixButton button in _buttonList)
            {
                button.Update(elapsedTime);
                button.IsSelected = false;
            }

            foreach (AtarixButton button in _buttonList)
            {
                if(button.IsUnderCursor)
                {
                    button.IsSelected = true;
                    // The cursor shows Unselect over Quit and NoAction over the other buttons.
                    _shopMenu.CursorType = button == ButtonQuit ? CursorTypeEnum.Unselect : CursorTypeEnum.NoAction;

                    // A left click presses the hovered button and returns at once. Press raises
                    // OnClick, so the content's handler runs inside this loop.
                    if(GameInput.MousePressed(GameInput.MouseButton.Left))
                    {
                        button.Press();
                        return;
                    }

                    break;
                }
            }
        }



        /// <summary>
        /// Skipped entirely while a popup menu or the console is active, so no presses or releases
        /// happen then. Presses check keys pressed this frame and buttons on any gamepad. Releases
        /// check keys and pad-0 buttons still held, plus pad 0's left stick.
        /// </summary>
        private void ParseInput()
        {
            if(GameJnG.IsAnyPopupMenuVisible || GameCore.Console.IsActive)
            {
                return;
            }

            // Escape, Back or Start each press Quit.
            if (GameInput.SystemKeyPressed(Keys.Escape) || 
                GameInput.SystemGPButtonPressedAll(Buttons.Back) ||
                GameInput.SystemGPButtonPressedAll(Buttons.Start)
                )
            {
                ButtonQuit.Press();
            }

            if (GameInput.SystemKeyPressed(Keys.Up) || GameInput.SystemGPButtonPressedAll(Buttons.DPadUp) || GameInput.SystemKeyPressed(Keys.W))
            {
                ButtonUp.Press();
            }

            if (GameInput.SystemKeyPressed(Keys.Down) || GameInput.SystemGPButtonPressedAll(Buttons.DPadDown) || GameInput.SystemKeyPressed(Keys.S))
            {
                ButtonDown.Press();
            }

            if (GameInput.SystemKeyPressed(Keys.Left) || GameInput.SystemGPButtonPressedAll(Buttons.DPadLeft) || GameInput.SystemKeyPressed(Keys.A))
            {
                ButtonLeft.Press();
            }

            if (GameInput.SystemKeyPressed(Keys.Right) || GameInput.SystemGPButtonPressedAll(Buttons.DPadRight) || GameInput.SystemKeyPressed(Keys.D))
            {
                ButtonRight.Press();
            }

            // X, Space, Enter and the gamepad X or A buttons all press the action button.
            if (
                GameInput.SystemKeyPressed(Keys.X) ||
                GameInput.SystemKeyPressed(Keys.Space) ||
                GameInput.SystemKeyPressed(Keys.Enter) ||
                GameInput.SystemGPButtonPressedAll(Buttons.X) ||
                GameInput.SystemGPButtonPressedAll(Buttons.A)
                )
            {
                ButtonAction.Press();
            }

            // A direction button is released only when none of its keys or D-pad buttons is held
            // and the stick does not point that way. For example, stick Y = 0.4 keeps ButtonUp
            // from releasing even with no key held, though the stick never presses it.
            if (!GameInput.SystemKeyDown(Keys.Up) && !GameInput.SystemKeyDown(Keys.W) && !GameInput.SystemGPButtonDown(Buttons.DPadUp, 0) && GameInput.GetLeftStickPos(0).Y <= 0)
            {
                ButtonUp.Release();
            }

            if (!GameInput.SystemKeyDown(Keys.Down) && !GameInput.SystemKeyDown(Keys.S) && !GameInput.SystemGPButtonDown(Buttons.DPadDown, 0) && GameInput.GetLeftStickPos(0).Y >= 0)
            {
                ButtonDown.Release();
            }

            if (!GameInput.SystemKeyDown(Keys.Left) && !GameInput.SystemKeyDown(Keys.A) && !GameInput.SystemGPButtonDown(Buttons.DPadLeft, 0) && GameInput.GetLeftStickPos(0).X <= 0)
            {
                ButtonLeft.Release();
            }

            if (!GameInput.SystemKeyDown(Keys.Right) && !GameInput.SystemKeyDown(Keys.D) && !GameInput.SystemGPButtonDown(Buttons.DPadRight, 0) && GameInput.GetLeftStickPos(0).X >= 0)
            {
                ButtonRight.Release();
            }

            if (
                !GameInput.SystemKeyDown(Keys.X) &&
                !GameInput.SystemKeyDown(Keys.Space) &&
                !GameInput.SystemKeyDown(Keys.Enter) &&
                !GameInput.SystemGPButtonDown(Buttons.X, 0) &&
                !GameInput.SystemGPButtonDown(Buttons.A, 0)
                )
            {
                ButtonAction.Release();
            }

            if (
                !GameInput.SystemKeyDown(Keys.Escape) &&
                !GameInput.SystemGPButtonDown(Buttons.Back, 0) &&
                !GameInput.SystemGPButtonDown(Buttons.Start, 0)
                )
            {
                ButtonQuit.Release();
            }
        }

        

        

        /// <summary>
        /// The cursor type is reset to NoAction first, so that hovered buttons or content can set
        /// it later in the same frame.
        /// </summary>
        public void Update(float elapsedTime)
        {
            _shopMenu.CursorType = CursorTypeEnum.NoAction;
            ResetPrecalculations();

            switch (State)
            {
                case AtarixStateEnum.Visible:
                    ParseInput();
                    break;


                case AtarixStateEnum.Hidding:
                    // The alpha moves by 5 × elapsedTime per frame, and the state changes once the
                    // call reports that it has reached the target.
                    if (Utils.ChangeValueToTarget(ref HideAlphaFactor, 0, 5f * elapsedTime))
                    {
                        SetState(AtarixStateEnum.Hidden);
                    }
                    break;

                case AtarixStateEnum.Showing:
                    if (Utils.ChangeValueToTarget(ref HideAlphaFactor, 1, 5f * elapsedTime))
                    {
                        SetState(AtarixStateEnum.Visible);
                    }
                    break;
            }
            // The current content updates in every State, including Hidden.
            CurrentContent.Update(elapsedTime);

            // X slides from 960 - 1260 = -300 when hidden to 960 when shown, while Y stays at 440.
            // Alpha follows linearly from 0 to 255.
            Position = new Vector2(960 - (1 - HideAlphaFactor) * 1260, 440);
            Alpha = (byte)(255 * HideAlphaFactor);

            // The buttons update after Position is set, so their world positions and hit boxes
            // follow this frame's panel position.
            UpdateButtons(elapsedTime);
        }




        /// <summary>
        /// The backdrop is 470 × 470, placed 235 left of and 240 above Position, and its alpha
        /// follows Color.A, so it fades with the panel. The content draws in the non-light pass
        /// first. The frame and buttons draw afterwards in the light pass, on top of it.
        /// </summary>
        public void Draw()
        {
            _shopMenu.TriangleBatch.Begin(BlendState.AlphaBlend, GameCore.ViewPortMatrix);
            _shopMenu.TriangleBatch.DrawRect(Position.X - 235, Position.Y - 240, 470, 470, new Color(0, 0, 0, (int)Color.A));
            _shopMenu.TriangleBatch.End();

            _shopMenu.SpriteBatchBegin(false);
            CurrentContent.Draw();
            _shopMenu.SpriteBatchEnd(false);


            _shopMenu.SpriteBatchBegin(true);
            Atlas.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color, this);

            foreach (AtarixButton button in _buttonList)
            {
                button.Draw();
            }
            _shopMenu.SpriteBatchEnd(true);
        }


    }
}
