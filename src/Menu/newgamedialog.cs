/*
 * Runs the pop-up where players choose player count and game mode before a new game starts. Each
 * choice is stored straight in the shared wizard, and the Next and Back buttons are wired to the
 * wizard's OK and cancel handlers. The constructor builds every control once through Init. Show
 * then fills the texts from the wizard, sets the starting selection and positions the dialog. Each
 * frame, Update reads the navigation keys and updates the controls, and Draw renders the buttons,
 * a TV-style preview of player count and mode, and the mode description. The preview, the Next and
 * Back buttons and the description all take their alpha from the dialog's Color.
 */
namespace SyreVel.Menu
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using global::SyreVel;
    using global::SyreVel.JnG;
    
    public class NewGameDialog : PopupDialog
    {
        private SpriteAtlas _atlasTV = null;
        private SpriteAtlas _atlasPlayerCount = null;
        private TVNoise _tvNoise = null;
        private Button _buttonNext = null;
        private Button _buttonBack = null;
        private SwitchButton _buttonPlayerCount = null;
        private SwitchButton _buttonGameMode = null;
        /// <summary>
        /// Holds GameMode and PlayerCount. The two switch buttons read and change them here, and
        /// Next and Back forward their clicks to its handlers.
        /// </summary>
        private NewGameWizard _wizard = null;
        private MainMenu _mainMenu = null;
        /// <summary>
        /// Origin for every layer of the TV preview, recomputed from Position on each Update.
        /// </summary>
        private Vector2 _tvPosition = new Vector2();

        /// <summary>
        /// _wizard must be assigned before Init runs, because Init subscribes the Next and Back
        /// buttons to the wizard's handlers and would fail on a null wizard.
        /// </summary>
        public NewGameDialog( ShopMenu shopMenu, MainMenu mainMenu, NewGameWizard wizard ) : base( shopMenu )
        {
            _wizard = wizard;
            _mainMenu = mainMenu;
            Init();
        }

        public override void Init()
        {
            base.Init();

            _atlasBgr = _shopMenu.AtlasYesNoDialog;
            _atlasTV = GameCore.GetSpriteAtlas( "profile_face_tv", true );
            _atlasPlayerCount = GameCore.GetSpriteAtlas( "tv_player_count", true );

            // The noise is a child of the dialog, so its (-168, -59) offset follows the dialog
            // wherever it is placed.
            _tvNoise = new TVNoise( _shopMenu, TVNoiseTypeEnum.PlayerFace );
            _tvNoise.ParentTransformation = this;
            _tvNoise.Position = new Vector2( -168f, -59f );
            _tvNoise.StripOffsetYRange = new FloatRange( 87f, -87f );
            _tvNoise.Init();
            _tvNoise.IsAutoHiding = false;
            _tvNoise.FadeSpeed = 1500f;

            _buttonNext = new Button( _shopMenu, ShopButtonType.Normal );
            // Next is offset right and Back left by half a button width. A width of 200, for
            // example, puts them at +100 and -100, both at y 110 relative to the dialog.
            _buttonNext.Position = new Vector2( _buttonNext.Width / 2, 110f );
            _buttonNext.ParentTransformation = this;
            // Next and Back do no work of their own in this class; what a click does is left
            // entirely to the wizard.
            _buttonNext.OnClick += new Button.OnEventHandler( _wizard.OnOKButtonPressed );

            _buttonBack = new Button( _shopMenu, ShopButtonType.Normal );
            _buttonBack.Position = new Vector2( -_buttonBack.Width / 2, 110f );
            _buttonBack.ParentTransformation = this;
            _buttonBack.OnClick += new Button.OnEventHandler( _wizard.OnCancelButtonPressed );

            _buttonPlayerCount = new SwitchButton( _shopMenu );
            _buttonPlayerCount.IsClickable = true;
            _buttonPlayerCount.OnClick += new SwitchButton.OnEventHandler( OnPlayerCountButtonClick );
            _buttonPlayerCount.ParentTransformation = this;
            // These starting positions are replaced on every frame in Update, with (70, -65) for
            // player count and (70, 15) for game mode.
            _buttonPlayerCount.Position = new Vector2( 70f, -80f);
            _buttonPlayerCount.Type = ControlsButtonTypeEnum.Big;
            _buttonPlayerCount.LabelOffset = new Vector2( -120f, -46f );
            _buttonPlayerCount.TextAlign = TextAlign.Left;

            _buttonGameMode = new SwitchButton( _shopMenu );
            _buttonGameMode.IsClickable = true;
            _buttonGameMode.OnClick += new SwitchButton.OnEventHandler( OnGameModeButtonClick );
            _buttonGameMode.ParentTransformation = this;
            _buttonGameMode.Position = new Vector2( 0f, 10f );
            _buttonGameMode.Type = ControlsButtonTypeEnum.Big;
            _buttonGameMode.LabelOffset = new Vector2( -120f, -46f );
            _buttonGameMode.TextAlign = TextAlign.Left;
        }

        /// <summary>
        /// Steps the mode from Casual to Standard to HardCore and back to Casual; any other value
        /// also lands on Casual. The text is refreshed at once so the button matches the wizard.
        /// </summary>
        private void OnGameModeButtonClick( SwitchButton btn )
        {
            switch( _wizard.GameMode )
            {
                case GameModeEnum.Casual:
                    _wizard.GameMode = GameModeEnum.Standard;
                    break;

                case GameModeEnum.Standard:
                    _wizard.GameMode = GameModeEnum.HardCore;
                    break;

                default:
                    _wizard.GameMode = GameModeEnum.Casual;
                    break;
            }
            SetGameModeButtonText();
        }

        private void OnPlayerCountButtonClick( SwitchButton btn )
        {
            // Toggles between 1 and 2: 1 becomes 2, and 2 or any other count becomes 1.
            _wizard.PlayerCount = _wizard.PlayerCount == 1 ? 2 : 1;
            SetPlayerCountButtonText();
        }

        private void SetGameModeButtonText()
        {
            _buttonGameMode.Text = TextBundle.GetGameModeText( _wizard.GameMode );
        }

        private void SetPlayerCountButtonText()
        {
            // With PlayerCount 2, the key looked up is button_player_count_2.
            _buttonPlayerCount.Text = TextBundle.GetText( string.Format( "button_player_count_{0}", _wizard.PlayerCount ) );
        }

        /// <summary>
        /// Called on every Show, so captions and values reflect the current wizard state each time
        /// the dialog opens.
        /// </summary>
        public void SetTexts()
        {
            _buttonNext.Caption = TextBundle.GetText( "button_next" );
            _buttonBack.Caption = TextBundle.GetText( "button_back" );
            _buttonPlayerCount.Label = TextBundle.GetText( "button_player_count" );
            _buttonGameMode.Label = TextBundle.GetText( "button_game_mode" );
            SetGameModeButtonText();
            SetPlayerCountButtonText();
        }

        public override void Show()
        {
            base.Show();
            SetTexts();
            // Back always starts unselected. On controllers other than the keyboard, Next is
            // preselected. With the keyboard nothing is selected until the first arrow press,
            // which ParseInput turns into selecting Next.
            _buttonBack.SetUnselected();
            if( _shopMenu.CurrentController != GameInput.ControllerTypeEnum.Keyboard )
            {
                _buttonNext.Select( true );
            }
            else
            {
                _buttonNext.SetUnselected();
            }

            // Set after base.Show, so the dialog opens at this point whatever the base call sets.
            Position.X = 960f;
            Position.Y = 540f;

            GameCore.PlaySound( "menu_yesno_show" );
        }

        private void ParseInput()
        {
            // Escape acts like clicking Back, which runs the wizard's cancel handler, unless the
            // console is active.
            if( !GameCore.Console.IsActive &&  GameInput.SystemKeyPressed( Microsoft.Xna.Framework.Input.Keys.Escape ) )
            {
                _buttonBack.Click();
            }
            else if( !_buttonGameMode.IsActivated )
            {
                // No navigation happens while the game mode switch is activated. When nothing is
                // selected, the first arrow key in any direction only selects Next. The return
                // stops that same press from also moving the selection again in the checks below.
                if( !_buttonNext.IsSelected && !_buttonBack.IsSelected 
                    && !_buttonGameMode.IsSelected && !_buttonPlayerCount.IsSelected )
                {

                    if( _shopMenu.KeyPressed( ShopMenuKeys.MoveUp, true )
                        || _shopMenu.KeyPressed( ShopMenuKeys.MoveDown, true )
                        || _shopMenu.KeyPressed( ShopMenuKeys.MoveLeft, true )
                        || _shopMenu.KeyPressed( ShopMenuKeys.MoveRight, true ) )
                    {
                        _buttonNext.Select( true );
                        return;
                    }
                }

                // Up walks a ring: from Next or Back to game mode, from game mode to player count,
                // and from player count back to Next. Each branch returns, so one press moves only
                // one step.
                if( _shopMenu.KeyPressed( ShopMenuKeys.MoveUp , true) )
                {
                    if( _buttonNext.IsSelected || _buttonBack.IsSelected )
                    {
                        _buttonNext.Unselect();
                        _buttonBack.Unselect();
                        _buttonGameMode.Select();
                        return;
                    }
                    else if( _buttonGameMode.IsSelected )
                    {
                        _buttonGameMode.Unselect();
                        _buttonPlayerCount.Select();
                        return;
                    }
                    else if( _buttonPlayerCount.IsSelected )
                    {
                        _buttonPlayerCount.Unselect();
                        _buttonNext.Select( true );
                        return;
                    }
                }
                else if( _shopMenu.KeyPressed( ShopMenuKeys.MoveDown , true) )
                {
                    // Down walks the same ring the other way: from Next or Back to player count,
                    // from player count to game mode, and from game mode back to Next.
                    if( _buttonNext.IsSelected || _buttonBack.IsSelected )
                    {
                        _buttonNext.Unselect();
                        _buttonBack.Unselect();
                        _buttonPlayerCount.Select();
                        return;
                    }
                    else if( _buttonGameMode.IsSelected )
                    {
                        _buttonGameMode.Unselect();
                        _buttonNext.Select( true );
                        return;
                    }
                    else if( _buttonPlayerCount.IsSelected )
                    {
                        _buttonPlayerCount.Unselect();
                        _buttonGameMode.Select();
                        return;
                    }
                }
                else if( _shopMenu.KeyPressed( ShopMenuKeys.MoveRight, true ) )
                {
                    // Right and Left both just swap between Next and Back, and do nothing while a
                    // switch button holds the selection.
                    if( _buttonNext.IsSelected )
                    {
                        _buttonNext.Unselect();
                        _buttonBack.Select( true );
                        return;
                    }
                    else if( _buttonBack.IsSelected )
                    {
                        _buttonNext.Select( true );
                        _buttonBack.Unselect();
                        return;
                    }
                }
                else if( _shopMenu.KeyPressed( ShopMenuKeys.MoveLeft, true ) )
                {
                    if( _buttonBack.IsSelected )
                    {
                        _buttonBack.Unselect();
                        _buttonNext.Select( true );
                        return;
                    }
                    else if( _buttonNext.IsSelected )
                    {
                        _buttonNext.Unselect();
                        _buttonBack.Select( true );
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Input is read before the controls update, so a selection change made this frame reaches
        /// the buttons in the same frame.
        /// </summary>
        public override void Update( float elapsedTime )
        {
            base.Update( elapsedTime );
            
            ParseInput();
            
            // With the dialog at (960, 540), the TV origin is (799, 490).
            _tvPosition = new Vector2( Position.X - 161f, Position.Y - 50f );
            _tvNoise.Update( elapsedTime );

            _buttonPlayerCount.Position = new Vector2( 70f, -65f );
            _buttonGameMode.Position = new Vector2( 70f, 15f );

            _buttonNext.IsInputEnabled = true;
            _buttonBack.IsInputEnabled = true;
            _buttonPlayerCount.Update( elapsedTime );
            _buttonGameMode.Update( elapsedTime );
            _buttonNext.Update( elapsedTime );
            _buttonBack.Update( elapsedTime );
        }

        /// <summary>
        /// Draws the preview in layers at _tvPosition: a black rectangle, the player-count picture,
        /// the TV noise, the TV frame and finally the game mode skull. The sprite batch is ended
        /// around the rectangle because the rectangle uses the separate triangle batch. Draw begins
        /// and ends the outer batch.
        /// </summary>
        private void DrawPlayerCountTV()
        {
            _shopMenu.SpriteBatchEnd();

            Transformation t = Transformation.CreateByPosition( _tvPosition );

            _shopMenu.TriangleBatch.Begin( BlendState.AlphaBlend, GameCore.ViewPortMatrix );
            // The 125 by 176 rectangle starts 62 left of and 87 above the origin, so it sits
            // roughly centred on it. It is black at the dialog's alpha.
            _shopMenu.TriangleBatch.DrawRect( t.Position.X - 62, t.Position.Y - 87, 125, 176, Color.FromNonPremultiplied( 0, 0, 0, Color.A ) );
            _shopMenu.TriangleBatch.End();

            _shopMenu.SpriteBatchBegin();

            Color c = new Color( 255, 255, 255, (int) Color.A );
            // The frame index is PlayerCount - 1, so one player shows frame 0 and two players show
            // frame 1.
            _atlasPlayerCount.DrawFrame( _shopMenu.SpriteBatchLight, _wizard.PlayerCount - 1, c, t, BlendModeEnum.Default );

            _tvNoise.Draw();

            // The TV frame is drawn after the noise, so it lies over it.
            _atlasTV.DrawFrame( _shopMenu.SpriteBatchLight, 0, c, t, BlendModeEnum.Default );

            _shopMenu.DrawGameModeSkull( _wizard.GameMode, t, c.A );
        }

        /// <summary>
        /// Everything here is drawn inside one sprite batch that is begun at the top and ended at
        /// the bottom; DrawPlayerCountTV briefly ends and restarts it.
        /// </summary>
        public override void Draw()
        {
            _shopMenu.SpriteBatchBegin();

            base.Draw();
          
            _buttonPlayerCount.Draw();
            _buttonGameMode.Draw();

            // Next and Back take the dialog's alpha before drawing, so they fade with it.
            _buttonNext.Alpha = Color.A;
            _buttonBack.Alpha = _buttonNext.Alpha;
            _buttonNext.Draw();
            _buttonBack.Draw();

            DrawPlayerCountTV();
            // The description key is game_mode_, then the mode name passed through
            // Utils.ToLowerLazy, then _desc.
            string desc = TextBundle.GetText( string.Format( "{0}{1}", "game_mode_", Utils.ToLowerLazy( _wizard.GameMode.ToString() ) ) + "_desc" );
            // Written at fixed coordinates that do not come from Position, with opacity Color.A /
            // 255, so an alpha of 255 gives 1 and 128 gives about 0.5.
            _shopMenu.FontDefault.WrapWrite( _shopMenu.SpriteBatchLight, desc, 1300, 440f, 500, ShopMenu.FONT_SCALE_LABEL, null, ( Color.A / 255f ) );

            _shopMenu.SpriteBatchEnd();
        }
    }
}
