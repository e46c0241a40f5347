/*
 * Builds and runs the Game tab of the options pop-up. It has two controller selectors, one per
 * player, and four toggles for warning texts, HUD mode, hero collision display and font size. Each
 * click changes the static Options values directly, and ActualizeValues then rewrites the button
 * texts from Options, so what is shown is re-read from the settings after every change. ParseInput
 * moves the selection up and down through the tab, handing it to the popup's Game tab button above
 * and its Close button below. Update also colours the controller buttons to flag a mouse clash or
 * a disconnected pad, and keeps retrying the pad lookup for a player set to Gamepad without one.
 */
namespace SyreVel.Menu
{
    using global::SyreVel;
    using Microsoft.Xna.Framework;

    public class OptionsTabGame : Transformation
    {
        /// <summary>
        /// Index 0 drives the Options entries for player 1 and index 1 those for player 2.
        /// </summary>
        public SwitchButton[] PlayerControlsButtonArray;

        private ShopMenu _shopMenu = null;
        /// <summary>
        /// The parent popup supplies the Color, the Game tab button above the controls and the
        /// Close and Reset buttons below them.
        /// </summary>
        private PopupMenuOptions _popupMenu = null;
        private SwitchButton _buttonWarnings = null;
        private SwitchButton _buttonHUDMode = null;
        private SwitchButton _buttonHeroColisoid = null;
        private SwitchButton _buttonFontSize = null;
        
        public OptionsTabGame( ShopMenu shopMenu, PopupMenuOptions popupMenu )
        {
            _shopMenu = shopMenu;
            _popupMenu = popupMenu;

            // Parenting to the popup makes every button position below relative to it, through
            // this tab.
            ParentTransformation = _popupMenu;

            PlayerControlsButtonArray = new SwitchButton[ 2 ];
            for( int i = 0; i < 2; i++ )
            {
                PlayerControlsButtonArray[ i ] = new SwitchButton( _shopMenu );
                PlayerControlsButtonArray[ i ].Type = ControlsButtonTypeEnum.Big;
                PlayerControlsButtonArray[ i ].LabelOffset.X = -299f;
                // Rows are 41 apart: player 1 at y -160 and player 2 at y -119.
                PlayerControlsButtonArray[ i ].Position = new Vector2( 91f, -160f + i * 41 );
                PlayerControlsButtonArray[ i ].ParentTransformation = this;
                PlayerControlsButtonArray[ i ].OnClick += new SwitchButton.OnEventHandler( OnPlayerControlerButton );
                PlayerControlsButtonArray[ i ].IsClickable = true;
            }

            // The four toggles stack 50 apart starting at y -60, giving -60, -10, 40 and 90.
            // Vector2 is a value type, so each Position receives its own copy, and later changes
            // to pos leave earlier buttons where they are.
            Vector2 pos = new Vector2( 115f, -60f );
            float space = 50f;
            _buttonWarnings = new SwitchButton( _shopMenu );
            _buttonWarnings.IsClickable = true;
            _buttonWarnings.OnClick += new SwitchButton.OnEventHandler( OnTextWarningsButtonClick );
            _buttonWarnings.LabelOffset = new Vector2( -325f, -9f );
            _buttonWarnings.ParentTransformation = this;
            _buttonWarnings.Position = pos;

            pos.Y += space;
            _buttonHUDMode = new SwitchButton( _shopMenu );
            _buttonHUDMode.IsClickable = true;
            _buttonHUDMode.OnClick += new SwitchButton.OnEventHandler( OnHUDModeButtonClick );
            _buttonHUDMode.LabelOffset = new Vector2( -325f, -9f );
            _buttonHUDMode.ParentTransformation = this;
            _buttonHUDMode.Position = pos;

            pos.Y += space;
            _buttonHeroColisoid = new SwitchButton( _shopMenu );
            _buttonHeroColisoid.IsClickable = true;
            _buttonHeroColisoid.OnClick += new SwitchButton.OnEventHandler( OnHeroCollisoidButtonClick );
            _buttonHeroColisoid.LabelOffset = new Vector2( -325f, -9f );
            _buttonHeroColisoid.ParentTransformation = this;
            _buttonHeroColisoid.Position = pos;

            pos.Y += space;
            _buttonFontSize = new SwitchButton( _shopMenu );
            _buttonFontSize.IsClickable = true;
            _buttonFontSize.OnClick += new SwitchButton.OnEventHandler( OnFontSizeButtonClick );
            _buttonFontSize.LabelOffset = new Vector2( -325f, -9f );
            _buttonFontSize.ParentTransformation = this;
            _buttonFontSize.Position = pos;
        }

        /// <summary>
        /// Each toggle handler changes Options first and then calls ActualizeValues, so the button
        /// text is rebuilt from the new setting rather than edited in place.
        /// </summary>
        private void OnTextWarningsButtonClick( SwitchButton button )
        {
            Options.WarningTexts = ! Options.WarningTexts;
            ActualizeValues();
            GameCore.PlaySound( "menu_option_set" );
        }

        private void OnHUDModeButtonClick( SwitchButton button )
        {
            Options.ToggleHUDMode();
            ActualizeValues();
            GameCore.PlaySound( "menu_option_set" );
        }

        private void OnHeroCollisoidButtonClick( SwitchButton button )
        {
            Options.ShowHeroColisoid = ! Options.ShowHeroColisoid;
            ActualizeValues();
            GameCore.PlaySound( "menu_option_set" );
        }

        private void OnFontSizeButtonClick( SwitchButton button )
        {
            // Font size has two states. A scale at or below 1.1 goes to 1.4, and anything above
            // 1.1 goes back to 1.1, so 1.0 becomes 1.4 and 1.2 becomes 1.1.
            if( Options.FontScale <= 1.1f )
            {
                Options.FontScale = 1.4f;
            }
            else
            {
                Options.FontScale = 1.1f;
            }
            ActualizeValues();
            GameCore.PlaySound( "menu_option_set" );
        }

        /// <summary>
        /// Moves one player's controller to the next choice. Values below Gamepad step up by one,
        /// and any value above Gamepad resets to Keyboard. Whenever the clicked player ends on
        /// Mouse while the other player already uses Mouse, the other is switched to Keyboard, so a
        /// click never leaves both players on the mouse.
        /// </summary>
        private void OnPlayerControlerButton( SwitchButton button )
        {
            if( button == PlayerControlsButtonArray[ 0 ] )
            {   // hrac 1
                // While on a gamepad, each click moves to the next connected pad, skipping pads
                // already taken. When none is found (a negative number) the controller falls to
                // Mouse, and the next click goes on to Keyboard.
                if( Options.PlayerController[ 0 ] == GameInput.PlayerControllerEnum.Gamepad )
                {
                    Options.GamePadNumber[ 0 ] = GameInput.GetFirstConnectedGamePad( Options.GamePadNumber[ 0 ], Options.GamePadNumber[ 1 ] );
                    if( Options.GamePadNumber[ 0 ] < 0 )
                    {
                        Options.PlayerController[ 0 ] = GameInput.PlayerControllerEnum.Mouse;
                        if( Options.PlayerController[ 1 ] == GameInput.PlayerControllerEnum.Mouse )
                            Options.PlayerController[ 1 ] = GameInput.PlayerControllerEnum.Keyboard;
                    }
                }
                else if( Options.PlayerController[ 0 ] < GameInput.PlayerControllerEnum.Gamepad )
                {
                    // Relies on the enum order: the increment moves to the next controller kind,
                    // and Gamepad is the highest kind this button steps through.
                    Options.PlayerController[ 0 ]++;
                    if( Options.PlayerController[ 0 ] == GameInput.PlayerControllerEnum.Gamepad )
                    {
                        // On arriving at Gamepad, a pad is looked up with player 2's pad number
                        // passed in. A negative result is retried on every frame by Update.
                        Options.GamePadNumber[ 0 ] = GameInput.GetFirstConnectedGamePad( Options.GamePadNumber[ 1 ] );
                    }
                    else if( Options.PlayerController[ 0 ] == Options.PlayerController[ 1 ] 
                        && Options.PlayerController[ 0 ] == GameInput.PlayerControllerEnum.Mouse )
                    {
                        Options.PlayerController[ 1 ] = GameInput.PlayerControllerEnum.Keyboard;
                    }
                }
                else
                {
                    // Any value past Gamepad is put back to Keyboard.
                    Options.PlayerController[ 0 ] = GameInput.PlayerControllerEnum.Keyboard;
                }
            }
            else if( button == PlayerControlsButtonArray[ 1 ] )
            {   // hrac 2
                // Player 2 mirrors player 1 with the two indexes swapped.
                if( Options.PlayerController[ 1 ] == GameInput.PlayerControllerEnum.Gamepad )
                {
                    Options.GamePadNumber[ 1 ] = GameInput.GetFirstConnectedGamePad( Options.GamePadNumber[ 0 ], Options.GamePadNumber[ 1 ] );
                    if( Options.GamePadNumber[ 1 ] < 0 )
                    {
                        Options.PlayerController[ 1 ] = GameInput.PlayerControllerEnum.Mouse;
                        if( Options.PlayerController[ 0 ] == GameInput.PlayerControllerEnum.Mouse )
                            Options.PlayerController[ 0 ] = GameInput.PlayerControllerEnum.Keyboard;
                    }
                }
                else if( Options.PlayerController[ 1 ] < GameInput.PlayerControllerEnum.Gamepad )
                {
                    Options.PlayerController[ 1 ]++;
                    if( Options.PlayerController[ 1 ] == GameInput.PlayerControllerEnum.Gamepad )
                    {
                        Options.GamePadNumber[ 1 ] = GameInput.GetFirstConnectedGamePad( Options.GamePadNumber[ 0 ] );
                    }
                    else if( Options.PlayerController[ 0 ] == Options.PlayerController[ 1 ]
                        && Options.PlayerController[ 0 ] == GameInput.PlayerControllerEnum.Mouse )
                    {
                        Options.PlayerController[ 0 ] = GameInput.PlayerControllerEnum.Keyboard;
                    }
                }
                else
                {
                    Options.PlayerController[ 1 ] = GameInput.PlayerControllerEnum.Keyboard;
                }
            }
            GameCore.PlaySound( "menu_option_set" );
            ActualizeValues();
        }

        /// <summary>
        /// Labels use the 1-based player number, so index 0 reads options_player_controls_1. The
        /// values are then filled in by ActualizeValues.
        /// </summary>
        public void SetTexts()
        {
            for( int i = 0; i < 2; i++ )
            {
                PlayerControlsButtonArray[ i ].Label = TextBundle.GetText( string.Format( "options_player_controls_{0}", ( i + 1 ) ) );
            }

            _buttonWarnings.Label = TextBundle.GetText( "options_warnings" );
            _buttonHUDMode.Label = TextBundle.GetText( "options_hud_mode" );
            _buttonHeroColisoid.Label = TextBundle.GetText( "options_hero_colisoid" );
            _buttonFontSize.Label = TextBundle.GetText( "options_font_size" );

            ActualizeValues();
        }

        /// <summary>
        /// Rewrites every value text from Options, so it can be called at any time to bring the
        /// buttons in line with the settings.
        /// </summary>
        public void ActualizeValues()
        {
            for( int i = 0; i < 2; i++ )
            {
                if( Options.PlayerController[ i ] == GameInput.PlayerControllerEnum.Keyboard )
                {
                    PlayerControlsButtonArray[ i ].Text = TextBundle.GetText( "options_controller_keyboard" );
                }
                else if( Options.PlayerController[ i ] == GameInput.PlayerControllerEnum.Mouse )
                {
                    PlayerControlsButtonArray[ i ].Text = TextBundle.GetText( "options_controller_mouse" );
                }
                else
                {
                    PlayerControlsButtonArray[ i ].Text = TextBundle.GetText( "options_controller_gamepad" );
                    // The pad number is shown 1-based, so pad 0 reads as the gamepad text followed
                    // by 1. A negative number, meaning no pad was found, shows the gamepad text
                    // alone.
                    if( Options.GamePadNumber[ i ] >= 0 )
                    {
                        PlayerControlsButtonArray[ i ].Text += string.Format( " {0}", ( Options.GamePadNumber[ i ] + 1 ) );
                    }
                }
            }

            if( Options.WarningTexts )
            {
                _buttonWarnings.Text = TextBundle.GetText( "options_value_on" );
            }
            else
            {
                _buttonWarnings.Text = TextBundle.GetText( "options_value_off" );
            }

            if( Options.ShowHeroColisoid )
            {
                _buttonHeroColisoid.Text = TextBundle.GetText( "options_value_on" );
            }
            else
            {
                _buttonHeroColisoid.Text = TextBundle.GetText( "options_value_off" );
            }

            // A HUDMode outside these four cases leaves the previous text in place.
            switch( Options.HUDMode )
            {
                case HUDModeEnum.None:
                    _buttonHUDMode.Text = TextBundle.GetText( "options_hud_mode_none" );
                    break;
                case HUDModeEnum.Both:
                    _buttonHUDMode.Text = TextBundle.GetText( "options_hud_mode_both" );
                    break;
                case HUDModeEnum.MiniOnly:
                    _buttonHUDMode.Text = TextBundle.GetText( "options_hud_mode_mini" );
                    break;
                case HUDModeEnum.BigOnly:
                    _buttonHUDMode.Text = TextBundle.GetText( "options_hud_mode_big" );
                    break;
            }

            // Uses the same 1.1 threshold as OnFontSizeButtonClick, so the text matches the
            // toggle's two states.
            if( Options.FontScale <= 1.1f )
            {
                _buttonFontSize.Text = TextBundle.GetText( "options_font_size_small" );
            }
            else
            {
                _buttonFontSize.Text = TextBundle.GetText( "options_font_size_big" );
            }
        }

        /// <summary>
        /// True when any of the six buttons on this tab is selected.
        /// </summary>
        public bool IsAnyItemSelected()
        {
            foreach( SwitchButton button in PlayerControlsButtonArray )
            {
                if( button.IsSelected )
                {
                    return true;
                }
            }

            if( _buttonHUDMode.IsSelected
                || _buttonWarnings.IsSelected
                || _buttonHeroColisoid.IsSelected
                || _buttonFontSize.IsSelected
            )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only refreshes the value texts; the selection is left as it is.
        /// </summary>
        public void Show()
        {
            ActualizeValues();
        }

        /// <summary>
        /// player must be 0 or 1; any other index throws IndexOutOfRangeException.
        /// </summary>
        public void SelectPlayerControlsButton( int player )
        {
            PlayerControlsButtonArray[ player ].Select();
        }

        /// <summary>
        /// Clears only the two controller buttons; the four toggle buttons keep their selection.
        /// </summary>
        public void UnselectAll()
        {
            foreach( SwitchButton button in PlayerControlsButtonArray )
            {
                button.Unselect();
            }
        }

        /// <summary>
        /// Up and Down walk one column: the Game tab button, player 1, player 2, warnings, HUD
        /// mode, hero collision, font size, then the popup's Close button. Up from Close or Reset
        /// comes back to font size. If neither this tab nor Close or Reset holds the selection, the
        /// keys do nothing here.
        /// </summary>
        private void ParseInput()
        {
            if( _shopMenu.KeyPressed( ShopMenuKeys.MoveUp, true ) )
            {
                if( PlayerControlsButtonArray[ 1 ].IsSelected )
                {
                    PlayerControlsButtonArray[ 1 ].IsSelected = false;
                    SelectPlayerControlsButton( 0 );
                }
                else if( PlayerControlsButtonArray[ 0 ].IsSelected )
                {
                    PlayerControlsButtonArray[ 0 ].IsSelected = false;
                    // Up from player 1 leaves the tab and selects the popup's Game tab button.
                    _popupMenu.TabButtonGame.Select( true );

                }
                else if( _buttonWarnings.IsSelected )
                {
                    _buttonWarnings.Unselect();
                    PlayerControlsButtonArray[ 1 ].Select();
                }
                else if( _buttonHUDMode.IsSelected )
                {
                    _buttonHUDMode.Unselect();
                    _buttonWarnings.Select();
                }
                else if( _buttonHeroColisoid.IsSelected )
                {
                    _buttonHeroColisoid.Unselect();
                    _buttonHUDMode.Select();
                }
                else if( _buttonFontSize.IsSelected )
                {
                    _buttonFontSize.Unselect();
                    _buttonHeroColisoid.Select();
                }
                else if( _popupMenu.ButtonClose.IsSelected || _popupMenu.ButtonReset.IsSelected )
                {
                    _popupMenu.ButtonClose.Unselect();
                    _popupMenu.ButtonReset.Unselect();
                    _buttonFontSize.Select();
                }
            }
            else if( _shopMenu.KeyPressed( ShopMenuKeys.MoveDown, true ) )
            {
                if( PlayerControlsButtonArray[ 0 ].IsSelected )
                {
                    PlayerControlsButtonArray[ 0 ].Unselect();
                    PlayerControlsButtonArray[ 1 ].Select();
                }
                else if( PlayerControlsButtonArray[ 1 ].IsSelected )
                {
                    PlayerControlsButtonArray[ 1 ].Unselect();
                    _buttonWarnings.Select();
                }
                else if( _buttonWarnings.IsSelected )
                {
                    _buttonWarnings.Unselect();
                    _buttonHUDMode.Select();
                }
                else if( _buttonHUDMode.IsSelected )
                {
                    _buttonHUDMode.Unselect();
                    _buttonHeroColisoid.Select();
                }
                else if( _buttonHeroColisoid.IsSelected )
                {
                    _buttonHeroColisoid.Unselect();
                    _buttonFontSize.Select();
                }
                else if( _buttonFontSize.IsSelected )
                {
                    _buttonFontSize.Unselect();
                    // Down from font size leaves the tab for the popup's Close button.
                    _popupMenu.ButtonClose.Select( true );
                }
            }
        }

        /// <summary>
        /// Input is handled first, then the tab copies the popup's Color and updates each button.
        /// </summary>
        public void Update( float elapsedTime )
        {
            ParseInput();

            Color = _popupMenu.Color;
            _buttonWarnings.Update( elapsedTime );
            _buttonHUDMode.Update( elapsedTime );
            _buttonHeroColisoid.Update( elapsedTime );
            _buttonFontSize.Update( elapsedTime );

            for( int i = 0; i < 2; i++ )
            {
                SwitchButton button = PlayerControlsButtonArray[ i ];
                button.Update( elapsedTime );

                // The clash test does not depend on i, so when both players use Mouse, both
                // buttons turn red. Otherwise a Gamepad whose pad number is not connected is drawn
                // grey at alpha 200, and everything else uses the normal value colour.
                if( Options.PlayerController[ 0 ] == Options.PlayerController[ 1 ] && Options.PlayerController[ 0 ] == GameInput.PlayerControllerEnum.Mouse )
                {
                    button.TextColor = new Color( 255, 0, 0 );
                }
                else if( Options.PlayerController[ i ] == GameInput.PlayerControllerEnum.Gamepad && ! GameInput.IsGamepadConnected( Options.GamePadNumber[ i ] ) )
                {
                    button.TextColor = new Color( 100, 100, 100, 200 );
                }
                else
                {
                    button.TextColor = ShopMenu.FONT_COLOR_PARAM_VALUE;
                }
            }

            // A player left on Gamepad with a negative pad number is retried on every frame. The
            // text is refreshed only once the lookup returns a pad, so the button changes from the
            // bare gamepad text to the numbered one as soon as a pad is found.
            if( Options.PlayerController[ 0 ] == GameInput.PlayerControllerEnum.Gamepad && Options.GamePadNumber[ 0 ] < 0 )
            {
                Options.GamePadNumber[ 0 ] = GameInput.GetFirstConnectedGamePad( Options.GamePadNumber[ 1 ] );
                if( Options.GamePadNumber[ 0 ] >= 0 )
                {
                    ActualizeValues();
                }
            }
            if( Options.PlayerController[ 1 ] == GameInput.PlayerControllerEnum.Gamepad && Options.GamePadNumber[ 1 ] < 0 )
            {
                Options.GamePadNumber[ 1 ] = GameInput.GetFirstConnectedGamePad( Options.GamePadNumber[ 0 ] );
                if( Options.GamePadNumber[ 1 ] >= 0 )
                {
                    ActualizeValues();
                }
            }
        }

        /// <summary>
        /// Draws both controller buttons and then the four toggles, each at the position set in the
        /// constructor.
        /// </summary>
        public void Draw()
        {
            foreach( SwitchButton button in PlayerControlsButtonArray )
            {
                button.Draw();
            }
            _buttonWarnings.Draw();
            _buttonHeroColisoid.Draw();
            _buttonHUDMode.Draw();
            _buttonFontSize.Draw();
        }
    }
}
