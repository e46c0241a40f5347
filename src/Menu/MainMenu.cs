/*
 * Runs the title menu. Show loads a separate menu level and resets every fade and timer, then
 * Update and Draw run each frame until Hide fades the screen to black and passes control to the
 * loading screen. Update first applies any pending profile reload and advances the level, with
 * GameCore.GameLevel swapped in and then restored. It then fades the buttons in once the heroes
 * have launched, routes key and pad input, and updates the quit dialog, new game wizard, profile
 * selector, leaderboard and credits. The order of _buttonList sets both the screen layout and
 * arrow-key navigation. One opacity value is shared by the buttons, the creator logo and the
 * player info line.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.JnG;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel.Menu
{
    public class MainMenu
    {
        /// <summary>
        /// The same object the shop menu holds, assigned in the constructor and not created here.
        /// </summary>
        public Cursor Cursor { get; private set; }

        /// <summary>
        /// Visible after Show, Hiding after Hide, and Hidden once the black fade completes. Hiding
        /// and Hidden are set through SetState, so reaching Hidden also releases the level.
        /// </summary>
        public MainMenuStateEnum State;

        /// <summary>
        /// Built by Show from the menu level file. SetState drops it when the menu becomes Hidden
        /// while the editor is disabled.
        /// </summary>
        public GameLevel Level;
        public YesNoDialog YesNoDialogQuitGame;
        public NewGameWizard NewGameWizard;
        public ProfileSelector ProfileSelector;
        public ScreenLeaderboard ScreenLeaderboard;
        public SpriteAtlas AtlasRigLogo;
        public SpriteAtlas AtlasProfileSlot;
        /// <summary>
        /// Copy of GameJnG.HeroList. Update recopies it every frame unless a reload has just
        /// rebuilt it, and every hero loop in this class iterates it.
        /// </summary>
        public Hero[] MyHeroArray;
        public Credits Credits;
        /// <summary>
        /// Request slot read at the start of the next Update. A non-null value triggers
        /// ReloadHeroProfile for its Number and is then cleared, so the reload runs before the rest
        /// of that frame.
        /// </summary>
        public SaveGameInfo SwitchToSaveGameInfo;
        /// <summary>
        /// Only whether this is null matters. Update reloads the current GameJnG.SaveGameNumber and
        /// never reads the stored hero.
        /// </summary>
        public Hero ReloadProfileByHero;

        ShopMenu _shopMenu;
        Button _buttonContinue;
        Button _buttonChooseProfile;
        Button _buttonOptions;
        Button _buttonQuit;
        Button _buttonCredits;
        Button _buttonLeaderboards;

        /// <summary>
        /// Opacity, from 0 to 1, of the black full-screen rectangle drawn last in Draw. Hide raises
        /// its target to 1, and reaching 1 while Hiding ends the menu.
        /// </summary>
        float _fadeEffectAlpha;
        float _targetFadeEffectAlpha;

        /// <summary>
        /// Current and target opacity of the hint line. Update resets the target to 0 every frame
        /// and only SetHintText raises it, so the line fades out as soon as no button asks for a
        /// hint.
        /// </summary>
        float _hintLinetAlphaFactor;
        float _targetHintLineAlphaFactor;
        string _hintText;

        /// <summary>
        /// Delay in seconds before the buttons start fading, then the button opacity on a 0 to 255
        /// scale and its target. The same opacity is reused for the creator logo, the player info
        /// line and the Mia label.
        /// </summary>
        float _buttonFadeTimer;
        float _buttonFadeAlpha;
        float _buttonTargetFadeAlpha;

        /// <summary>
        /// Phases that grow with elapsed time and feed the sine calls in DrawRigLogo.
        /// </summary>
        float _rigLogoScaleFactor;
        float _rigLogoRotatiomFactor;

        /// <summary>
        /// Object with Id jng2_logo on the menu level's logo layer. Its part states are switched
        /// for the intro and while the leaderboard is open.
        /// </summary>
        GameObject _logoObject;

        /// <summary>
        /// The index of each button sets both its arrow-key neighbours and its screen position. The
        /// order is Continue, Choose profile, Options, Leaderboards when present, Credits, Quit.
        /// </summary>
        List<Button> _buttonList;

        /// <summary>
        /// _isIntroStarted makes the logo intro run only once, and _isHeroStarted gates the button
        /// fade-in. _heroStartTimer counts down the seconds after the global fade before the heroes
        /// launch.
        /// </summary>
        bool _isIntroStarted;
        bool _isHeroStarted;
        float _heroStartTimer;

        /// <summary>
        /// _wasDefaultButtonSelected limits the default selection to the first completed fade-in
        /// after Show. _wasInitialized marks that the first Update after Show has already forced
        /// the pad controller.
        /// </summary>
        bool _wasDefaultButtonSelected;
        bool _wasInitialized;

        /// <summary>
        /// Button to reselect when the buttons fade back in after Credits or the leaderboard close.
        /// </summary>
        Button _selectAfterFadeInButton;

        WelcomeScreen _welcomeScreen;
        /// <summary>
        /// False until ShowWelcomeScreen creates the screen. While true, Update and Draw handle
        /// only the welcome screen and return early.
        /// </summary>
        bool IsWelcomeScreeVisible => _welcomeScreen != null && (_welcomeScreen.State) != WelcomeScreen.StateEnum.Hidden;

        /// <summary>
        /// True while any of the three full sub screens is open, which blocks input and button
        /// clicks. Credits and the quit dialog are checked separately wherever they matter.
        /// </summary>
        public bool IsAnyMainMenuScreenVisible => NewGameWizard.State != NewGameWizard.WizardStateEnum.Hidden
                                               || ProfileSelector.State != ProfileSelectorStateEnum.Hidden
                                               || ScreenLeaderboard.State != ScreenLeaderBoardStateEnum.Hidden;

        /// <summary>
        /// Builds the buttons in list order and hooks their click handlers, while captions stay
        /// empty until SetTexts. The leaderboard button is always created because SetTexts and the
        /// hint chain read it. It joins _buttonList, and so becomes drawn and reachable, only when
        /// GameCore.SteamManager.IsInitialized is true, which switches the layout between five and
        /// six buttons.
        /// </summary>
        public MainMenu(ShopMenu shopMenu)
        {
            _shopMenu = shopMenu;
            Cursor = _shopMenu.Cursor;

            _buttonList = new List<Button>();

            _buttonContinue = new Button(_shopMenu, ShopButtonType.Big);
            _buttonContinue.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
            _buttonContinue.OnClick += OnContinueButtonClick;
            _buttonList.Add(_buttonContinue);

            _buttonChooseProfile = new Button(_shopMenu, ShopButtonType.Big);
            _buttonChooseProfile.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
            _buttonChooseProfile.OnClick += OnChooseProfileButtonClick;
            _buttonList.Add(_buttonChooseProfile);

            _buttonOptions = new Button(_shopMenu, ShopButtonType.Big);
            _buttonOptions.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
            _buttonOptions.OnClick += OnOptionsButtonClick;
            _buttonList.Add(_buttonOptions);

            _buttonLeaderboards = new Button(_shopMenu, ShopButtonType.Big);
            _buttonLeaderboards.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
            _buttonLeaderboards.OnClick += OnLeaderboardsButtonClick;
            _buttonLeaderboards.HasPressEffectEnabled = true;
            if (GameCore.SteamManager.IsInitialized)
            {
                _buttonList.Add(_buttonLeaderboards);
            }

            _buttonCredits = new Button(_shopMenu, ShopButtonType.Big);
            _buttonCredits.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
            _buttonCredits.OnClick += OnCreditsButtonClick;
            _buttonCredits.HasPressEffectEnabled = true;
            _buttonList.Add(_buttonCredits);

            _buttonQuit = new Button(_shopMenu, ShopButtonType.Big);
            _buttonQuit.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
            _buttonQuit.OnClick += OnQuitButtonClick;
            _buttonQuit.HasPressEffectEnabled = true;
            _buttonList.Add(_buttonQuit);

            // Yes exits the game, and No gives focus back to the Quit button for non-mouse
            // controllers.
            YesNoDialogQuitGame = new YesNoDialog(_shopMenu, "yes_no_quit_game");
            YesNoDialogQuitGame.OnYesButtonPressed += OnQuitYesButtonPressed;
            YesNoDialogQuitGame.OnNoButtonPressed += OnQuitNoButtonPressed;

            NewGameWizard = new NewGameWizard(_shopMenu, this);

            ProfileSelector = new ProfileSelector(_shopMenu, this);

            ScreenLeaderboard = new ScreenLeaderboard(_shopMenu, this);

            // AtlasRigLogo frame 0 is both measured and drawn by DrawRigLogo.
            AtlasRigLogo = GameCore.GetSpriteAtlas("rig_logo", true);
            AtlasProfileSlot = GameCore.GetSpriteAtlas("profile_slot", true);

            Credits = new Credits(this, _shopMenu.FontDefault);
        }

        /// <summary>
        /// Continue is disabled when there is no save game number (see Update), so a click then
        /// does nothing. Otherwise Hide starts the fade that leads to the loading screen.
        /// </summary>
        private void OnContinueButtonClick(Button button)
        {
            if (!button.IsDisabled)
            {
                Hide();
            }
        }

        /// <summary>
        /// Opening the selector also starts every hero's fly-out autopilot. The button is
        /// unselected so no highlight remains while the selector covers the menu.
        /// </summary>
        private void OnChooseProfileButtonClick(Button button)
        {
            ProfileSelector.Show();

            foreach (var hero in MyHeroArray)
            {
                hero.StartAutopilotFlyOutMainMenu();
            }

            button.Unselect();
        }

        private void OnModsButtonClick(Button button)
        {

        }

        /// <summary>
        /// Remembering the Credits button lets Update reselect it, without sound, when the buttons
        /// fade back in after the credits close.
        /// </summary>
        private void OnCreditsButtonClick(Button button)
        {
            Credits.Show();
            _buttonCredits.Unselect();
            _selectAfterFadeInButton = _buttonCredits;

            foreach (var hero in MyHeroArray)
            {
                hero.StartAutopilotFlyOutMainMenu();
            }

            GameCore.PlaySound("menu_yesno_show", 100f);
        }

        /// <summary>
        /// Also reached from the CancelAll key in ParseInput, which calls Click on this button.
        /// </summary>
        private void OnOptionsButtonClick(Button button)
        {
            button.Unselect();
            GameJnG.PopupMenuOptions.Show();
        }

        /// <summary>
        /// Unselecting first leaves no highlight behind the dialog, and OnQuitNoButtonPressed
        /// restores it.
        /// </summary>
        private void OnQuitButtonClick(Button button)
        {
            button.Unselect();
            YesNoDialogQuitGame.Show();
        }

        private void OnWebPageButtonClick(Button button)
        {
            GameCore.SteamManager.ShowWebPage("https://steamcommunity.com/app/STEAM_APP_ID/discussions/", "http://www.game-studio.example/contact.php");
        }

        private void OnQuitYesButtonPressed()
        {
            _shopMenu.GameCore.GameExit(0);
        }

        /// <summary>
        /// Mouse users point at buttons directly, so the Quit button is reselected only for keys or
        /// pad. Its index depends on whether the leaderboard button is in the list, hence IndexOf
        /// instead of a fixed number.
        /// </summary>
        private void OnQuitNoButtonPressed()
        {
            if (_shopMenu.CurrentController != GameInput.ControllerTypeEnum.Mouse)
            {
                SelectButton(_buttonList.IndexOf(_buttonQuit));
            }
        }

        /// <summary>
        /// As with Credits, the heroes fly out and the button is remembered so it is reselected
        /// after the leaderboard closes.
        /// </summary>
        private void OnLeaderboardsButtonClick(Button button)
        {
            foreach (var hero in MyHeroArray)
            {
                hero.StartAutopilotFlyOutMainMenu();
            }

            GameCore.PlaySound("menu_yesno_show", 100f);
            ScreenLeaderboard.Show(GameJnG.GameMode, GameJnG.PlayerCount, true);
            _selectAfterFadeInButton = _buttonLeaderboards;
        }

        /// <summary>
        /// Continue is labelled as a new game when the profile is not Mia and either this is the
        /// first level try or the save game number is 0 or less. For example, Mia being true always
        /// gives the continue label. The hint chosen in Update uses a separate test whose
        /// conditions are in a different order.
        /// </summary>
        public void SetTexts()
        {
            if (!GameJnG.Mia && (GameJnG.IsFirstLevelTry || GameJnG.SaveGameNumber <= 0))
            {
                _buttonContinue.Caption = TextBundle.GetText("button_new_game");
            }
            else
            {
                _buttonContinue.Caption = TextBundle.GetText("button_continue_game");
            }

            _buttonChooseProfile.Caption = TextBundle.GetText("button_choose_profile");
            _buttonOptions.Caption = TextBundle.GetText("button_options");
            _buttonQuit.Caption = TextBundle.GetText("button_quit_game");
            _buttonCredits.Caption = TextBundle.GetText("button_credits");
            _buttonLeaderboards.Caption = TextBundle.GetText("button_leaderboards");

            // Each sub screen refreshes its own captions in the same call.
            YesNoDialogQuitGame.SetTexts();
            NewGameWizard.SetTexts();
            ProfileSelector.SetTexts();
            ScreenLeaderboard.SetTexts();
        }

        /// <summary>
        /// This raises the target only for the current frame, because Update resets it to 0 before
        /// picking a hint, so it must be called every frame to keep the line visible.
        /// </summary>
        public void SetHintText(string textId)
        {
            _hintText = TextBundle.GetText(textId);
            _targetHintLineAlphaFactor = 1f;
        }

        /// <summary>
        /// Sets the menu up from scratch. It stops all sound, loads the menu level during the
        /// Loading phase, points GameLevel and CurrentLevel at it and gives it the shared hero
        /// list. A failed load is only logged, and the steps after it still run.
        /// </summary>
        public void Show()
        {
            GameCore.SoundSystem.StopAll();
            GameCore.SetGCPhase(GCPhase.Loading);

            Level = new GameLevel();
            Level.Init();
            GameCore.GameLevel = Level;
            if (!Level.LoadFromFile("level/shop/main_menu/level.txt"))
            {
                GameCore.LogErr("Unable to load main menu level");
            }
            GameCore.CurrentLevel = Level;
            Level.HeroList = GameJnG.HeroList;

            // MyHeroArray is replaced only when there is at least one hero. With a null or empty
            // list it keeps its previous contents.
            if (GameJnG.HeroList != null && GameJnG.HeroList.Count >= 1)
            {
                MyHeroArray = new Hero[GameJnG.HeroList.Count];
                GameJnG.HeroList.CopyTo(MyHeroArray);
            }

            // The phase moves to Menu only after Begin has run on the level.
            Level.Begin();
            GameCore.UpdateHeroes = true;
            GameCore.SetGCPhase(GCPhase.Menu);

            Layer layer = Level.GetLayerById("logo");
            _logoObject = layer.GameObjectList.FirstOrDefault(go => Utils.Equals(go.Id, "jng2_logo"));

            // State is assigned directly rather than through SetState, so entering Visible never
            // touches the level cleanup.
            State = MainMenuStateEnum.Visible;

            ScreenLeaderboard.State = ScreenLeaderBoardStateEnum.Hidden;

            // The screen starts with no black overlay and no hint. The buttons wait 1 second, then
            // fade toward full opacity 255.
            _targetFadeEffectAlpha = 0f;
            _fadeEffectAlpha = 0f;

            _hintLinetAlphaFactor = 0f;

            _buttonFadeTimer = 1f;
            _buttonTargetFadeAlpha = 255f;

            _hintText = null;

            SwitchToSaveGameInfo = null;
            ReloadProfileByHero = null;

            // Heroes wait 2 seconds after the global fade finishes before launching. The buttons
            // also need _buttonFadeTimer at 0, and since both delays run together, the later one
            // decides.
            _isIntroStarted = false;
            _isHeroStarted = false;
            _heroStartTimer = 2f;

            _shopMenu.GameCore.Pause(false);

            UnselectAll();

            // Clearing these makes Update choose a default button again and force the pad
            // controller on its first frame.
            _wasDefaultButtonSelected = false;
            _wasInitialized = false;

            // Recomputed here because SetTexts, the Continue hint and the start-game branch in
            // Update all read it.
            GameJnG.IsFirstLevelTry = GameJnG.GetIsFirstLevelTry();
            GameJnG.IsDrunkenEffectEnabled = false;

            SetTexts();
        }

        /// <summary>
        /// The welcome screen is created on first use and then reused. While its state is not
        /// Hidden it takes over Update and Draw.
        /// </summary>
        public void ShowWelcomeScreen()
        {
            if(_welcomeScreen == null)
            {
                _welcomeScreen = new WelcomeScreen(_shopMenu);
            }

            _welcomeScreen.Show();
        }

        private void UnselectAll()
        {
            foreach (var button in _buttonList)
            {
                button.Unselect();
            }
        }

        /// <summary>
        /// The black overlay target goes to 1, the button target goes to 0 with no delay, and the
        /// heroes fly out. The switch to Hidden and to the loading screen happens later in Update,
        /// once the overlay is fully opaque.
        /// </summary>
        public void Hide()
        {
            SetState(MainMenuStateEnum.Hiding);

            _targetFadeEffectAlpha = 1f;

            _buttonFadeTimer = 0f;
            _buttonTargetFadeAlpha = 0f;

            foreach (var hero in MyHeroArray)
            {
                 hero.StartAutopilotFlyOutMainMenu();
            }
        }

        /// <summary>
        /// Selects exactly one button and unselects the rest. An index outside the list, such as -1
        /// from IndexOf, leaves every button unselected.
        /// </summary>
        public void SelectButton(int index, bool bPlaySound = true)
        {
            for (int i = 0; i < _buttonList.Count; i++)
            {
                if (i == index)
                {
                    _buttonList[i].Select(bPlaySound);
                }
                else
                {
                    _buttonList[i].Unselect();
                }
            }
        }

        /// <summary>
        /// Moves the selection on key presses with wrap-around, treating a list of more than five
        /// buttons as two columns of three.
        /// </summary>
        private void ParseInput()
        {
            var buttonAction = false;

            GameJnG.CheckControlerUnplugged(true);

            // CancelAll acts like clicking Options, which opens the options popup.
            if (_shopMenu.KeyPressed(ShopMenuKeys.CancelAll, true))
            {
                _buttonOptions.Click();
            }

            // Up from the first button wraps to the last, so with six buttons Up on Continue lands
            // on Quit.
            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp, true))
            {
                for (int i = 0; i < _buttonList.Count; i++)
                {
                    Button button = _buttonList[i];
                    if (button.IsSelected)
                    {
                        button.Unselect();
                        if (i == 0)
                        {
                            _buttonList[_buttonList.Count - 1].Select();
                        }
                        else
                        {
                            _buttonList[i - 1].Select();
                        }

                        buttonAction = true;
                        break;
                    }
                }
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown, true))
            {
                // Down from the last button wraps to the first.
                for (int i = 0; i < _buttonList.Count; i++)
                {
                    Button button = _buttonList[i];
                    if (button.IsSelected)
                    {
                        button.Unselect();
                        if (i < (_buttonList.Count - 1))
                        {
                            _buttonList[i + 1].Select();
                        }
                        else
                        {
                            _buttonList[0].Select();
                        }

                        buttonAction = true;
                        break;
                    }
                }
            }
            else if (_buttonList.Count > 5)
            {
                // Left and right exist only in the two-column layout. Right moves index i in the
                // first column to i + 3, for example Options at 2 to Quit at 5, and falls back to
                // the last button if there is no partner. Left moves back by 3.
                if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight, true))
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Button button = _buttonList[i];
                        if (button.IsSelected)
                        {
                            button.Unselect();
                            if (_buttonList.Count > (i + 3))
                            {
                                _buttonList[i + 3].Select();
                            }
                            else
                            {
                                _buttonList[_buttonList.Count - 1].Select();
                            }

                            buttonAction = true;
                            break;
                        }
                    }
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, true))
                {
                    for (int i = 3; i < _buttonList.Count; i++)
                    {
                        Button button = _buttonList[i];
                        if (button.IsSelected)
                        {
                            button.Unselect();
                            _buttonList[i - 3].Select();
                            buttonAction = true;
                            break;
                        }
                    }
                }
            }

            // When no move happened and nothing is selected, a direction key picks a starting
            // button. Down, left or right select Continue, and up selects Quit. Here KeyPressed is
            // queried with false as its second argument.
            if (!buttonAction && !IsAnyItemSelected())
            {
                if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown, false) ||
                    _shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, false) ||
                    _shopMenu.KeyPressed(ShopMenuKeys.MoveRight, false)
                    )
                {
                    _buttonContinue.Select();
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp, false))
                {
                    _buttonQuit.Select();
                }
            }
        }

        public bool IsAnyItemSelected()
        {
            foreach (var button in _buttonList)
            {
                if (button.IsSelected)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the given save game and rebuilds each hero's small ship at the position its old
        /// ship had, then starts the menu autopilot. Positions are captured before SaveGame.Load,
        /// and the hero list is read again afterwards. If one hero was listed before and two after,
        /// the second ship starts at (0, 0).
        /// </summary>
        public void ReloadHeroProfile(int number)
        {
            Vector2[] positions = new Vector2[GameJnG.HeroList.Count];

            for (int i = 0; i < GameJnG.HeroList.Count; i++)
            {
                positions[i] = GameJnG.HeroList[i].MyObject != null ? GameJnG.HeroList[i].MyObject.Position : new Vector2(0f, 0f);
            }

            SaveGame.Load(number, true);

            MyHeroArray = new Hero[GameJnG.HeroList.Count];

            for (int i = 0; i < GameJnG.HeroList.Count; i++)
            {
                Hero hero = GameJnG.HeroList[i];
                MyHeroArray[i] = hero;

                hero.RebuildShipConfiguration();

                Vector2 position = positions.Length > i ? positions[i] : new Vector2(0f, 0f);
                hero.CreateSmallShip(Level.MainLayer, position);
                hero.StartAutopilotMainMenu();
            }
        }

        /// <summary>
        /// Acts only on a real change. Entering Hidden clears and drops the level unless the editor
        /// is enabled, and Level then stays null until the next Show.
        /// </summary>
        public void SetState(MainMenuStateEnum state)
        {
            if (State != state)
            {
                State = state;

                if (state == MainMenuStateEnum.Hidden && !GameCore.IsEditorEnabled)
                {
                    Level.ClearAll();
                    Level = null;
                }
            }
        }

        /// <summary>
        /// Runs once per frame, and the order matters. Pending reloads run first so the rest of the
        /// frame sees the new heroes, the level updates before the buttons, and the black-fade
        /// check that can hide the menu runs before the sub screens update.
        /// </summary>
        public void Update(float elapsedTime)
        {
            // Both values are reset each frame, then rebuilt from whatever the buttons and sub
            // screens set later in this call.
            _shopMenu.CursorType = CursorTypeEnum.NoAction;
            _targetHintLineAlphaFactor = 0f;

            if (SwitchToSaveGameInfo != null)
            {
                ReloadHeroProfile(SwitchToSaveGameInfo.Number);
                SwitchToSaveGameInfo = null;
            }

            if (ReloadProfileByHero != null)
            {
                ReloadHeroProfile(GameJnG.SaveGameNumber);
                ReloadProfileByHero = null;
            }
            else
            {
                // Without a pending reload, the array is recopied from the shared hero list every
                // frame.
                MyHeroArray = new Hero[GameJnG.HeroList.Count];
                GameJnG.HeroList.CopyTo(MyHeroArray);
            }

            // On the welcome screen, only the cursor, the input and that screen are updated.
            // Heroes are held at x -300, left of the 0 to 1920 screen used elsewhere.
            if (IsWelcomeScreeVisible)
            {
                Cursor.Update(elapsedTime);
                _shopMenu.ShopInput.Update(elapsedTime);
                _welcomeScreen.Update(elapsedTime);

                foreach (var hero in MyHeroArray)
                {
                    hero.MyObject?.SetPosition(-300f, 540f);
                }

                return;
            }


            // GameLevel is swapped to the menu level for the update and then restored, so any code
            // reading that global during Level.Update sees this level.
            var g = GameCore.GameLevel;
            GameCore.GameLevel = Level;
            Level.Camera.SetViewPort(GameCore.MainViewPort);
            Level.Update(elapsedTime);
            GameCore.GameLevel = g;

            GameCore.UseShopLightMaps = true;
            _shopMenu.ShopInput.Update(elapsedTime);
            _shopMenu.OnlyOneKeyPressedProtection = false;


            if(GameJnG.PopupMenuOptions.State != ShopMenuState.Hidden)
            {
                GameJnG.PopupMenuOptions.Update(elapsedTime);
            }

            Cursor.Update(elapsedTime);

            // On the first frame after Show the controller is forced to GamePad and the cursor
            // move flag is cleared. Draw shows the mouse cursor only while the controller is
            // Mouse.
            if (!_wasInitialized)
            {
                Cursor.IsPositionChanged = false;
                _shopMenu.CurrentController = GameInput.ControllerTypeEnum.GamePad;
                _wasInitialized = true;
            }

            // While credits, the profile selector or the leaderboard are open, the buttons fade
            // out at 700 per second, about 0.36 s from 255. Otherwise the 1 second delay counts
            // down first, and only once the heroes have launched do the buttons fade toward the
            // target at 500 per second, about 0.51 s from 0 to 255.
            if (Credits.State == CreditsStateEnum.Visible || ProfileSelector.State != ProfileSelectorStateEnum.Hidden || ScreenLeaderboard.State != ScreenLeaderBoardStateEnum.Hidden)
            {
                Utils.ChangeValueToTarget(ref _buttonFadeAlpha, 0f, 700f * elapsedTime);
            }
            else if (Utils.ChangeValueToTarget(ref _buttonFadeTimer, 0f, elapsedTime) && _isHeroStarted)
            {
                if (Utils.ChangeValueToTarget(ref _buttonFadeAlpha, _buttonTargetFadeAlpha, 500f * elapsedTime))
                {
                    // Once the fade is treated as reached, a button remembered from Credits or the
                    // leaderboard takes priority. Otherwise the default is chosen once per Show:
                    // Continue when it is enabled, else Choose profile. The target check skips
                    // this while Hide is fading the buttons to 0.
                    if (_selectAfterFadeInButton != null)
                    {
                        _selectAfterFadeInButton.Select(false);
                        _selectAfterFadeInButton = null;
                    }
                    else if (!_wasDefaultButtonSelected && _buttonTargetFadeAlpha > 0f)
                    {
                        if (!_buttonContinue.IsDisabled)
                        {
                            _buttonContinue.Select(false);
                        }
                        else
                        {
                            _buttonChooseProfile.Select(false);
                        }

                        _wasDefaultButtonSelected = true;
                    }
                }
            }

            // Keys are processed only while the buttons are at least partly visible and nothing
            // covers them: console, quit dialog, any popup or a full sub screen.
            if (_buttonFadeAlpha > 0f && !GameCore.Console.IsActive && YesNoDialogQuitGame.State == ShopMenuState.Hidden && !GameJnG.ShopMenu.IsAnyPopupMenuVisible && !IsAnyMainMenuScreenVisible)
            {
                ParseInput();
            }

            for (int i = 0; i < _buttonList.Count; i++)
            {
                Button button = _buttonList[i];

                // The float opacity is truncated to a byte, so 254.9 becomes 254. That keeps input
                // disabled, since clicks are accepted only at exactly 255.
                button.Alpha = (byte)_buttonFadeAlpha;

                if (button.Alpha < 255 || _shopMenu.IsAnyPopupMenuVisible || IsAnyMainMenuScreenVisible)
                {
                    button.IsInputEnabled = false;
                }
                else
                {
                    button.IsInputEnabled = true;
                }

                // Six buttons form two columns of three, 55 pixels apart, at x 838 and x 1082
                // starting from y 770. For example, index 4 sits at (1082, 825). With five or
                // fewer buttons they stack in one column at x 960, starting at y 750.
                if (_buttonList.Count >= 6)
                {
                    if (i < 3)
                    {
                        button.Position = new Vector2(838f, 770 + i * 55);
                    }
                    else
                    {
                        button.Position = new Vector2(1082f, 770 + (i - 3) * 55);
                    }
                }
                else
                {
                    button.Position = new Vector2(960f, 750 + i * 55);
                }

                button.Update(elapsedTime);
            }

            // Re-evaluated every frame so Continue tracks the current save game number.
            _buttonContinue.IsDisabled = GameJnG.SaveGameNumber <= 0;

            // The overlay fades in at 3 per second, about 0.33 s to full black. Reaching it while
            // Hiding ends the menu and picks where to go next.
            if (Utils.ChangeValueToTarget(ref _fadeEffectAlpha, _targetFadeEffectAlpha, 3f * elapsedTime))
            {
                if (State == MainMenuStateEnum.Hiding)
                {
                    SetState(MainMenuStateEnum.Hidden);

                    _buttonFadeAlpha = 0f;

                    // Start the game
                    if (!GameJnG.Mia && GameJnG.IsFirstLevelTry)
                    {
                        // A first try on a profile that is not Mia goes straight into play.
                        // HardCore builds a shop offer for the current stage and opens the loading
                        // screen with no level data, while other modes load the first level of the
                        // first stage. Every other case opens the loading screen with null and
                        // true.
                        if (GameJnG.GameMode == GameModeEnum.HardCore)
                        {
                            GameJnG.ShopOffer.Build(GameJnG.StageNumber, 999999);
                            GameJnG.LoadingScreen.Show(null, true);
                        }
                        else
                        {
                            GameJnG.LoadingScreen.Show(GameJnG.Campaign.StageDataList[0].LevelDataList[0], false);
                        }
                    }
                    else
                    {
                        GameJnG.LoadingScreen.Show(null, true);
                    }
                }
            }


            //Update screens
            if (YesNoDialogQuitGame.State != ShopMenuState.Hidden)
            {
                YesNoDialogQuitGame.Update(elapsedTime);
            }

            if (NewGameWizard.State != NewGameWizard.WizardStateEnum.Hidden)
            {
                NewGameWizard.Update(elapsedTime);
            }

            if (ProfileSelector.State != ProfileSelectorStateEnum.Hidden)
            {
                ProfileSelector.Update(elapsedTime);
            }

            if (ScreenLeaderboard.State != ScreenLeaderBoardStateEnum.Hidden)
            {
                ScreenLeaderboard.Update(elapsedTime);
            }

            // Credits force the Unselect cursor. Otherwise the cursor shows the type collected
            // this frame, which started as NoAction.
            if (Credits.State != CreditsStateEnum.Hidden)
            {
                Cursor.SetCursorType(CursorTypeEnum.Unselect);
            }
            else
            {
                Cursor.SetCursorType(_shopMenu.CursorType);
            }

            // Only the first selected button in this chain sets the hint. For Continue the save
            // game number is checked first, so with no save game the disabled hint wins whatever
            // Mia is. The leaderboard hint is withheld while its screen is open.
            if (Credits.State != CreditsStateEnum.Hidden)
            {
                _targetHintLineAlphaFactor = 0f;
            }
            else if (_buttonContinue.IsSelected)
            {
                if (GameJnG.SaveGameNumber <= 0)
                {
                    SetHintText("hint_main_new_game_disabled");
                }
                else if (!GameJnG.Mia && GameJnG.IsFirstLevelTry)
                {
                    SetHintText("hint_main_new_game");
                }
                else
                {
                    SetHintText("hint_main_continue");
                }
            }
            else if (_buttonChooseProfile.IsSelected)
            {
                SetHintText("hint_main_choose_profile");
            }
            else if (_buttonOptions.IsSelected)
            {
                SetHintText("hint_main_options");
            }
            else if (_buttonQuit.IsSelected)
            {
                SetHintText("hint_main_quit");
            }
            else if (_buttonCredits.IsSelected)
            {
                SetHintText("hint_main_credits");
            }
            else if (_buttonLeaderboards.IsSelected)
            {
                if (ScreenLeaderboard.State == ScreenLeaderBoardStateEnum.Hidden)
                {
                    SetHintText("hint_main_leaderboards");
                }
            }

            // Once the menu is Hidden, the hint opacity stays at its last value.
            if (State != MainMenuStateEnum.Hidden)
            {
                Utils.ChangeValueToTarget(ref _hintLinetAlphaFactor, _targetHintLineAlphaFactor, 4f * elapsedTime);
            }

            // At these rates the logo scale repeats about every 6.3 s and the tilt about every 4.2
            // s.
            _rigLogoScaleFactor += 1f * elapsedTime;
            _rigLogoRotatiomFactor += 1.5f * elapsedTime;

            //Update Credits
            if (Credits.State != CreditsStateEnum.Hidden)
            {
                Credits.Update(elapsedTime);
            }
            else
            {
                // With no save game number the heroes' small ships are destroyed. Otherwise any
                // hero whose ship is missing or destroyed gets RecreateSmallShip set.
                if (GameJnG.SaveGameNumber <= 0)
                {
                    foreach (var hero in MyHeroArray)
                    {
                        hero.DestroySmallShip();
                    }
                }
                else
                {
                    foreach (var hero in MyHeroArray)
                    {
                        if (hero.MyObject == null || hero.MyObject.IsDestroyed)
                        {
                            hero.RecreateSmallShip = true;
                        }
                    }
                }
            }

            _shopMenu.RenderLightMaps();

            // The logo intro starts once, after the global fade finishes. Update(0f) applies the
            // new part state in the same frame with zero elapsed time.
            if (GameCore.IsFadeEffectDone && !_isIntroStarted)
            {
                _isIntroStarted = true;
                _logoObject.ChangePartState("intro");
                _logoObject.Update(0f);
            }

            // The logo fades out while the leaderboard is open and fades back in afterwards. The
            // state Id checks stop each switch from restarting every frame.
            if (ScreenLeaderboard.State != ScreenLeaderBoardStateEnum.Hidden && (Utils.Equals(_logoObject.CurrentState.Id, "fade_in") || Utils.Equals(_logoObject.CurrentState.Id, "idle")))
            {
                _logoObject.ChangePartState("fade_out");
                _logoObject.Update(0f);
            }
            else if (ScreenLeaderboard.State == ScreenLeaderBoardStateEnum.Hidden && (Utils.Equals(_logoObject.CurrentState.Id, "fade_out") || Utils.Equals(_logoObject.CurrentState.Id, "disabled")))
            {
                _logoObject.ChangePartState("fade_in");
                _logoObject.Update(0f);
            }

            // Until launch the heroes are held at x -250. After the global fade and the 2 second
            // timer they start the menu autopilot once, which also lets the buttons begin fading
            // in.
            if (!_isHeroStarted)
            {
                if (GameCore.IsFadeEffectDone && Utils.ChangeValueToTarget(ref _heroStartTimer, 0f, elapsedTime))
                {
                    foreach (var hero in MyHeroArray)
                    {
                        hero.StartAutopilotMainMenu();
                    }

                    _isHeroStarted = true;
                }
                else
                {
                    foreach (var hero in MyHeroArray)
                    {
                        hero.MyObject?.SetPosition(-250f, 540f);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the hint centred at x 960, y 1020, and is skipped while fully transparent.
        /// </summary>
        private void DrawHintLine()
        {
            if (_hintLinetAlphaFactor > 0f)
            {
                float posY = 1020f;

                _shopMenu.SpriteBatchBegin(false);
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, _hintText, 960f, posY, ShopMenu.FONT_SCALE_TEXT_HINT, null, TextAlign.Center, 0, _hintLinetAlphaFactor, -1f, BlendModeEnum.Normal);
                _shopMenu.SpriteBatchEnd(false);
            }
        }

        /// <summary>
        /// Draws a right-aligned credit line: the caption, then the logo, ending 150 pixels from
        /// the right of the 1920-wide screen. For example, a 200 pixel caption and a 300 pixel logo
        /// start the caption at x 1270, centre the version line at 1520 and place the logo at 1620,
        /// 7 pixels lower. Every part uses the button opacity.
        /// </summary>
        private void DrawRigLogo()
        {
            Color color = new Color(255, 255, 255, (int)_buttonFadeAlpha);

            _shopMenu.SpriteBatchBegin(false);

            string caption = TextBundle.GetText("main_menu_created_by") + " ";
            var sizeStr = (_shopMenu.FontDefault.MeasureFont(caption) * ShopMenu.FONT_SCALE_TEXT_NORMAL).X;
            float sizeLogo = AtlasRigLogo.GetFrameRectangle(0).Width;

            var tr = Transformation.CreateByPosition(1920 - sizeStr - sizeLogo - 150, 930);

            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, caption, tr.Position.X, tr.Position.Y, ShopMenu.FONT_SCALE_TEXT_NORMAL, null, TextAlign.Left, 0, color.A / 255f, -1, BlendModeEnum.Normal);
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, $"\\4Version {GameCore.APP_VERSION}", tr.Position.X + (sizeStr + sizeLogo) / 2, tr.Position.Y + 30, ShopMenu.FONT_SCALE_TEXT_NORMAL, null, TextAlign.Center, 0, color.A / 255f, -1, BlendModeEnum.Normal);

            tr.Position += new Vector2(sizeStr + sizeLogo / 2, 7);
            // Scale swings between 0.95 and 1.05, and rotation between -0.05 and 0.05.
            tr.Scale = new Vector2(1f - 0.05f * Utils.Sin(_rigLogoScaleFactor));
            tr.Rotation = 0.05f * Utils.Sin(_rigLogoRotatiomFactor);

            AtlasRigLogo.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, tr);

            _shopMenu.SpriteBatchEnd(false);
        }

        /// <summary>
        /// Renders the menu level into the level render target, then switches to the screen target
        /// for the overlays, back to front: player info, lit buttons, logo, sub screens, hint,
        /// dialogs, cursor, and last the black fade. GameLevel is swapped while drawing and
        /// restored at the end, and light maps are switched off.
        /// </summary>
        public void Draw()
        {
            // The welcome screen path draws only that screen and, for mouse users, the cursor.
            if (IsWelcomeScreeVisible)
            {
                GameCore.GraphicsDeviceStatic.SetRenderTarget(GameCore.ScreenRenderTarget);
                _shopMenu.SpriteBatchBegin(false);
                _welcomeScreen.Draw();
                _shopMenu.SpriteBatchEnd(false);

                if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
                {
                    Cursor.Draw();
				    Cursor.DrawSymbol(Cursor.Position + new Vector2(40f, 38f));
                }

                return;
            }


            var g = GameCore.GameLevel;
            GameCore.GameLevel = Level;
            GameCore.GraphicsDeviceStatic.SetRenderTarget(GameCore.LevelRenderTarget);
            Level.Draw(true);

            GameCore.EffectLight.SetLightMaps();

            GameCore.GraphicsDeviceStatic.SetRenderTarget(GameCore.ScreenRenderTarget);


            GameCore.EffectLight.LayerBeginDraw(_shopMenu.LayerShop);

            // The player line needs a first hero with a live object. One hero shows a single name,
            // and any other count joins the first two names.
            if (MyHeroArray != null && MyHeroArray.Length > 0 && MyHeroArray[0] != null && MyHeroArray[0].MyObject != null)
            {
                string line = null;

                if (MyHeroArray.Length == 1)
                {
                    line = $"\0{TextBundle.GetText("main_menu_player")}: \\3{MyHeroArray[0].PlayerName}, " +
                        $"\\0{TextBundle.GetDifficultyLabel(GameJnG.GameMode)}: \\3{GameJnG.Difficulty} - {TextBundle.GetDifficultyName(GameJnG.Difficulty)}, " +
                        $"\\0{TextBundle.GetText("hero_stat_score")}: \\3{Utils.FormatMoney(TotalStats.Score)}";
                }
                else
                {
                    line = $"\0{TextBundle.GetText("main_menu_players")}: \\3{MyHeroArray[0].PlayerName} & {MyHeroArray[1].PlayerName}, " +
                        $"\\0{TextBundle.GetDifficultyLabel(GameJnG.GameMode)}: \\3{GameJnG.Difficulty} - {TextBundle.GetDifficultyName(GameJnG.Difficulty)}, " +
                        $"\\0{TextBundle.GetText("hero_stat_score")}: \\3{Utils.FormatMoney(TotalStats.Score)}";
                }

                _shopMenu.SpriteBatchBegin(false);
                // Placed above Continue: 100 pixels above in the two-column layout and 85 in the
                // single column, so y 670 or 665.
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, line, 960f, _buttonContinue.Position.Y - (_buttonList.Count > 5 ? 100 : 85), ShopMenu.FONT_SCALE_TEXT_HINT, null, TextAlign.Center, 0, _buttonFadeAlpha / 255, -1f, BlendModeEnum.Normal);

                // Mia profiles get a red additive label, plus frame 1 of the profile selector
                // atlas, 124 pixels above Continue.
                if (GameJnG.Mia)
                {
                    var tr = Transformation.CreateByPosition(960, _buttonContinue.Position.Y - 124);
                    _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, $"{TextBundle.GetText("hero_profile_mia")}", tr.Position.X, tr.Position.Y - 9.5f * Options.FontScale, ShopMenu.FONT_SCALE_TEXT_HINT, new Color(255, 0, 0), TextAlign.Center, 0, _buttonFadeAlpha / 255, -1f, BlendModeEnum.Additive);
                    ProfileSelector.AtlasFrame.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, new Color(255, 255, 255, _buttonFadeAlpha / 255), tr, BlendModeEnum.Additive);
                }

                _shopMenu.SpriteBatchEnd(false);
            }

            // Only the buttons go through the lit batch, with the light factor set just before.
            // Every other overlay uses the unlit batch.
            _shopMenu.SpriteBatchBegin(true);
            GameCore.EffectLight.SetLightFactor(0f, 1f, 0f);

            //Draw buttons
            foreach (var button in _buttonList)
            {
                button.Draw();
            }

            _shopMenu.SpriteBatchEnd(true);

            DrawRigLogo();

            if (ProfileSelector.State != ProfileSelectorStateEnum.Hidden)
            {
                ProfileSelector.Draw();
            }

            if (ScreenLeaderboard.State != ScreenLeaderBoardStateEnum.Hidden)
            {
                ScreenLeaderboard.Draw();
            }

            DrawHintLine();

            if (YesNoDialogQuitGame.State != ShopMenuState.Hidden)
            {
                // Dark background strength is the dialog's Alpha divided by 350, so 175 gives 0.5.
                _shopMenu.GameCore.DrawDarkBackground(YesNoDialogQuitGame.Alpha / 350f);
                YesNoDialogQuitGame.Draw();
            }

            if (NewGameWizard.State != NewGameWizard.WizardStateEnum.Hidden)
            {
                _shopMenu.GameCore.DrawDarkBackground(NewGameWizard.Alpha / 350f);
                NewGameWizard.Draw();
            }

            // The cursor and its symbol, offset by (40, 38), are drawn only for mouse control.
            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
            {
                Cursor.Draw();
				Cursor.DrawSymbol(Cursor.Position + new Vector2(40f, 38f));
            }

            // Fade effect
            if (_fadeEffectAlpha > 0f)
            {
                // Black full-screen rectangle with _fadeEffectAlpha as alpha, drawn last so it
                // covers everything.
                GameCore.TriangleBatch.Begin(BlendState.NonPremultiplied, GameCore.ViewPortMatrix);
                GameCore.TriangleBatch.DrawRect(new Vector2(0f, 0f), new Vector2(1920f, 1080f), new Color(0f, 0f, 0f, _fadeEffectAlpha));
                GameCore.TriangleBatch.End();
            }

            // Restores the global level saved at the start of Draw, then switches both light
            // effects' maps off for whatever draws next.
            GameCore.GameLevel = g;
            GameCore.EffectLightBasic.SetLightMaps(false);
            GameCore.EffectLight.SetLightMaps(false);
        }
    }
}
