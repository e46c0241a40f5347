/*
 * Runs the shop screen between levels: it owns the shop's sprite atlases, panels, dialogs, layers
 * and light maps, plus two levels, a GUI level for the shop itself and a hero preview level that
 * is drawn into a render target. The constructor only stores GameCore, so Init must run before
 * anything else. Show and Hide drive a state machine that UpdateShowHide advances every frame
 * through fades to Visible, Hidden, the main menu, a loading screen or back into the current
 * level. SelectedItem, CursorItem, SelectionMode and CurrentScreen are shared with the panels,
 * which call back into the selection, trade and hint methods here. Update decides the cursor type
 * and hint text and renders the light maps, and Draw does nothing until one Update has run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SyreVel.JnG;
using SyreVel.Menu;
using SyreVel.Menu.Atarix;
using System;
using System.Collections.Generic;
using FontBMF = SyreVel.Font.BMFont;

namespace SyreVel.Menu
{
    /// <summary>
    /// Derives from Transformation, so the menu has its own Position; money messages are placed
    /// relative to it, and the first diode is parented to it until Update reassigns that parent.
    /// </summary>
    public class ShopMenu : Transformation
    {
        /// <summary>
        /// Properties that read Options.FontScale are recomputed on every access, so a font-size
        /// change applies without reinitialising; with FontScale 1.2 the cash scale is 0.75 * 1.2 =
        /// 0.9. The readonly button and tab scales ignore that option.
        /// </summary>
        public static Vector2 FONT_SCALE_CASH => new Vector2(0.75f * Options.FontScale);
        public static Vector2 FONT_SCALE_TEXT_NORMAL => new Vector2(0.45f * Options.FontScale);
        public static readonly Vector2 FONT_SCALE_BUTTON = new Vector2(0.5f);
        public static readonly Vector2 FONT_SCALE_BUTTON_BIG = new Vector2(0.6f);
        public static Vector2 FONT_SCALE_PARAMS => new Vector2(0.45f * Options.FontScale);
        public static Vector2 FONT_SCALE_PARAM_TAG => new Vector2(0.45f * Options.FontScale);
        public static readonly Vector2 FONT_SCALE_TAB_BUTTON = new Vector2(0.5f);
        public static Vector2 FONT_SCALE_TV_SMALL => new Vector2(0.4f * Options.FontScale);
        public static Vector2 FONT_SCALE_LABEL => new Vector2(0.5f * Options.FontScale);
        public static Vector2 FONT_SCALE_LABEL_SMALL => new Vector2(0.4f * Options.FontScale);
        public static Vector2 FONT_SCALE_PRICE_TV => new Vector2(0.6f * Options.FontScale);
        public static Vector2 FONT_SCALE_ITEM_NAME => new Vector2(0.6f * Options.FontScale);
        public static Vector2 FONT_SCALE_ITEM_TYPE => new Vector2(0.4f * Options.FontScale);
        public static Vector2 FONT_SCALE_TEXT_HINT => new Vector2(0.5f * Options.FontScale);
        /// <summary>
        /// Colours shared with the panels that draw slots, labels, parameter values and the yes/no
        /// question text.
        /// </summary>
        public static readonly Color COLOR_EMPTY_SLOT_SELECTION = new Color(150, 150, 150);
        public static readonly Color FONT_COLOR_LABEL = new Color(247, 145, 32);
        public static readonly Color FONT_COLOR_PARAM_VALUE = new Color(255, 250, 20);
        public static readonly Color FONT_COLOR_YES_NO_QUESTION = new Color(220, 200, 80);
        /// <summary>
        /// Added to a slot's top-left position in Draw to place the gamepad cursor symbol near the
        /// slot's middle.
        /// </summary>
        public static readonly Vector2 SLOT_CENTER_OFFSET = new Vector2(37, 28);

        public const int SLOT_WIDTH = 82;
        public const int SLOT_HEIGHT = 65;         

        /// <summary>
        /// Written only through SetMode; Hover and Selected choose which branch of UpdateCursorType
        /// sets the cursor type and hint.
        /// </summary>
        public SelectionModeEnum SelectionMode { get; private set; }
        public GameCore GameCore;
        public ShopScreenEnum CurrentScreen;
        public bool IsEnabled;
        public ShopMenuState State;
        /// <summary>
        /// 0 in Hidden and 1 in Visible; in every other state CalcShowHideAlphaFactor eases it
        /// toward _targetAlpha. Most alpha values in the draw methods are multiplied by it.
        /// </summary>
        public float ShowHidePercentage;//0..1
        public Cursor Cursor;
        /// <summary>
        /// Three light maps; the layer setup in InitShopMenuLevel refers to them by index 0 to 2
        /// through LightMapFactorArray and LightToMapNumber.
        /// </summary>
        public LightMap[] LightMapArray;
        public SpriteAtlas AtlasSlot;
        public SpriteAtlas AtlasGemSlot;        
        public SpriteAtlas AtlasSlotLevel;
        public SpriteAtlas AtlasSlider;
        public SpriteAtlas AtlasHorizontalSlider;
        public SpriteAtlas AtlasWheel;
        public SpriteAtlas AtlasButton;
        public SpriteAtlas AtlasButtonPriceGlow;
        public SpriteAtlas AtlasTabButton;
        public SpriteAtlas AtlasTabButtonSmall;
        public SpriteAtlas AtlasBigButton;
        public SpriteAtlas AtlasSlotTypeIcon;
        public SpriteAtlas AtlasSymbol;
        public SpriteAtlas AtlasOptionsElement;
        public SpriteAtlas AtlasTV;
        public SpriteAtlas AtlasPopupDialog;
        public SpriteAtlas AtlasYesNoDialog;
        public SpriteAtlas AtlasFace;
        public SpriteAtlas AtlasSummaryStatsBgr;
        public SpriteAtlas AtlasPanelLabel;
        public SpriteAtlas AtlasItemSetIcon;
        public SpriteAtlas AtlasLoadout;

        public ShopBackground ShopBackground;
        public PanelCargo PanelCargo;
        public PanelInfo PanelInfo;
        public PanelShop PanelShop;
        public PanelHeroStats PanelHeroStats;
        public PanelShipParams PanelShipParams;
        public PanelMia PanelMia;
        public PanelFaceSelector PanelFaceSelector;
        public PanelTopButtons PanelTopButtons;
        public YesNoDialog YesNoEndCampaign;
        public YesNoDialog YesNoResetHeroProfiles;
        public BigShipSlotSet BigShipSlotSet;
        public BigShip BigShip;
        /// <summary>
        /// The item picked up or chosen for an action, as opposed to CursorItem, which is only the
        /// item under the cursor this frame.
        /// </summary>
        public HeroItem SelectedItem;
        public HeroItem CursorItem;
        public ItemFlySet ItemFlySet;
        public Hero MyHero;
        /// <summary>
        /// Non-null while a hero swap is waiting for the big ship and its slots to finish hiding;
        /// UpdateSwapHero completes the swap and clears it.
        /// </summary>
        public Hero SwapToHero;        
        /// <summary>
        /// Set by SetHintText and set to null by Update once the hint line has faded fully out.
        /// </summary>
        public string HintText;
        public ShopMenuSection FocusSection;
        public GameInput.ControllerTypeEnum CurrentController;
        public FontBMF.BMFont FontDefault;
        public FontBMF.BMFont FontNoBorder;
        public bool IsCursorOnSlot;
        public GameLevel GUILevel;
        public GameLevel HeroPreviewLevel;
        public Layer LayerShopBackground;
        public Layer LayerShopFront;
        public Layer LayerShop;
        public Layer LayerTV;
        public Layer LayerMissionLight;
        public Layer LayerMissionStarfield;
        public RenderTarget2D HeroPreviewRenderTarget;
        public SpriteBatch SpriteBatchLight;
        public SpriteBatch SpriteBatchNoLight;
        public ShopInput ShopInput;
        public ItemView ItemView;
        public Atarix.Atarix Atarix;
        public bool IsAtarixInstalled = false;

        /// <summary>
        /// Runs from 0 to 1 during ShowingFromLevel, lowering sound volume, and Show is called when
        /// it reaches 1.
        /// </summary>
        public float FadeFromlevelPercentage;
        public CursorTypeEnum CursorType;
        public ScreenMission ScreenMission;
        public TriangleBatch TriangleBatch;
        /// <summary>
        /// Cleared at the start of every Update and set by the first successful KeyPressed, which
        /// limits single-press keys to one action per frame.
        /// </summary>
        public bool OnlyOneKeyPressedProtection;
        /// <summary>
        /// Phase accumulators for the big ship's bobbing; reset to zero when the ship is not
        /// visible or a new hero is set.
        /// </summary>
        public Vector2 BigShipMoveFactor;
        public Button ButtonTestRange;
        ShopObject _objBottomFillerLeft, _objBottomFillerRight;        
        /// <summary>
        /// The target is reset to -1 every frame and raised to 1 by each SetHintText call, so the
        /// hint line stays visible only while something keeps setting a hint; the current factor
        /// follows the target, the line is drawn only above 0, and HintText is dropped at -1.
        /// </summary>
        float _targetHintLineAlphaFactor, _hintLinetAlphaFactor;        
        /// <summary>
        /// Focus request stored by ChangeFocus and applied once per frame in UpdateFocus.
        /// </summary>
        private ShopMenuSection _newFocusSection;        
        /// <summary>
        /// _originalCameraZoom keeps the game level's zoom for restoring when the shop returns to
        /// that level; _cameraZoom is eased toward _targetCameraZoom and applied to the hero
        /// preview camera.
        /// </summary>
        float _originalCameraZoom, _cameraZoom, _targetCameraZoom;        
        /// <summary>
        /// Grows by 4 per second and is used as the sine phase of the pulsing selected-slot colour.
        /// </summary>
        float _selectionAlpha;
        /// <summary>
        /// Fade target for ShowHidePercentage: 1 after Show and 0 after Hide.
        /// </summary>
        float _targetAlpha;        
        List<CursorMessage> _cursorMessageList;
        List<ShopObject> _diodeList;        
        Viewport _levelPreviewViewPort;        
        /// <summary>
        /// Level to open through the loading screen once hiding completes; null means the hide ends
        /// in the main menu or back in the current level.
        /// </summary>
        LevelData _hideToLoadingLevelData;        
        /// <summary>
        /// Set by Draw once a hiding frame has been drawn at zero opacity; IsHideReady waits for it
        /// so the last faded frame is really shown before the menu switches away.
        /// </summary>
        bool _lastHideFrameDrawed;
        /// <summary>
        /// Widest of the summary label texts in unscaled font units, measured in SetTexts;
        /// DrawSummaryStats scales it to find the value column.
        /// </summary>
        float _shipStatsLabelWidth;
        float _slotBlinkAlpha = 0, _slotBlinkTimer = 0;
        /// <summary>
        /// -1 means no preview level has been loaded yet, so the first LoadHeroPreviewLevel call
        /// always builds one whatever number it is given.
        /// </summary>
        int _heroPreviewLevelNumber = -1;

        /// <summary>
        /// Cleared by Show and set at the start of Update, so Draw skips the frames before the
        /// first Update after a Show.
        /// </summary>
        public bool WasFirstUpdateDone { get; private set; }

        /// <summary>
        /// Only stores the core; all atlases, panels, levels and render targets are made in Init.
        /// </summary>
        public ShopMenu(GameCore gameCore)
        {
            GameCore = gameCore;
        }

        public bool IsHideReady
        {
            get
            {
                // Hiding is not complete while cargo, shop or info panels are still animating out,
                // even if the menu fade has already reached zero.
                if ((PanelCargo.State != ShopMenuState.Hidden) || (PanelShop.State != ShopMenuState.Hidden) || (PanelInfo.State != ShopMenuState.Hidden))
                {
                    return false;
                }
                return (ShowHidePercentage <= 0) && _lastHideFrameDrawed;
            }
        }
        /// <summary>
        /// False if console is active or some text insert field has focus
        /// </summary>
        public bool IsKeyInputFree
        {
            get
            {
                // When the shop is hidden, an edited hero name does not block keys; in the
                // remaining case the main menu decides, and while it is visible only its new-game
                // wizard's own key state counts.
                if (!GameCore.Console.IsActive)
                {
                    if ((State == ShopMenuState.Hidden) || (!PanelHeroStats.IsHeroNameEdited))
                    {
                        return GameJnG.MainMenu.State == MainMenuStateEnum.Hidden || GameJnG.MainMenu.NewGameWizard.IsKeyInputFree;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Only the transitional states are eased; the two stable states snap to exactly 0 or 1 so
        /// no rounding is left behind.
        /// </summary>
        public void CalcShowHideAlphaFactor(float elapsedTime)
        {
            switch (State)
            {
                case ShopMenuState.Hidden: ShowHidePercentage = 0; break;
                case ShopMenuState.Visible: ShowHidePercentage = 1; break;
                default:
                    // The step of 3 * elapsedTime gives a full 0 to 1 fade in about a third of a
                    // second, for example roughly 20 frames at 60 frames per second.
                    Utils.ChangeValueToTarget(ref ShowHidePercentage, _targetAlpha, 3f * elapsedTime);
                    ShowHidePercentage = Utils.Clamp(ShowHidePercentage, 0, 1);
                    break;
            }
        }

        /// <summary>
        /// Loading, spawning and reloading act on GameCore.GameLevel, so the preview level is put
        /// there for the duration and the previous level is restored at the end. A new number
        /// replaces the cached preview level; the same number only resets its camera and reloads
        /// it.
        /// </summary>
        private void LoadHeroPreviewLevel(int number)
        {
            var prevGamelevel = GameCore.GameLevel;
            if (_heroPreviewLevelNumber != number)
            {
                if (HeroPreviewLevel != null)
                {
                    // The old preview level is cleared before a new one replaces it.
                    HeroPreviewLevel.ClearAll();
                }
                HeroPreviewLevel = new GameLevel();
                HeroPreviewLevel.Init();
                GameCore.GameLevel = HeroPreviewLevel;
                HeroPreviewLevel.LoadFromFile($"level/shop/hero_preview_{number}/level.txt", true);
                // Every hero in GameJnG.HeroList is spawned into the preview level, not just the
                // current one.
                HeroPreviewLevel.SpawnHeroes(GameJnG.HeroList);
                HeroPreviewLevel.Begin();
                _heroPreviewLevelNumber = number;
            }
            else
            {
                GameCore.GameLevel = HeroPreviewLevel;
                HeroPreviewLevel.Camera.Position = Vector2.Zero;
                HeroPreviewLevel.Reload(null, false);
            }

            // Restores the level that was current before the call on both branches.
            GameCore.GameLevel = prevGamelevel;
        }

        /// <summary>
        /// Builds the shop's own GUI level with six layers. Each LightMapFactorArray entry lines up
        /// with an index into LightMapArray and LightToMapNumber names one of those maps: the back
        /// background uses map 0, the front background, shop and TV layers use map 1, the top light
        /// uses map 2, and the starfield takes none of them.
        /// </summary>
        private void InitShopMenuLevel()
        {
            GUILevel = new GameLevel();
            GUILevel.Init();
            GUILevel.Begin();
            LayerShopBackground = GUILevel.CreateLayer("shop_bgr_back");
            LayerShopBackground.LightMapFactorArray[0] = 1;
            LayerShopBackground.LightMapFactorArray[1] = 0;
            LayerShopBackground.LightMapFactorArray[2] = 0;
            LayerShopBackground.LightToMapNumber = 0;
            
            LayerShopFront = GUILevel.CreateLayer("shop_bgr_front");
            LayerShopFront.LightMapFactorArray[0] = 1;
            LayerShopFront.LightMapFactorArray[1] = 1;
            LayerShopFront.LightMapFactorArray[2] = 0;
            LayerShopFront.LightToMapNumber = 1;

            LayerShop = GUILevel.CreateLayer("shop");
            LayerShop.LightMapFactorArray[0] = 0;
            LayerShop.LightMapFactorArray[1] = 1;
            LayerShop.LightMapFactorArray[2] = 0;
            LayerShop.LightToMapNumber = 1;

            LayerTV = GUILevel.CreateLayer("tv1");
            LayerTV.LightMapFactorArray[0] = 0;
            LayerTV.LightMapFactorArray[1] = 1;
            LayerTV.LightMapFactorArray[2] = 0;
            LayerTV.LightToMapNumber = 1;

            LayerMissionStarfield = GUILevel.CreateLayer("starfield");
            LayerMissionStarfield.LightMapFactorArray[0] = 0;
            LayerMissionStarfield.LightMapFactorArray[1] = 0;
            LayerMissionStarfield.LightMapFactorArray[2] = 0;
            LayerMissionStarfield.LightToMapNumber = 0;

            LayerMissionLight = GUILevel.CreateLayer("top_light");
            LayerMissionLight.LightMapFactorArray[0] = 0;
            LayerMissionLight.LightMapFactorArray[1] = 0;
            LayerMissionLight.LightMapFactorArray[2] = 1;
            LayerMissionLight.LightToMapNumber = 2;

            // Update makes this main layer the current layer every frame, so shop objects without
            // a named layer end up on LayerShop.
            GUILevel.MainLayer = LayerShop;
            GUILevel.AfterLoad(true, false);
        }

        /// <summary>
        /// Checked by ParseInput, the test range button and Update to stop shop input while any
        /// popup, dialog, face selector, item view or Atarix window is on screen or still
        /// animating.
        /// </summary>
        public bool IsAnyPopupMenuVisible
        {
            get
            {
                return GameJnG.IsAnyPopupMenuVisible ||
                       (YesNoEndCampaign.State != ShopMenuState.Hidden) ||
                       (YesNoResetHeroProfiles.State != ShopMenuState.Hidden) ||
                       (PanelFaceSelector.State != ShopMenuState.Hidden) ||
                       (ItemView.State != ItemViewStateEnum.Hidden) ||
                       (Atarix.State != AtarixStateEnum.Hidden);
            }
        }

        /// <summary>
        /// The order matters: InitShopMenuLevel must run before the bottom fillers and diodes that
        /// are placed on its layers, the fonts and ButtonTestRange must exist before SetTexts
        /// measures labels and sets the caption, and SetTexts comes last because it reaches into
        /// every panel and dialog.
        /// </summary>
        public void Init()
        {
            CurrentScreen = ShopScreenEnum.Shop;
            // Exactly three light maps, matching the three factor slots set on each layer in
            // InitShopMenuLevel.
            LightMapArray = new LightMap[3];
            for (int i = 0; i < 3; i++)
            {
                LightMapArray[i] = new LightMap();
                LightMapArray[i].Init();
            }
            AtlasSlot = GameCore.GetSpriteAtlas("shop_slot", true);            
            AtlasGemSlot = GameCore.GetSpriteAtlas("shop_gem_slot", true);            
            AtlasSlotLevel = GameCore.GetSpriteAtlas("shop_slot_level", true);            
            AtlasSlider = GameCore.GetSpriteAtlas("shop_slider", true);            
            AtlasHorizontalSlider = GameCore.GetSpriteAtlas("shop_h_slider", true);            
            AtlasWheel = GameCore.GetSpriteAtlas("shop_wheel", true);            
            AtlasButton = GameCore.GetSpriteAtlas("shop_button", true);            
            AtlasButtonPriceGlow = GameCore.GetSpriteAtlas("shop_button_price_glow", true);            
            AtlasBigButton = GameCore.GetSpriteAtlas("shop_big_button", true);            
            AtlasTabButton = GameCore.GetSpriteAtlas("shop_tab_button", true);            
            AtlasTabButtonSmall = GameCore.GetSpriteAtlas("shop_tab_button_small", true);            
            AtlasSlotTypeIcon = GameCore.GetSpriteAtlas("shop_slot_type_icon", true);            
            AtlasSymbol = GameCore.GetSpriteAtlas("menu_symbol", true);            
            AtlasOptionsElement = GameCore.GetSpriteAtlas("option_element", true);            
            AtlasTV = GameCore.GetSpriteAtlas("shop_tv", true);            
            AtlasYesNoDialog = GameCore.GetSpriteAtlas("yes_no_dialog", true);            
            // This atlas is requested with false as the second argument, unlike the others.
            AtlasPopupDialog = GameCore.GetSpriteAtlas("popup_dialog", false);
            AtlasFace = GameCore.GetSpriteAtlas("profile_face", true);            
            AtlasSummaryStatsBgr = GameCore.GetSpriteAtlas("shop_summary_stats_bgr", true);            
            AtlasPanelLabel = GameCore.GetSpriteAtlas("shop_panel_label", true);            
            AtlasItemSetIcon = GameCore.GetSpriteAtlas("shop_item_set_icon", true);            
            AtlasLoadout = GameCore.GetSpriteAtlas("shop_loadout", true);
            ShopInput = new ShopInput(this);
            ItemFlySet = new ItemFlySet(this);
            InitShopMenuLevel();
            ItemView = new ItemView(this);
            Atarix = new Atarix.Atarix(this);
            // Bottom fillers sit on LayerShop; Update repositions them under the info panel every
            // frame.
            var partDataBottomFillerLeft = GameCore.GetPartData("shop_bottom_filler_left", true);
            _objBottomFillerLeft = new ShopObject(this, LayerShop, GameObject.CreateByPartDataSimple(partDataBottomFillerLeft));
            var partDataBottomFillerRight = GameCore.GetPartData("shop_bottom_filler_right", true);
            _objBottomFillerRight = new ShopObject(this, LayerShop, GameObject.CreateByPartDataSimple(partDataBottomFillerRight));
            ShopBackground = new ShopBackground(this);
            PanelCargo = new PanelCargo(this);
            PanelShop = new PanelShop(this);
            PanelInfo = new PanelInfo(this);
            PanelHeroStats = new PanelHeroStats(this);
            PanelShipParams = new PanelShipParams(this);
            PanelMia = new PanelMia(this);
            PanelTopButtons = new PanelTopButtons(this);
            PanelFaceSelector = new PanelFaceSelector(this);            
            // Face selector and yes/no dialog results come back through these handlers rather than
            // being polled.
            PanelFaceSelector.OnFaceChanged     += OnFaceChanged;
            PanelFaceSelector.OnHide            += OnFaceSelectorHide;
            YesNoEndCampaign                     = new YesNoDialog(this, "yes_no_end_campaign");
            YesNoEndCampaign.OnYesButtonPressed += OnEndCampaignYesButtonPressed;
            YesNoEndCampaign.OnNoButtonPressed  += OnEndCampaignNoButtonPressed;
            YesNoResetHeroProfiles               = new YesNoDialog(this, "yes_no_reset_hero_profiles");
            YesNoResetHeroProfiles.OnYesButtonPressed += OnResetHeroProfilesYesButtonPressed;
            YesNoResetHeroProfiles.OnNoButtonPressed += OnResetHeroProfilesNoButtonPressed;
            ScreenMission = new ScreenMission(this);
            
            FontDefault = GameCore.GlobalContent.GetBMFont("shop_font");
            // A missing font is only logged and Init carries on.
            if (FontDefault == null)
            {
                GameCore.LogErr("UI font not found");
            }
            FontNoBorder = GameCore.GlobalContent.GetBMFont("level_font");
            if (FontNoBorder == null)
            {
                GameCore.LogErr("UI font no border not found");
            }
            Cursor = new Cursor(this);            
            TriangleBatch = new TriangleBatch(GameCore.GraphicsDeviceStatic);
            BigShip = new BigShip(this);
            BigShipSlotSet = new BigShipSlotSet(this);
            GameCore.Log("Shop menu initialized.");
            SetHintText("");
            // The menu starts in hover mode with no selection.
            SetMode(SelectionModeEnum.Hover);
            // Hero preview render target of 675 by 380 with a depth buffer; it uses
            // DiscardContents, so RenderHeroPreviewLevel redraws it on each Update where the gate
            // is open.
            HeroPreviewRenderTarget = new RenderTarget2D(GameCore.GraphicsDeviceStatic, 675, 380, false, GameCore.GraphicsDeviceStatic.PresentationParameters.BackBufferFormat, DepthFormat.Depth24, 0, RenderTargetUsage.DiscardContents);
            // Viewport sized to the preview target; RenderHeroPreviewLevel swaps it in as
            // MainViewPort so the view matrices match the smaller surface.
            _levelPreviewViewPort = new Viewport(0, 0, HeroPreviewRenderTarget.Width, HeroPreviewRenderTarget.Height);
            SpriteBatchLight = new SpriteBatch(GameCore.GraphicsDeviceStatic);
            SpriteBatchNoLight = new SpriteBatch(GameCore.GraphicsDeviceStatic);
            ButtonTestRange = new Button(this, ShopButtonType.Normal);
            ButtonTestRange.OnClick += OnTestRangeButtonClick;
            // Fixed screen position; ParseInput derives the next shop slot or slider from this Y
            // when moving right from the button.
            ButtonTestRange.Position = new Vector2(1282, 508);
            ButtonTestRange.HasPressEffectEnabled = true;
            _cursorMessageList = new List<CursorMessage>();
            _diodeList = new List<ShopObject>();
            var partDiodeDot = GameCore.GetPartData("shop_diode_dot", true);
            // The diode offsets are local; from the first Update on, each diode's parent is
            // reassigned every frame to the panel of the current screen, so they move with that
            // panel.
            var diode = new ShopObject(this, LayerShopFront, GameObject.CreateByPartDataSimple(partDiodeDot));
            diode.MyObject.SetPosition(-318, 846);
            diode.MyObject.ParentTransformation = this;
            _diodeList.Add(diode);
            var partDiodePowerBox = GameCore.GetPartData("shop_diode_power_box", true);
            diode = new ShopObject(this, LayerShopFront, GameObject.CreateByPartDataSimple(partDiodePowerBox));
            diode.MyObject.SetPosition(-317, 257);            
            // The second diode gets no parent here and receives one in the first Update.
            _diodeList.Add(diode);
            SetTexts();
        }

        private void OnFaceSelectorHide(PanelFaceSelector faceSelector)
        {
            // With a keyboard or gamepad, closing the face selector on the profile screen gives
            // the cursor back to the face TV so navigation is not left without a target.
            if ((CurrentController != GameInput.ControllerTypeEnum.Mouse) && (CurrentScreen == ShopScreenEnum.HeroProfile))
            {
                PanelHeroStats.SelectFaceTV(false);
            }
        }
        /// <summary>
        /// Callback from PanelFaceSelector
        /// </summary>
        private void OnFaceChanged(int faceNumber)
        {
            // Stores the new face on the current hero and has the stats panel swap the displayed
            // face.
            MyHero.FaceNumber = faceNumber;
            PanelHeroStats.SwapHeroFace(true);
        }

        private void OnEndCampaignYesButtonPressed()
        {
            // Confirming the end of the campaign starts a hide to the main menu; no level data is
            // passed, so the main-menu branch of UpdateShowHide runs.
            Hide(true, null);
        }

        private void OnEndCampaignNoButtonPressed()
        {
            // Declining returns non-mouse navigation to top button 4.
            if (CurrentController != GameInput.ControllerTypeEnum.Mouse)
            {
                PanelTopButtons.SelectButton(4, false);
            }
        }

        private void OnResetHeroProfilesYesButtonPressed()
        {
            // After resetting profiles, every selection and the TV item are cleared before going
            // back to the shop screen, so nothing points at the old profile's items.
            GameJnG.RestartHeroProfiles();
            CancelCursorSelection();
            SelectedItem = null;
            PanelInfo.SetTVItem(null);
            SwitchScreen(ShopScreenEnum.Shop);
        }

        private void OnResetHeroProfilesNoButtonPressed()
        {
        }

        /// <summary>
        /// Clears SelectedItem, the selection in every panel, the cursor item and the TV, and
        /// returns to hover mode. Unlike SetSelectedItem(null), this also resets the mode.
        /// </summary>
        public void CancelSelection()
        {
            SelectedItem = null;
            ShopBackground.CancelSelection();
            PanelCargo.CancelSelection();
            BigShipSlotSet.CancelSelection();
            PanelShop.CancelSelection();
            PanelInfo.CancelSelection();
            PanelTopButtons.CancelSelection();
            PanelHeroStats.CancelSelection();
            PanelMia.CancelSelection();
            SetCursorItem(null);
            PanelInfo.SetTVItem(null);
            SetMode(SelectionModeEnum.Hover);
        }

        /// <summary>
        /// Pushes localised strings into the button, panels and dialogs, then measures the summary
        /// labels. Burn and acid DPS labels are included even though DrawSummaryStats only writes
        /// HP, heat and total DPS; with label widths 60, 48, 90, 70 and 75 the result is 90.
        /// </summary>
        public void SetTexts()
        {
            ButtonTestRange.Caption = TextBundle.GetText("button_test_range");
            PanelShipParams.SetTexts();
            PanelMia.SetTexts();
            BigShipSlotSet.SetTexts();
            ScreenMission.SetTexts();
            PanelTopButtons.SetTexts();
            PanelInfo.SetTexts();
            PanelHeroStats.SetTexts();
            YesNoEndCampaign.SetTexts();
            YesNoResetHeroProfiles.SetTexts();
            Atarix.SetTexts();
            _shipStatsLabelWidth = FontDefault.MeasureFont(TextBundle.GetText("shop_summary_hp")).X;
            _shipStatsLabelWidth = Math.Max(_shipStatsLabelWidth, FontDefault.MeasureFont(TextBundle.GetText("shop_summary_heat")).X);
            _shipStatsLabelWidth = Math.Max(_shipStatsLabelWidth, FontDefault.MeasureFont(TextBundle.GetText("shop_summary_total_dps")).X);
            _shipStatsLabelWidth = Math.Max(_shipStatsLabelWidth, FontDefault.MeasureFont(TextBundle.GetText("shop_summary_burn_dps")).X);
            _shipStatsLabelWidth = Math.Max(_shipStatsLabelWidth, FontDefault.MeasureFont(TextBundle.GetText("shop_summary_acid_dps")).X);
        }

        /// <summary>
        /// Messages are owned by the list: Update updates them and removes each one once
        /// IsDestroyed is set, Draw renders them, and Show and the end of a hide clear the list.
        /// </summary>
        public CursorMessage AddCursorMessage(string text, Vector2 position, Color color)
        {
            CursorMessage cursorMessage = new CursorMessage(text, position, color, this);
            _cursorMessageList.Add(cursorMessage);
            return cursorMessage;
        }

        /// <summary>
        /// Clears only hover state, not the selected item, so an item being carried survives a
        /// cursor move to another panel.
        /// </summary>
        public void CancelCursorSelection()
        {
            SetCursorItem(null);
            PanelShop.CancelCursorSelection();
            PanelCargo.CancelCursorSelection();
            ScreenMission.CancelCursorSelection();
            IsCursorOnSlot = false;
        }

        /// <summary>
        /// Call when good is taken from any panel
        /// </summary>
        public void SetSelectedItem(HeroItem item)
        {
            // Repeating the same item does nothing. When clearing to null while a medal is
            // selected, the TV keeps the medal; picking an item switches to Selected mode and
            // deselects any medal. Setting null does not return to hover mode; CancelSelection
            // does that.
            if (SelectedItem != item)
            {
                SelectedItem = item;
                if ((item != null) || (PanelHeroStats.SelectedMedalIndex < 0))
                {
                    PanelInfo.SetTVItem(item);
                }                
                if (item != null)
                {
                    SetMode(SelectionModeEnum.Selected);
                    PanelHeroStats.SelectMedal(-1);
                }
            }
        }

        /// <summary>
        /// Call when cursor cross gem in any panel
        /// </summary>
        public void SetCursorItem(HeroItem item)
        {
            // Only stored here; UpdateCursorType turns it into a cursor type and hint later in the
            // frame.
            CursorItem = item;
        }

        /// <summary>
        /// Fills item placeholders in the hint text; without an item they stay as written. Levels
        /// are shown one-based: for Level 2 the up level reads 4 and the down level reads 2, and
        /// the prices come from GetUpgradePrice at levels 3 and 1.
        /// </summary>
        public void SetHintText(string textId, HeroItem item)
        {
            string text = TextBundle.GetText(textId);
            if (item != null)
            {
                text = text.Replace("|item_name|", item.GetShopName());
                text = text.Replace("|item_price|", $"✐ {Utils.FormatMoney(item.Price)}");
                text = text.Replace("|item_up_price|", $"✐ {Utils.FormatMoney(item.GetUpgradePrice(item.Level + 1))}");
                text = text.Replace("|item_down_price|", $"✐ {Utils.FormatMoney(item.GetUpgradePrice(item.Level - 1))}");
                text = text.Replace("|item_up_level|", $"{item.Level + 2}");
                text = text.Replace("|item_down_level|", $"{item.Level}");
            }            
            SetHintText(text);
        }

        public void SetHintText(string textId)
        {
            // Any controller other than GamePad gets the mouse variant of the text. Setting the
            // target alpha to 1 keeps the hint line visible for this frame only, because Update
            // resets it to -1.
            HintText = TextBundle.GetControlText(textId, CurrentController == GameInput.ControllerTypeEnum.GamePad ? GameInput.ControllerTypeEnum.GamePad : GameInput.ControllerTypeEnum.Mouse);
            _targetHintLineAlphaFactor = 1;
        }

        /// <summary>
        /// Returns false for null or for the hero already shown, so callers that must force a
        /// rebuild clear MyHero first, as Show does. On success the part choices, big ship and slot
        /// set are rebuilt for the new hero and the bobbing restarts.
        /// </summary>
        public bool SetHero(Hero hero)
        {
            if ((hero != null) && (MyHero != hero))
            {
                MyHero = hero;
                GameJnG.SetupHeroPartChoicesByPartMap(MyHero.MyShip.PartMap);
                BigShip.Init(MyHero);
                BigShipSlotSet.Init(MyHero);
                BigShipSlotSet.SetTexts();
                BigShipMoveFactor = Vector2.Zero;
                return true;
            }
            return false;
        }

        private void OnTestRangeButtonClick(Button button)
        {
            // Ignored on the Mia screen. The flag is set before Hide, so when hiding completes
            // UpdateShowHide reloads the level instead of respawning heroes at their saved
            // positions.
            if (CurrentScreen != ShopScreenEnum.Mia)
            {
                GameJnG.IsTestRangeEnabled = true;
                Hide(false, null);
            }
        }

        private void OnMissionButtonClick(Button button)
        {
            // Switches to the mission screen.
            SwitchScreen(ShopScreenEnum.Mission);
        }


        /// <summary>
        /// With bOnlyOnce true, only the first successful call per frame returns true, because the
        /// protection flag is set and cleared only by Update; in ParseInput, if CancelAll returns
        /// true, a later KeyPressed(MoveLeft) in the same frame returns false. With bOnlyOnce false
        /// the protection is ignored but still set for later callers.
        /// </summary>
        public bool KeyPressed(ShopMenuKeys menuKey, bool bOnlyOnce = true)
        {
            if (GameCore.Console.IsActive)
            {
                return false;
            }
            if (ShopInput.KeyPressed(menuKey))
            {
                if (!OnlyOneKeyPressedProtection || !bOnlyOnce)
                {
                    OnlyOneKeyPressedProtection = true;
                    return true;
                }
            }
            return false;
        }

        public void Show()
        {
            // Draw stays blank until the next Update.
            WasFirstUpdateDone = false;
            if (!GameJnG.IsTestRangeEnabled)
            {
                GameJnG.IsDrunkenEffectEnabled = false;
            }
            if ((State == ShopMenuState.Hidden) || (State == ShopMenuState.ShowingFromLevel))
            {
                // The level camera zoom is saved only when coming from fully hidden or from the
                // level fade, so calling Show during a transition does not overwrite the saved
                // zoom with a shop zoom.
                _originalCameraZoom = GameCore.GameLevel.Camera.Zoom;
            }
            _targetCameraZoom = 1f;            
            _cameraZoom = 1f;
            _lastHideFrameDrawed = false;
            // Restores normal time speed while the shop is open.
            GameCore.ChangeTimeFactor(1);
            _cursorMessageList.Clear();
            CancelCursorSelection();
            CancelSelection();
            ButtonTestRange.CancelPressEffect();
            // Hero positions are remembered so that returning to the level puts each ship back
            // where it was.
            foreach (Hero hero in GameJnG.HeroList)
            {
                if (hero.MyObject != null)
                {
                    hero.AutopilotStartPos = hero.MyObject.WorldPosition;
                }                
            }
            // Preview level 0 is loaded on the first show and only reloaded on later shows.
            LoadHeroPreviewLevel(0);
            GameJnG.PopupMenuInLevel.State = ShopMenuState.Hidden;
            PanelFaceSelector.State = ShopMenuState.Hidden;
            ScreenMission.State = ShopMenuState.Hidden;
            // The mission screen is pointed at the first unfinished stage up front, so it is ready
            // when the player switches to it.
            ScreenMission.SelectUnfinishedStageLevel(GameJnG.GetLastUnFinishedStage().Number);
            PanelShipParams.State = ShopMenuState.Hidden;
            PanelMia.State = ShopMenuState.Hidden;
            PanelHeroStats.State = ShopMenuState.Hidden;
            State = ShopMenuState.Showing;
            // Input starts in gamepad mode whatever was used before.
            CurrentController = GameInput.ControllerTypeEnum.GamePad;
            ItemView.SetState(ItemViewStateEnum.Hidden);
            Atarix.SetState(AtarixStateEnum.Hidden);
            // Clearing MyHero makes SetHero run its full setup even if the first hero was already
            // current.
            MyHero = null;
            SetHero(GameJnG.HeroList[0]);
            MyHero.RebuildShipConfiguration();
            BigShip.Show(0.3f);
            BigShipSlotSet.Show();
            MyHero.StartAutopilotShopMenu();
            PanelCargo.ResetToDefault();
            if (GameJnG.Mia)
            {
                // CurrentScreen is set to HeroProfile first because SwitchScreen does nothing when
                // the screen is unchanged; this makes it run the Mia show and hide sequence.
                CurrentScreen = ShopScreenEnum.HeroProfile;
                SwitchScreen(ShopScreenEnum.Mia);
                PanelShop.PrepareSlots();
            }
            else
            {
                PanelCargo.Show(0.25f);
                PanelShop.Show(0.25f);
                PanelInfo.Show(0.25f);
                // WasFirstUpdateDone is false here, and that is the value SelectTopButton passes
                // to PanelTopButtons.SelectButton.
                SelectTopButton(0);
                PanelTopButtons.Show(0);
            }
            ShopBackground.Show();
            // Both hint factors start at -1, so no hint line appears until something sets a hint.
            _hintLinetAlphaFactor = -1;
            _targetHintLineAlphaFactor = -1;
            _targetAlpha = 1f;            
            // The editor's current layer is detached while the shop is open; Hide attaches it to
            // the level's main layer again.
            GameCore.Editor.CurrentLayer = null;
            _hideToLoadingLevelData = null;
            IsEnabled = true;
            if (GameJnG.Mia)
            {
                CurrentScreen = ShopScreenEnum.Mia;
            }
            else
            {
                CurrentScreen = ShopScreenEnum.Shop;
            }
            GameCore.Pause(false);
            // The test range flag lasts only from a test range Hide until the next Show.
            GameJnG.IsTestRangeEnabled = false;
        }

        public void ShowFromLevel()
        {
            // Starts the fade out of the level; UpdateShowHide calls Show once
            // FadeFromlevelPercentage reaches 1.
            State = ShopMenuState.ShowingFromLevel;
            FadeFromlevelPercentage = 0;
        }

        public void Hide(bool toMainMenu, LevelData levelDataToLoad)
        {
            // Only Visible or Showing can begin hiding; a call during ShowingFromLevel or an
            // ongoing hide is ignored. The game is saved each time a hide begins.
            if ((State == ShopMenuState.Visible) || (State == ShopMenuState.Showing))
            {
                if (toMainMenu)
                {
                    State = ShopMenuState.HidingToMainMenu;
                }
                else
                {
                    State = ShopMenuState.Hiding;
                }
                PanelCargo.Hide();
                PanelShop.Hide();
                PanelInfo.Hide();
                PanelShipParams.Hide();
                PanelMia.Hide();                
                PanelFaceSelector.Hide();
                PanelHeroStats.Hide();
                BigShip.Hide();
                BigShipSlotSet.Hide();
                PanelTopButtons.Hide();
                CancelSelection();
                CancelCursorSelection();
                ShopBackground.CloseGate();
                ScreenMission.Hide();
                _targetAlpha = 0;
                // Stored for UpdateShowHide, which chooses the destination once hiding has
                // finished.
                _hideToLoadingLevelData = levelDataToLoad;
                GameCore.Editor.CurrentLayer = GameCore.GameLevel.MainLayer;
                SaveGame.Save(Options.SaveGameNumber);
            }
        }

        public void ToggleState()
        {
            // Anything not covered here, including ShowingFromLevel, goes to Hide, which ignores
            // it unless the menu is Showing or Visible.
            if ((State == ShopMenuState.Hidden) || (State == ShopMenuState.HidingToMainMenu) || (State == ShopMenuState.Hiding))
            {
                Show();
            }
            else
            {
                Hide(false, null);
            }
        }

        public void ChangeFocus(ShopMenuSection menuSection)
        {
            // Deferred until UpdateFocus in the next Update; if it is called several times in one
            // frame, the last section wins.
            _newFocusSection = menuSection;
        }
        /// <summary>
        /// Should be called in update
        /// </summary>
        private void UpdateFocus()
        {
            if (_newFocusSection != null)
            {
                // The old section loses focus and its cursor only when it differs from the new
                // one, but SetFocus(true) is called again even for the same section.
                if (FocusSection != null)
                {
                    if (_newFocusSection != FocusSection)
                    {
                        FocusSection.SetFocus(false);
                        FocusSection.CancelCursorSelection();
                    }
                }
                FocusSection = _newFocusSection;
                FocusSection.SetFocus(true);
                _newFocusSection = null;
            }
        }

        public void SelectTopButton(int buttonIndex)
        {
            // Every other cursor target is cleared first so exactly this top button holds the
            // navigation cursor.
            CancelCursorSelection();
            ShopBackground.CancelSelection();
            ButtonTestRange.Unselect();
            BigShipSlotSet.CancelCursorSelection();
            BigShipSlotSet.UnselectPlayerButton();
            PanelTopButtons.SelectButton(buttonIndex, WasFirstUpdateDone);
            PanelCargo.UnselectSortButton();
        }

        public void SelectTestRangeButton()
        {
            // Same pattern as SelectTopButton: cursors in the ship slots, gate TV, player button,
            // sliders and Mia panel are cleared and only the test range button stays selected.
            CancelCursorSelection();
            ButtonTestRange.Select(true);
            ShopBackground.CancelSelection();
            BigShipSlotSet.CancelCursorSelection();
            BigShipSlotSet.UnselectPlayerButton();
            PanelShipParams.CancelCursorSelection();
            PanelMia.CancelCursorSelection();
        }

        public void SelectPlayerButton()
        {
            // Moves the navigation cursor to the player button on the big ship's slot set.
            CancelCursorSelection();
            ButtonTestRange.Unselect();
            BigShipSlotSet.SelectPlayerButton();
        }

        private void DebugParseInput()
        {
            // Runs only from ParseInput when Options.MasterOfTheUniverse is set; U takes a
            // screenshot unless text input or the console holds the keyboard.
            if (GameCore.Console.IsActive || (!IsKeyInputFree))
            {
                return;
            }

            if (GameInput.SystemKeyPressed(Keys.U))
            {
                GameCore.TakeScreenshot();
            }
        }

        public void SwapHero()
        {
            // With two players the view toggles between the first two heroes; with one player the
            // target is always the first hero, and if it is already shown nothing starts.
            if ((MyHero == GameJnG.HeroList[0]) && (GameJnG.PlayerCount > 1))            
            {
                SwapToHero = GameJnG.HeroList[1];
            }
            else
            {
                SwapToHero = GameJnG.HeroList[0];
            }
            // Starts hiding the big ship and its slots; UpdateSwapHero finishes the swap once both
            // are hidden. A selected item in a hero slot belongs to the outgoing ship, so its
            // selection is cancelled, while cargo or shop selections are kept.
            if (SwapToHero != MyHero)
            {
                GameCore.PlaySound("menu_item_move", 100, 0, false);
                BigShip.Hide();
                BigShipSlotSet.Hide();
                if ((SelectedItem != null) && (SelectedItem.Place == ItemPlaceEnum.InHeroSlot))
                {
                    CancelSelection();
                }
                PanelHeroStats.SwapHeroFace(false);
            }
        }

        private void UpdateSwapHero()
        {
            // Waits until both animations report Hidden, then loads the new hero, shows the ship
            // immediately and lets the profile panels refresh before the place sound plays.
            if ((BigShip.State == ShopMenuState.Hidden) && (BigShipSlotSet.State == ShopMenuState.Hidden))
            {
                SetHero(SwapToHero);
                BigShip.Show(0f);
                BigShipSlotSet.Show();
                SwapToHero = null;
                PanelShipParams.OnSwapHero();
                PanelHeroStats.OnSwapHero();                
                GameCore.PlaySound("menu_item_place", 100, 0, false);
            }
        }

        public void ParseInput()
        {
            if (Options.MasterOfTheUniverse)
            {
                DebugParseInput();
            }
            // The unplug check runs even while input is blocked below, and it is told whether a
            // popup is already showing.
            GameJnG.CheckControlerUnplugged(!IsAnyPopupMenuVisible);

            // Past this point the menu is fully Visible, with no popup and no console.
            if ((State != ShopMenuState.Visible) || (IsAnyPopupMenuVisible) || (GameCore.Console.IsActive))
            {
                return;
            }

            // G toggles the gate and T starts the test range, except on the mission screen and
            // while the hero name is being typed.
            if ((CurrentScreen != ShopScreenEnum.Mission) && (!PanelHeroStats.IsHeroNameEdited))
            {
                if (GameInput.SystemKeyPressed(Keys.G))
                {
                    ShopBackground.ToggleGate();
                }

                if (GameInput.SystemKeyPressed(Keys.T))
                {
                    OnTestRangeButtonClick(null);
                }                
            }

            // Cancel first drops a selection; with nothing selected it opens the options popup,
            // unless that popup is already open, the hero name is being edited or a medal is
            // selected.
            if (KeyPressed(ShopMenuKeys.CancelAll) || KeyPressed(ShopMenuKeys.CancelSelection))
            {
                if (SelectionMode == SelectionModeEnum.Selected)
                {
                    CancelSelection();
                    GameCore.PlaySound("menu_item_tv_hide", 100, 0, false);
                }
                else if ((GameJnG.PopupMenuOptions.State == ShopMenuState.Hidden) && (!PanelHeroStats.IsHeroNameEdited) && (PanelHeroStats.SelectedMedalIndex < 0))
                {
                    GameJnG.PopupMenuOptions.Show();
                }
            }
            // Gamepad navigation away from the test range button: left goes to the front gun slot,
            // down to equipment 3, up to the gate TV, and right into the shop list or the profile
            // sliders depending on the screen.
            if (ButtonTestRange.IsSelected)
            {
                if (KeyPressed(ShopMenuKeys.MoveLeft))
                {
                    CancelCursorSelection();
                    ButtonTestRange.Unselect();
                    BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.front_gun);
                    return;
                }
                else if (KeyPressed(ShopMenuKeys.MoveDown))
                {
                    CancelCursorSelection();
                    ButtonTestRange.Unselect();
                    BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.equipment_3);
                    return;
                }
                else if (KeyPressed(ShopMenuKeys.MoveUp))
                {
                    // Moving up also cancels the pending key press through ShopInput before the
                    // gate TV takes the cursor.
                    ShopInput.CancelKeyPressed();
                    ShopBackground.SelectGateTV();
                    ButtonTestRange.Unselect();
                    return;
                }
                else if (KeyPressed(ShopMenuKeys.MoveRight))
                {
                    CancelCursorSelection();
                    ButtonTestRange.Unselect();
                    if (CurrentScreen == ShopScreenEnum.Shop)
                    {
                        // The shop slot is searched 50 above the button's Y; a Y-based search
                        // keeps the cursor at roughly the same height when crossing panels.
                        PanelShop.SetCursorSlotByY(ButtonTestRange.Position.Y - 50);
                        return;
                    }
                    else if (CurrentScreen == ShopScreenEnum.HeroProfile)
                    {
                        // On the Mia and Mission screens a right press finds no target here, and
                        // since there is no return, the method continues past the navigation
                        // branches.
                        PanelShipParams.SelectSliderByY(ButtonTestRange.Position.Y);
                        return;
                    }
                }
            }
            else if (BigShipSlotSet.IsPlayerButtonSelected)
            {
                // Navigation away from the player button: up goes to the rear gun slot, left to
                // the face TV on the profile screen or otherwise to cargo slot (7, 2), right to
                // the bomb slot, and down to PanelInfo's default button.
                if (KeyPressed(ShopMenuKeys.MoveUp))
                {
                    CancelCursorSelection();
                    BigShipSlotSet.UnselectPlayerButton();
                    BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.rear_gun);
                    return;
                }
                else if (KeyPressed(ShopMenuKeys.MoveLeft))
                {
                    CancelCursorSelection();
                    BigShipSlotSet.UnselectPlayerButton();
                    if (CurrentScreen == ShopScreenEnum.HeroProfile)
                    {
                        PanelHeroStats.SelectFaceTV(true);
                    }
                    else
                    {
                        PanelCargo.SetVisibleCursorSlot(7, 2);
                    }
                    return;
                }
                else if (KeyPressed(ShopMenuKeys.MoveRight))
                {
                    CancelCursorSelection();
                    BigShipSlotSet.UnselectPlayerButton();
                    BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.bomb);                    
                    return;
                }
                else if (KeyPressed(ShopMenuKeys.MoveDown))
                {
                    // The player button stays selected if PanelInfo has no default button to take
                    // the cursor.
                    if (PanelInfo.SelectDefaultButton())
                    {
                        CancelCursorSelection();
                        BigShipSlotSet.UnselectPlayerButton();
                        return;
                    }
                }
            }
            else if ((CursorItem == null) && (SelectedItem == null) && (CurrentScreen != ShopScreenEnum.Mission) && (BigShipSlotSet.CursorSlot == null))
            {                
                if ((PanelShop.CursorSlotIndex < 0) || (CurrentScreen != ShopScreenEnum.Shop))
                {                    
                    if ((PanelCargo.CursorSlotIndex < 0) || (CurrentScreen != ShopScreenEnum.Shop))
                    {
                        if ((PanelShipParams.CursorSliderIndex < 0) || (PanelHeroStats.State == ShopMenuState.Hidden))
                        {
                            if ((!PanelHeroStats.IsAnyItemHighlited) || (PanelHeroStats.State == ShopMenuState.Hidden))
                            {
                                if ((PanelHeroStats.SelectedMedalIndex < 0) || (PanelHeroStats.State == ShopMenuState.Hidden))
                                {
                                    if (!(PanelMia.IsAnyItemHighlited && (CurrentScreen == ShopScreenEnum.Mia)))
                                    {
                                        if (!ButtonTestRange.IsSelected && (PanelTopButtons.SelectedButtonIndex < 0) && !ShopBackground.IsGateTVSelected && (!PanelCargo.IsSortButtonSelected))
                                        {
                                            // The four KeyPressed calls short-circuit, so the
                                            // first direction that reports a press uses up the
                                            // one-press-per-frame allowance.
                                            if (KeyPressed(ShopMenuKeys.MoveLeft) || KeyPressed(ShopMenuKeys.MoveRight) || KeyPressed(ShopMenuKeys.MoveUp) || KeyPressed(ShopMenuKeys.MoveDown))
                                            {
                                                SelectTopButton(0);
                                            }
                                        }
                                    }
                                }                                
                            }                            
                        }
                    }
                }
            }            
        }
        /// <summary>
        /// Called also from pause menu to/from ship building
        /// </summary>
        public void UpdateShowHide(float elapsedTime)
        {
            // ShowHidePercentage is brought up to date before the state checks below read it.
            CalcShowHideAlphaFactor(elapsedTime);
            switch (State)
            {                
                case ShopMenuState.ShowingFromLevel:
                    // While fading out of the level, game sound drops with the fade; at 0.4
                    // progress the volume factor is 0.6. On completion sounds stop, volume is
                    // restored for the shop and Show starts the shop's own fade.
                    if (Utils.ChangeValueToTarget(ref FadeFromlevelPercentage, 1f, 5f * elapsedTime))
                    {
                        GameCore.SoundSystem.StopAllSounds();
                        GameCore.SoundSystem.SoundVolumeFactor = 1f;//For case,when player hit ENTER quickly after early stage exit
                        Show();
                    }                    
                    else
                    {
                        GameCore.SoundSystem.SoundVolumeFactor = 1.0f - FadeFromlevelPercentage;                        
                    }
                    break;
                case ShopMenuState.Showing:                    
                    // Sound volume falls as the shop fades in, for example 0.75 at
                    // ShowHidePercentage 0.25; at full opacity the remaining sounds are stopped,
                    // volume returns to 1 and the menu becomes Visible.
                    GameCore.SoundSystem.SoundVolumeFactor = 1.0f - ShowHidePercentage;
                    if (ShowHidePercentage >= 1)
                    {
                        GameCore.SoundSystem.StopAllSounds();
                        GameCore.SoundSystem.SoundVolumeFactor = 1f;
                        State = ShopMenuState.Visible;
                    }
                    break;
                case ShopMenuState.Hiding:
                case ShopMenuState.HidingToMainMenu:
                    // Nothing happens until panels have hidden, the fade is at zero and Draw has
                    // drawn that last faded frame.
                    if (IsHideReady)
                    {                        
                        IsEnabled = false;
                        // Level data wins over the main menu: even a HidingToMainMenu hide goes to
                        // the loading screen when a level was given.
                        if (_hideToLoadingLevelData != null)
                        {
                            GameJnG.IsTestRangeEnabled = false;                            
                            GameJnG.LoadingScreen.Show(_hideToLoadingLevelData, false);
                        }
                        else if (State == ShopMenuState.HidingToMainMenu)
                        {
                            GameCore.GameLevel.ClearAll();
                            GameJnG.MainMenu.Show();
                            GameJnG.IsTestRangeEnabled = false;
                        }                        
                        else
                        {
                            // Returning to the current level restores the zoom saved in Show. A
                            // test range run reloads the level from its start, while a normal
                            // return respawns each hero at the position stored in Show and ends
                            // its shop autopilot.
                            GameCore.SetFadeEffect(true);
                            GameCore.GameLevel.Camera.SetZoom(_originalCameraZoom);
                            if (GameJnG.IsTestRangeEnabled)
                            {
                                GameCore.GameLevel.Camera.Position = Vector2.Zero;
                                GameCore.GameLevel.Reload(null, false);
                            }
                            else
                            {
                                GameJnG.LocationText.SetLevel(GameCore.GameLevel);
                                foreach (var hero in GameJnG.HeroList)
                                {
                                    hero.SpawnInLevel(GameCore.GameLevel);
                                    hero.MyObject.SetPosition(hero.AutopilotStartPos);
                                    hero.CancelAutopilot();
                                }
                            }
                        }
                        // Shared cleanup for all three destinations: the state, full sound volume,
                        // empty message list and hidden face selector, then view matrices and
                        // lighting are refreshed for whatever is drawn next.
                        State = ShopMenuState.Hidden;
                        GameCore.SoundSystem.SoundVolumeFactor = 1f;
                        _cursorMessageList.Clear();
                        PanelFaceSelector.State = ShopMenuState.Hidden;
                        GameCore.UpdateViewScaleMatrix();
                        GameCore.EffectLightBasic.Update();
                    }
                    break;
            }
        }

        private void UpdateExtraButtons(float elapsedTime)
        {            
            // The button fades with the menu and takes no input during popups, on the mission
            // screen while it is not fully hidden, or on the Mia screen.
            Color color = new Color(1f, 1f, 1f, ShowHidePercentage);            
            ButtonTestRange.IsInputEnabled = !IsAnyPopupMenuVisible && (ScreenMission.State == ShopMenuState.Hidden) && !(CurrentScreen == ShopScreenEnum.Mia);
            ButtonTestRange.Color = color;
            ButtonTestRange.Update(elapsedTime);
        }

        public void SetMode(SelectionModeEnum mode)
        {
            SelectionMode = mode;
        }

        /// <summary>
        /// Picks this frame's cursor type and hint by priority; Update has already reset the type
        /// to NoAction. Ctrl or the right trigger show sell or buy for the hovered item, Shift or
        /// the left trigger show install, remove or no room, and only if none of these returns does
        /// the selection mode decide.
        /// </summary>
        public void UpdateCursorType()
        {            
            if (ButtonTestRange.IsSelected)
            {
                // This branch does not return, so the Shift rules and the mode switch below can
                // still replace this type and hint.
                CursorType = CursorTypeEnum.Select;
                SetHintText("hint_test_range");
            }
            else
            {
                if ((GameInput.ControlDown || (GameInput.SystemGPButtonDown(Buttons.RightTrigger))))
                {
                    // Ctrl over an owned item offers selling, except on the Mia screen.
                    if ((CursorItem != null) && (CursorItem.Place != ItemPlaceEnum.InShop) && (CurrentScreen != ShopScreenEnum.Mia))
                    {
                        CursorType = CursorTypeEnum.Buy;
                        SetHintText("hint_sell", CursorItem);
                        return;
                    }
                }
                if ((GameInput.ControlDown || GameInput.SystemGPButtonDown(Buttons.RightTrigger)))
                {
                    if ((CursorItem != null) && (CursorItem.Place == ItemPlaceEnum.InShop))
                    {
                        if (CursorItem.IsTooExpensive)
                        {
                            CursorType = CursorTypeEnum.TooExpensive;
                            SetHintText("hint_too_expensive", CursorItem);
                            return;
                        }
                        else
                        {
                            CursorType = CursorTypeEnum.Buy;
                            SetHintText("hint_buy", CursorItem);
                            return;
                        }
                    }
                }
            }
            if (GameInput.ShiftDown || GameInput.SystemGPButtonDown(Buttons.LeftTrigger))
            {
                if ((CursorItem != null) && (CursorItem.Place == ItemPlaceEnum.InShop))
                {
                    // Shift over a shop item is buy-and-install when a matching slot is free. A
                    // free slot with too little cash shows the NoRoom cursor with the
                    // too-expensive hint, while no free slot shows NoRoom with the no-room hint.
                    if (BigShipSlotSet.IsAnySlotFreeForItem(CursorItem))
                    {
                        if (CursorItem.IsTooExpensive)
                        {
                            CursorType = CursorTypeEnum.NoRoom;
                            SetHintText("hint_too_expensive", CursorItem);
                            return;
                        }
                        else
                        {
                            CursorType = CursorTypeEnum.Install;
                            SetHintText("hint_buy_and_install", CursorItem);
                            return;
                        }
                    }
                    else
                    {                        
                        CursorType = CursorTypeEnum.NoRoom;
                        SetHintText("hint_no_room");
                        return;
                    }
                }
            }
            if (GameInput.ShiftDown || GameInput.SystemGPButtonDown(Buttons.LeftTrigger))
            {
                if ((CursorItem != null) && (CurrentScreen != ShopScreenEnum.Mia))
                {
                    // For an item already in a hero slot, Shift means taking it out, shown with
                    // the Install cursor and the remove hint; cargo items get install or no room
                    // depending on free slots.
                    if (CursorItem.Place == ItemPlaceEnum.InHeroSlot)
                    {
                        CursorType = CursorTypeEnum.Install;
                        SetHintText("hint_remove", CursorItem);
                        return;
                    }
                    else if (BigShipSlotSet.IsAnySlotFreeForItem(CursorItem))
                    {
                        CursorType = CursorTypeEnum.Install;
                        SetHintText("hint_install", CursorItem);
                        return;
                    }
                    else
                    {
                        CursorType = CursorTypeEnum.NoRoom;
                        SetHintText("hint_no_room");
                        return;
                    }
                }
            }
            switch (SelectionMode)
            {
                case SelectionModeEnum.Hover:
                    // In hover mode only a hovered item changes anything; otherwise the type stays
                    // NoAction.
                    if (CursorItem != null)
                    {                        
                        CursorType = CursorTypeEnum.Select;
                        if (CursorItem.Place == ItemPlaceEnum.InShop)
                        {
                            SetHintText("hint_select_shop");
                        }
                        else
                        {
                            SetHintText("hint_select");
                        }
                    }
                    break;
                case SelectionModeEnum.Selected:
                    {
                        // An incompatible ship slot under the cursor takes precedence over
                        // everything else while an item is selected.
                        if ((BigShipSlotSet.CursorSlot != null) && (!BigShipSlotSet.CursorSlot.IsCompatible(SelectedItem)))
                        {
                            CursorType = CursorTypeEnum.Denied;
                            SetHintText("hint_incompatible_slot", SelectedItem);
                        }
                        else if (CursorItem != null && (CursorItem != SelectedItem))
                        {
                            //No item selected or shop item selected
                            if (SelectedItem == null || (SelectedItem != null && CursorItem.Place == ItemPlaceEnum.InShop))
                            {
                                CursorType = CursorTypeEnum.Select;
                                if (CurrentController == GameInput.ControllerTypeEnum.GamePad)
                                {
                                    SetHintText("hint_select_shop_gp");
                                }
                                else
                                {
                                    SetHintText("hint_select_shop");
                                }
                            }
                            else//Cursor and selected both carried
                            {
                                // Two owned items can swap when the selected item has no slot or
                                // its slot accepts the hovered item.
                                if ((SelectedItem.Place != ItemPlaceEnum.InShop) && ((SelectedItem.MySlot == null) || (SelectedItem.MySlot.IsCompatible(CursorItem))))
                                {
                                    CursorType = CursorTypeEnum.Swap;
                                    SetHintText("hint_swap");
                                }
                                //Buy and replace slot content
                                else if ((SelectedItem.Place == ItemPlaceEnum.InShop) && ((CursorItem.Place == ItemPlaceEnum.InHeroSlot) && (CursorItem.MySlot.IsCompatible(SelectedItem))))
                                {                                    
                                    if (SelectedItem.IsTooExpensive)
                                    {
                                        CursorType = CursorTypeEnum.TooExpensive;
                                        SetHintText("hint_too_expensive", SelectedItem);
                                    }
                                    else
                                    {
                                        CursorType = CursorTypeEnum.Buy;
                                        SetHintText("hint_buy_and_replace", SelectedItem);
                                    }
                                }
                                else if ((SelectedItem.Place == ItemPlaceEnum.InShop && (CursorItem.Place == ItemPlaceEnum.InCargo)))
                                {
                                    CursorType = CursorTypeEnum.Denied;
                                    SetHintText("hint_buy_to_occupied_slot");
                                }
                                else
                                {
                                    CursorType = CursorTypeEnum.Denied;
                                    SetHintText("hint_incompatible_items", SelectedItem);
                                }
                            }
                        }
                        else if (IsCursorOnSlot && (CursorItem != SelectedItem))
                        {
                            if (SelectedItem.Place == ItemPlaceEnum.InShop)
                            {
                                if (SelectedItem.Price > GameJnG.Cash)
                                {
                                    CursorType = CursorTypeEnum.TooExpensive;
                                    SetHintText("hint_too_expensive", SelectedItem);
                                }
                                else
                                {
                                    CursorType = CursorTypeEnum.Buy;
                                    SetHintText("hint_buy", SelectedItem);
                                }
                            }
                            else
                            {
                                if (PanelCargo.CursorSlotIndex >= 0)
                                {
                                    CursorType = CursorTypeEnum.Place;
                                    SetHintText("hint_place_to_cargo", SelectedItem);
                                }
                                else if (BigShipSlotSet.CursorSlot != null)
                                {
                                    CursorType = CursorTypeEnum.Place;
                                    SetHintText("hint_place_to_slot", SelectedItem);
                                }
                                else
                                {
                                    CursorType = CursorTypeEnum.Unselect;
                                    SetHintText("hint_cancel");
                                }
                            }
                        }
                        else if (ItemView.State != ItemViewStateEnum.Hidden)
                        {                            
                            CursorType = CursorTypeEnum.Unselect;
                            SetHintText("hint_hide_item_view");
                        }
                        else if ((CursorType == CursorTypeEnum.NoAction) && !PanelInfo.IsAnyButtonSelected && Atarix.State == AtarixStateEnum.Hidden)
                        {
                            if (CurrentScreen != ShopScreenEnum.Mission)
                            {
                                CursorType = CursorTypeEnum.Unselect;
                            }
                            SetHintText("hint_cancel");
                        }
                        break;
                    }
            }
        }

        public void SwitchScreen(ShopScreenEnum screen)
        {
            // Switching to the current screen does nothing, with no sound and no panel changes.
            if (screen != CurrentScreen)
            {
                GameCore.PlaySound("menu_screen_switch", 100, 0, false);
                switch (screen)
                {
                    case ShopScreenEnum.Mission:
                        // The mission screen hides the ship slot set; it comes back below when
                        // leaving Mission, which is why the check reads CurrentScreen before it is
                        // updated.
                        PanelHeroStats.Hide();
                        PanelShipParams.Hide();
                        PanelShop.Hide();
                        PanelCargo.Hide();
                        PanelFaceSelector.Hide();
                        BigShipSlotSet.Hide();
                        ScreenMission.Show();
                        break;
                    case ShopScreenEnum.Shop:
                        foreach (var hero in GameJnG.HeroList)
                        {
                            hero.AutopilotMode = HeroAutopilotMode.ShopMenuPreview;
                        }                        
                        PanelHeroStats.Hide();
                        PanelShipParams.Hide();
                        PanelFaceSelector.Hide();
                        PanelTopButtons.Show(0);
                        PanelCargo.Show(0.25f);
                        PanelShop.Show(0.25f);
                        PanelInfo.Show(0.25f);
                        ScreenMission.Hide();
                        // Preview zoom targets: 1 on the shop screen and 2.7 on profile and Mia
                        // screens; Update eases toward them while the mission screen is hidden.
                        // The Mission case leaves the target unchanged.
                        _targetCameraZoom = 1f;
                        break;
                    case ShopScreenEnum.HeroProfile:
                        foreach (var hero in GameJnG.HeroList)
                        {
                            hero.AutopilotMode = HeroAutopilotMode.ShopMenuProfile;
                        }
                        PanelShop.Hide();
                        PanelCargo.Hide();
                        PanelFaceSelector.Hide();
                        PanelHeroStats.Show(0.25f);
                        PanelShipParams.Show(0.25f);                        
                        ScreenMission.Hide();
                        _targetCameraZoom = 2.7f;
                        break;
                    case ShopScreenEnum.Mia:
                        foreach (var hero in GameJnG.HeroList)
                        {
                            hero.AutopilotMode = HeroAutopilotMode.ShopMenuProfile;
                        }
                        PanelShop.Hide();
                        PanelCargo.Hide();
                        PanelFaceSelector.Hide();
                        ScreenMission.Hide();
                        // The Mia screen also hides the top buttons, so the other screens cannot
                        // be reached from it.
                        PanelTopButtons.Hide();
                        PanelHeroStats.Show(0.25f);
                        PanelMia.Show(0.25f);                        
                        PanelInfo.Show(0.25f);
                        _targetCameraZoom = 2.7f;
                        break;
                }
                if (CurrentScreen == ShopScreenEnum.Mission)
                {
                    BigShipSlotSet.Show();
                }
                CurrentScreen = screen;
            }
        }

        public void EnableLayersByScreen()
        {
            // The mission layers are enabled while the mission screen is showing, visible or
            // hiding, but the shop layers are disabled only when it is fully visible, so both sets
            // draw during the transition.
            if (ScreenMission.State != ShopMenuState.Hidden)
            {
                LayerMissionStarfield.IsEnabled = true;
                LayerMissionLight.IsEnabled = true;
            }
            else
            {
                LayerMissionStarfield.IsEnabled = false;
                LayerMissionLight.IsEnabled = false;
            }
            if (ScreenMission.State == ShopMenuState.Visible)
            {
                LayerShop.IsEnabled = false;
                LayerShopBackground.IsEnabled = false;
                LayerShopFront.IsEnabled = false;
                LayerTV.IsEnabled = false;
            }
            else
            {
                LayerShop.IsEnabled = true;
                LayerShopBackground.IsEnabled = true;
                LayerShopFront.IsEnabled = true;
                LayerTV.IsEnabled = true;
            }
        }

        public void ActualizeCampaign()
        {
            // Passes the campaign refresh on to the mission screen.
            ScreenMission.ActualizeCampaign();
        }

        /// <summary>
        /// To enable smooth moving into TV by cursorItem when SelectedItem becomes null
        /// </summary>
        private void RefreshCursorItem()
        {
            // Looks for an item only when none is hovered, in the order cargo, then the ship slot
            // under the cursor, then the shop list, and stops at the first one found.
            if (CursorItem == null)
            {
                var item = PanelCargo.GetSlotItem(PanelCargo.CursorSlotIndex);
                if (item != null)
                {
                    SetCursorItem(item);
                }
                else if ((BigShipSlotSet.CursorSlot != null) && (BigShipSlotSet.CursorSlot.HeroSlot.Item != null))
                {
                    SetCursorItem(BigShipSlotSet.CursorSlot.HeroSlot.Item);
                }
                else
                {
                    item = PanelShop.GetSlotItem(PanelShop.CursorSlotIndex);
                    if (item != null)
                    {
                        SetCursorItem(item);
                    }
                }
            }
        }

        public void Update(float elapsedTime)
        {
            // Marks the frame so Draw may run after this Update.
            WasFirstUpdateDone = true;
            _slotBlinkTimer += elapsedTime * 6;
            // The blink phase advances 6 per second and the alpha swings between 0.5 and 1.0
            // around 0.75; DrawSlot uses it for loadout previews.
            _slotBlinkAlpha = (0.75f + Utils.Sin(_slotBlinkTimer) * 0.25f);
            if (ItemView.State != ItemViewStateEnum.Hidden)
            {
                ItemView.Update(elapsedTime);
                // The item view may change the current level, so it is pointed back at the game
                // level afterwards.
                GameCore.CurrentLevel = GameCore.GameLevel;
            }
            OnlyOneKeyPressedProtection = false;
            CursorType = CursorTypeEnum.NoAction;
            if (Atarix.State != AtarixStateEnum.Hidden)
            {
                Atarix.Update(elapsedTime);
            }
            // On the shop screen the current hero's ship must live in the preview level; if its
            // object is missing or belongs to another level, the preview level is made current and
            // RecreateSmallShip is flagged.
            if (CurrentScreen == ShopScreenEnum.Shop)
            {
                if ((MyHero.MyObject == null) || (MyHero.MyObject.MyLevel != HeroPreviewLevel))
                {
                    GameCore.CurrentLevel = HeroPreviewLevel;
                    MyHero.RecreateSmallShip = true;                    
                }                
            }
            // The preview is rendered only while the gate is not closed and the mission screen is
            // not fully visible, which matches when Draw shows it.
            if ((ScreenMission.State != ShopMenuState.Visible) && (ShopBackground.GateState != GateStateEnum.Closed))
            {
                RenderHeroPreviewLevel(GameCore.ElapsedTime);
            }
            RefreshCursorItem();            
            // From here on the shop GUI level is current and shop light maps are in use, so panel
            // updates and input act on shop objects.
            GameCore.UseShopLightMaps = true;
            GameCore.CurrentLevel = GUILevel;
            GameCore.CurrentLevel.CurrentLayer = GameCore.CurrentLevel.MainLayer;
            
            ShopInput.Update(elapsedTime);
            ParseInput();
            // Lowered after input is parsed; UpdateCursorType below raises it again through
            // SetHintText when a hint applies.
            _targetHintLineAlphaFactor = -1;
            if (_hintLinetAlphaFactor <= -1)
            {                
                HintText = null;
            }
            
            if (ScreenMission.State != ShopMenuState.Visible)
            {
                ShopBackground.Update(elapsedTime);
            }
            _selectionAlpha += 4 * elapsedTime;
            Cursor.Update(elapsedTime);
            if (SwapToHero != null)
            {
                UpdateSwapHero();
            }
            UpdateFocus();
            // Runs after input and focus, so a Hide triggered this frame begins its fade right
            // away.
            UpdateShowHide(elapsedTime);
            if (State != ShopMenuState.Hidden)
            {
                if (BigShip.State == ShopMenuState.Visible)
                {
                    // Two sine waves at different speeds make a looping drift up to 6 horizontally
                    // and 10 vertically around TargetPosition; after 1 second the phases are 0.9
                    // and 1.5.
                    BigShipMoveFactor.X += 0.9f * elapsedTime;
                    BigShipMoveFactor.Y += 1.5f * elapsedTime;
                    Vector2 move = new Vector2(Utils.Sin(BigShipMoveFactor.X) * 6, Utils.Sin(BigShipMoveFactor.Y) * 10);
                    BigShip.MyObject.SetPosition(BigShip.TargetPosition + move);
                }
                else
                {
                    BigShipMoveFactor = Vector2.Zero;
                }
                BigShip.Update(elapsedTime);
                BigShipSlotSet.Update(elapsedTime);
                PanelCargo.Update(elapsedTime);
                PanelShop.Update(elapsedTime);
                PanelInfo.Update(elapsedTime);
                PanelHeroStats.Update(elapsedTime);
                PanelShipParams.Update(elapsedTime);
                PanelMia.Update(elapsedTime);
                PanelFaceSelector.Update(elapsedTime);
                PanelTopButtons.Update(elapsedTime);
                // The bottom fillers track the info panel, 340 below its Y, at the left edge and
                // at x 1920.
                _objBottomFillerLeft.SetPosition(new Vector2(0, PanelInfo.Position.Y + 340));
                _objBottomFillerLeft.Update(elapsedTime);
                _objBottomFillerRight.SetPosition(new Vector2(1920, PanelInfo.Position.Y + 340));
                _objBottomFillerRight.Update(elapsedTime);
                if (ScreenMission.State != ShopMenuState.Hidden)
                {
                    ScreenMission.Update(elapsedTime);
                }
                else
                {
                    // The preview camera zoom eases only while the mission screen is hidden, with
                    // a step of 5 * elapsedTime.
                    Utils.ChangeValueToTarget(ref _cameraZoom, _targetCameraZoom, 5 * elapsedTime);
                    HeroPreviewLevel.Camera.SetZoom(_cameraZoom);
                }
                UpdateExtraButtons(elapsedTime);
                // The GUI camera stays at zoom 1 and is held at the origin except while the
                // mission screen is fully visible.
                GUILevel.Camera.SetZoom(1);
                if (ScreenMission.State != ShopMenuState.Visible)
                {
                    GUILevel.Camera.Position = new Vector2(0, 0);
                }
                EnableLayersByScreen();
                GUILevel.Update(elapsedTime);                
                if (State != ShopMenuState.Hidden)
                {
                    // With the mouse, hover state lasts only while the cursor is on a slot, so
                    // leaving a slot clears it.
                    if ((CurrentController == GameInput.ControllerTypeEnum.Mouse) && !IsCursorOnSlot)
                    {
                        CancelCursorSelection();
                    }
                    ItemFlySet.Update(elapsedTime);
                    UpdateCursorType();
                    Utils.ChangeValueToTarget(ref _hintLinetAlphaFactor, _targetHintLineAlphaFactor, 10f * elapsedTime);
                }
            }
            // Only one modal is updated per frame, in the same priority order Draw uses for
            // drawing them.
            if (GameJnG.PopupMenuOptions.State != ShopMenuState.Hidden)
            {
                GameJnG.PopupMenuOptions.Update(elapsedTime);
            }
            else if (YesNoEndCampaign.State != ShopMenuState.Hidden)
            {
                YesNoEndCampaign.Update(elapsedTime);
            }
            else if (YesNoResetHeroProfiles.State != ShopMenuState.Hidden)
            {
                YesNoResetHeroProfiles.Update(elapsedTime);
            }
            // Reads the cursor type applied in the previous frame, since this frame's type is
            // applied only below. With the Unselect cursor and nothing hovered, Select, Action or
            // Cancel drops the selection, with a sound only if the TV was showing an item.
            if (!IsAnyPopupMenuVisible && (Cursor.CursorType == CursorTypeEnum.Unselect) && (CursorItem == null))
            {
                if (KeyPressed(ShopMenuKeys.Select) || KeyPressed(ShopMenuKeys.Action) || KeyPressed(ShopMenuKeys.CancelSelection))
                {
                    if (PanelInfo.TVItem != null)
                    {
                        GameCore.PlaySound("menu_item_tv_hide", 100, 0, false);
                    }
                    CancelSelection();
                }
            }
            Cursor.SetCursorType(CursorType);
            // Walks the list backwards so RemoveAt does not skip the message after a removed one.
            for (int i = _cursorMessageList.Count - 1; i >= 0; i--)
            {
                var cursorMessage = _cursorMessageList[i];
                cursorMessage.Update(elapsedTime);
                if (cursorMessage.IsDestroyed)
                {
                    _cursorMessageList.RemoveAt(i);
                }
            }
            foreach (var diode in _diodeList)
            {
                switch (CurrentScreen)
                {
                    case ShopScreenEnum.Shop:
                        diode.MyObject.ParentTransformation = PanelShop;
                        break;
                    case ShopScreenEnum.HeroProfile:
                        diode.MyObject.ParentTransformation = PanelShipParams;
                        break;
                    case ShopScreenEnum.Mia:
                        diode.MyObject.ParentTransformation = PanelMia;
                        break;
                    case ShopScreenEnum.Mission:
                        // On the mission screen the diodes follow a fixed parent whose x slides
                        // from 2290 at ShowHidePercentage 0 to 2221 at 1.
                        diode.MyObject.ParentTransformation = Transformation.CreateByPosition(2220 + (1.0f - ScreenMission.ShowHidePercentage) * 69 + 1, 0);
                        break;       
                }
                diode.Update(elapsedTime);
            }
            // Light maps are rendered at the end of Update so Draw can use them this frame.
            RenderLightMaps();
        }

        public void RenderLightMaps()
        {
            foreach (var lightMap in LightMapArray)
            {
                // Each light map is rendered with the GUI camera, after which the main viewport is
                // set on the device again.
                lightMap.Render(GUILevel.Camera);
            }
            GameCore.GraphicsDeviceStatic.Viewport = GameCore.MainViewPort;            
        }

        public Color GetSlotFrameColor(HeroItem item)
        {
            // Returns white whatever the item is.
            return Color.White;
        }

        public Color GetSlotSelectedColor()
        {
            // Alpha pulses between 145 and 255 with the phase advanced in Update.
            int alpha = (int)(200 + Math.Sin(_selectionAlpha) * 55);
            return new Color(255, 255, 255, alpha);
        }

        public Color GetSlotCursorColor()
        {
            // Red for refused or unaffordable actions, white for select, no action and hovered
            // shop items, and blue for the other actions on owned items.
            switch (Cursor.CursorType)
            {
                case CursorTypeEnum.Select:
                    return Color.White;
                case CursorTypeEnum.NoAction:
                    return Color.White;
                case CursorTypeEnum.TooExpensive:
                case CursorTypeEnum.Denied:
                    return new Color(200, 0, 0);
                default:
                    if ((CursorItem != null) && (CursorItem.Place == ItemPlaceEnum.InShop))
                    {
                        return Color.White;                        
                    }
                    return new Color(40, 160, 255);
            }
        }

        public string GetParamText(HeroItem item, string paramName)
        {
            // basePowerUp and baseUpgrade come from the item's summary of this parameter; their
            // difference below is the upgrade bonus.
            item.TryGetBaseParamSummary(paramName, out float basePowerUp, out float baseUpgrade);
            string textFormat = TextBundle.GetText($"param_{paramName}");
            // Returns null when there is no text for the parameter, and the text unchanged when it
            // has no placeholders.
            if (textFormat != null)
            {
                if (textFormat.Contains("@"))//Some params can hit without bonus
                {
                    bool hasBonus;
                    // The base value is written when it is non-zero, or when there is no upgrade
                    // value at all; otherwise only the bonus is written.
                    if ((basePowerUp != 0) || (baseUpgrade == 0))
                    {
                        string text;                        
                        // NaN or infinite values are written as a fixed placeholder text instead
                        // of a number.
                        if ((float.IsNaN(basePowerUp)) || (float.IsInfinity(basePowerUp)))
                        {                            
                            text = "!#@WTF?";
                        }
                        else
                        {
                            text = Utils.FormatBigNumber(basePowerUp);                            
                        }
                        string signColor;
                        // Colour code \9 for negative values and \1 otherwise; a + is added only
                        // for non-negative values in the signed forms.
                        if (basePowerUp < 0)
                        {
                            signColor = "\\9";
                        }
                        else
                        {
                            signColor = "\\1";
                        }
                        textFormat = textFormat.Replace("@val", $"{signColor}{text}");
                        textFormat = textFormat.Replace("@sig_val", $"{signColor}{(basePowerUp < 0 ? "" : "+")}{text}");
                        // The value is read as a percentage of the hero's total DPS: with DPS 200
                        // and a value of 15 the text shows 30.
                        textFormat = textFormat.Replace("@total_dps_percent", $"{signColor}{Utils.FormatBigNumber(MyHero.GetTotalDPS() * (basePowerUp / 100))}");                
                        HeroItem weaponItem = item.GetWeaponItemForGem();                
                        if (weaponItem != null)
                        {
                            float weaponBasePowerUp;
                            // The weapon value is looked up as dps, then as collision_dps, and
                            // falls back to 0, taking the second out value of the lookup.
                            if (!weaponItem.TryGetBaseParamSummary("dps", out float weaponBaseUpgrade, out weaponBasePowerUp))
                            {
                                if (!weaponItem.TryGetBaseParamSummary("collision_dps", out weaponBaseUpgrade, out weaponBasePowerUp))
                                {
                                    weaponBasePowerUp = 0;
                                }
                            }
                            // The value is taken as a percentage of the weapon's value: a weapon
                            // value of 400 with 10 shows +40.
                            textFormat = textFormat.Replace("@weapon_dps_percent", $"{signColor}{(basePowerUp < 0 ? "" : "+")}{Utils.FormatBigNumber(weaponBasePowerUp * (basePowerUp / 100))}");
                        }
                        else
                        {
                            // When the gem has no weapon to apply to, a fixed text replaces this
                            // placeholder.
                            textFormat = textFormat.Replace("@weapon_dps_percent", TextBundle.GetText("param_no_weapon_for_gem"));
                        }
                        // The neg_sig_val form swaps the two colour codes, \9 for positive values
                        // and \1 otherwise.
                        if (basePowerUp > 0)
                        {
                            signColor = "\\9";
                        }
                        else
                        {
                            signColor = "\\1";
                        }
                        textFormat = textFormat.Replace("@neg_sig_val", $"{signColor}{(basePowerUp < 0 ? "" : "+")}{text}");
                        float bombBasePowerUp = 0;
                        float bombBaseUpgrade = 0;
                        HeroSlot bombSlot = MyHero.GetSlot(HeroSlotEnum.bomb);
                        // The bomb percentage counts only when the bomb slot holds an item of type
                        // Bomb; otherwise the base is 0 and 0 is shown.
                        if ((bombSlot.Item != null) && (bombSlot.Item.Data.ItemType == ItemTypeEnum.Bomb))
                        {
                            bombSlot.Item.TryGetBaseParamSummary("bomb_damage", out bombBasePowerUp, out bombBaseUpgrade);                            
                        }
                        // The bomb form uses the bomb's upgrade value: 1000 with 5 shows 50.
                        textFormat = textFormat.Replace("@bomb_damage_percent", $"\\1{Utils.FormatBigNumber(bombBaseUpgrade * (basePowerUp / 100))}");
                        hasBonus = true;
                    }
                    else
                    {
                        textFormat = textFormat.Replace("@val", "");
                        textFormat = textFormat.Replace("@sig_val", "");
                        textFormat = textFormat.Replace("@total_dps_percent", "");                
                        textFormat = textFormat.Replace("@bomb_damage_percent", "");                        
                        hasBonus = false;
                    }
                    
                    // The bonus is the upgrade value minus the base value: base 10 and upgrade 14
                    // give 4. Colour code 9 marks a change that makes the parameter worse, using
                    // IsParamLessBetter, and code 8 one that improves it.
                    float upgradePart = baseUpgrade - basePowerUp;                
                    if (upgradePart != 0)
                    {                    
                        int bonusColor;
                        if (((upgradePart < 0) && (!HeroItem.IsParamLessBetter(paramName))) || ((upgradePart > 0) && (HeroItem.IsParamLessBetter(paramName))))
                        {
                            bonusColor = 9;
                        }
                        else
                        {
                            bonusColor = 8;
                        }
                        if (hasBonus)
                        {
                            // After a written base value the bonus has its own sign and spacing,
                            // giving " + 4"; without one the signed number stands alone.
                            textFormat = textFormat.Replace("@bonus", $" \\{bonusColor}{(upgradePart > 0 ? "+ " : "- ")}{Utils.FormatBigNumber(Math.Abs(upgradePart))}");
                        }
                        else
                        {
                            textFormat = textFormat.Replace("@bonus", $"\\{bonusColor}{Utils.FormatBigNumber(upgradePart)}");
                        }
                    }
                    else
                    {
                        textFormat = textFormat.Replace("@bonus", "");
                    }
                }
            }            
            return textFormat;
        }

        public void SellItem(HeroItem item)
        {
            // Sale order: the item starts flying back to the shop, the selection is dropped, the
            // credited price is shown near the cash display, GameJnG performs the sale and the
            // shop list scrolls to where the item now sits.
            if (item != null)
            {
                ItemFlySet.StartToShop(item);
                CancelSelection();
                GameCore.PlaySound("menu_money", 100, 0, false);
                AddCursorMessage($"+{Utils.FormatMoney(item.Price)}", new Vector2(Position.X + 159, Position.Y + 995), new Color(255, 255, 0));
                PanelCargo.SetCashEffect();
                GameJnG.SellItem(item);
                PanelShop.ScrollToSlot(PanelShop.GetSlotIndex(item));
            }
        }

        public void BuyItem(HeroItem item)
        {
            // Only money and feedback are handled here: Cash drops by Price, and moving the item
            // is left to the caller.
            GameJnG.Cash -= item.Price;
            GameCore.PlaySound("menu_money", 100, 0, false);
            AddCursorMessage($"{Utils.FormatMoney(-item.Price)}", new Vector2(Position.X + 159, Position.Y + 995), Color.Red);
            PanelCargo.SetCashEffect();
        }

        public void UpgradeItem(HeroItem item)
        {
            if (item != null)
            {
                // Upgrades only up to MaxLevel and only when the price of the next level fits into
                // Cash; at Level 2 the cost is GetUpgradePrice(3).
                if (item.IsUpgradable)
                {
                    if (item.Level < item.Data.MaxLevel)
                    {
                        int price = item.GetUpgradePrice(item.Level + 1);
                        if (price <= GameJnG.Cash)
                        {
                            ChangeItemLevel(item, 1);
                            GameJnG.Cash -= price;
                            GameCore.PlaySound("menu_money", 100, 0, false);
                            AddCursorMessage($"-{Utils.FormatMoney(price)}", new Vector2(Position.X + 159, Position.Y + 995), Color.Red);
                            PanelCargo.SetCashEffect();
                        }
                        // The TV is reset to SelectedItem after the attempt, whether or not the
                        // upgrade was paid.
                        PanelInfo.TVItem = null;
                        PanelInfo.SetTVItem(SelectedItem);
                    }
                }
            }
        }

        public void DowngradeItem(HeroItem item)
        {
            if (item != null)
            {
                if (item.Level > 0)
                {
                    // The refund is the price at the level below the current one, computed before
                    // the level changes: at Level 3 the refund is GetUpgradePrice(2) and the item
                    // ends at Level 2. Level 0 gives no refund.
                    int price = item.GetUpgradePrice(item.Level - 1);
                    ChangeItemLevel(item, -1);
                    GameJnG.Cash += price;
                    GameCore.PlaySound("menu_money", 100, 0, false);
                    AddCursorMessage($"+{Utils.FormatMoney(price)}", new Vector2(Position.X + 159, Position.Y + 995), new Color(255, 255, 0));
                    PanelCargo.SetCashEffect();
                }
            }
            // The TV refresh runs even when nothing was changed.
            PanelInfo.TVItem = null;
            PanelInfo.SetTVItem(SelectedItem);
        }

        public void ChangeItemLevel(HeroItem item, int deltaLevel)
        {
            // Changes nothing for null, non-upgradable items or a zero delta. A delta that would
            // leave 0 to MaxLevel is dropped whole rather than clamped: Level 4, MaxLevel 5 and
            // delta +2 keep Level 4.
            if (item == null)
            {
                return;
            }
            if (!item.IsUpgradable)
            {
                return;
            }
            if (deltaLevel == 0)
            {
                return;
            }
            if (deltaLevel > 0)
            {
                if (item.Level + deltaLevel <= item.Data.MaxLevel)
                {
                    item.Level += deltaLevel;
                }
            }
            else if (item.Level + deltaLevel >= 0)
            {
                item.Level += deltaLevel;
            }
            // After any accepted delta, an item in a slot rebuilds its hero's ship, while an item
            // elsewhere triggers a general parameter recalculation.
            if (item.MySlot != null)
            {
                item.MySlot.MyHero.RebuildShipConfiguration();
            }
            else
            {
                GameJnG.RecalculateItemParams(null);
            }
        }

        public void ApplyLoadoutItem(HeroItem item)
        {
            // The chosen loadout takes the hero's current loadout item's place in cargo at the
            // same index, then the hero applies it.
            int prevLoadoudIndex = item.CargoIndex;
            GameJnG.Cargo.RemoveItem(item);
            GameJnG.Cargo.SetItem(prevLoadoudIndex, MyHero.CurrentLoadoutItem);
            MyHero.CurrentLoadoutItem = item;
            MyHero.ApplyLoadout(item.Loadout, null);
            var slotPosition = PanelCargo.GetSlotPosition(prevLoadoudIndex);
            Utils.Clamp(slotPosition, new Vector2(0, 100), new Vector2(300, 1030));
            CancelSelection();            
            GameCore.PlaySound("menu_item_place", 100, 0, false);
        }

        public void SwapItems(HeroItem firstItem, HeroItem secondItem)
        {
            // A null second item returns at once without cancelling the selection, and a null
            // first item only cancels it.
            if (secondItem == null) return;
            if (firstItem != null)
            {
                // Handles cargo-cargo, cargo-slot, slot-cargo and slot-slot; any other
                // combination, such as a shop item, changes nothing but still cancels the
                // selection.
                switch (firstItem.Place)
                {
                    case ItemPlaceEnum.InCargo:
                        if (secondItem.Place == ItemPlaceEnum.InCargo)
                        {
                            GameJnG.Cargo.SwapItems(firstItem.CargoIndex, secondItem.CargoIndex);
                        }
                        else if (secondItem.Place == ItemPlaceEnum.InHeroSlot)
                        {
                            GameJnG.Cargo.SwapItemWithSlot(firstItem.CargoIndex, MyHero.MyShip, secondItem.MySlot.SlotType);
                        }
                        break;
                    case ItemPlaceEnum.InHeroSlot:
                        if (secondItem.Place == ItemPlaceEnum.InCargo)
                        {
                            GameJnG.Cargo.SwapItemWithSlot(secondItem.CargoIndex, MyHero.MyShip, firstItem.MySlot.SlotType);
                        }
                        else if (secondItem.Place == ItemPlaceEnum.InHeroSlot)
                        {
                            // The second item's slot is captured first, since the next SetItem
                            // call puts the second item into the first item's slot.
                            var tempSlot = secondItem.MySlot;
                            firstItem.MySlot.SetItem(secondItem);
                            tempSlot.SetItem(firstItem);                            
                        }
                        break;
                }
            }
            CancelSelection();
        }

        private void RenderHeroPreviewLevel(float elapsedTime)
        {
            // Switches the viewport before the matrix update so the level renders with 675 by 380
            // matrices, then draws it into HeroPreviewRenderTarget and restores the screen target,
            // viewport, matrices and lighting.
            GameCore.UseRenderTarget = true;
            GameCore.CurrentLevel = HeroPreviewLevel;
            GameCore.MainViewPort = _levelPreviewViewPort;
            GameCore.UpdateViewScaleMatrix();
            HeroPreviewLevel.Update(elapsedTime);
            GameCore.RenderLightAndShadow(HeroPreviewLevel.Camera);
            GameCore.GraphicsDeviceStatic.SetRenderTarget(HeroPreviewRenderTarget);
            GameCore.UpdateViewScaleMatrix();
            GameCore.EffectLightBasic.Update();
            HeroPreviewLevel.Draw(false);
            GameCore.GraphicsDeviceStatic.SetRenderTarget(GameCore.ScreenRenderTarget);            
            GameCore.MainViewPort = GameCore.GraphicsDeviceStatic.Viewport;
            GameCore.UpdateViewScaleMatrix();
            GameCore.EffectLightBasic.Update();
        }

        public void DrawHeroPreviewLevel(Vector2 position)
        {
            GameCore.UpdateViewScaleMatrix();
            GameCore.EffectLightBasic.Update();
            // The preview is drawn opaque, so it fades by darkening: at ShowHidePercentage 0.5 the
            // tint is 127 grey.
            byte factor = (byte)(255 * ShowHidePercentage);
            GameCore.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None, GameCore.RasterizerState, null, GameCore.ViewPortMatrix);
            GameCore.SpriteBatch.Draw(HeroPreviewRenderTarget, position, null, new Color(factor, factor, factor));
            GameCore.SpriteBatch.End();
        }

        private void DrawHintLine()
        {
            if ((_hintLinetAlphaFactor > 0) && (HintText != null))
            {
                // Centred at x 960; a larger font moves the line up, reaching y 1049 at FontScale
                // 1.
                float y = 1054f - 5 * Options.FontScale;
                SpriteBatchBegin(false);
                FontDefault.Write(SpriteBatchNoLight, HintText, 960, y, FONT_SCALE_TEXT_HINT, new Color(255, 255, 255), TextAlign.Center, alphaFactor: _hintLinetAlphaFactor * ShowHidePercentage);
                SpriteBatchEnd(false);
            }            
        }

        public void DrawSlot(SpriteAtlas atlasSlot, Transformation trans, HeroItem item, float alphaFactor = 1f, bool bAsLoadoutPreview = false)
        {
            // Frame 8 marks a loadout preview and frame 0 a normal slot.
            Color color = new Color(1f, 1f, 1f, alphaFactor);            
            atlasSlot.DrawFrame(SpriteBatchLight, bAsLoadoutPreview ? 8 : 0, color, trans);            
            if (item != null)
            {
                // Items in flight are skipped here and drawn by ItemFlySet instead.
                if (!ItemFlySet.Contains(item))
                {
                    if (item.Data.IconAtlas != null)
                    {
                        if (bAsLoadoutPreview)
                        {
                            // Loadout previews draw the icon additively with the blinking alpha
                            // from Update.
                            item.Data.IconAtlas.DrawFrame(SpriteBatchLight, item.GetIconFrame(), new Color(color, _slotBlinkAlpha), trans, BlendModeEnum.Additive);
                        }
                        else
                        {
                            item.Data.IconAtlas.DrawFrame(SpriteBatchLight, item.GetIconFrame(), color, trans, BlendModeEnum.Normal);
                        }
                    }
                    // The set-complete icon appears only for items fitted in a hero slot.
                    if (item.IsMyItemSetComplete && item.Place == ItemPlaceEnum.InHeroSlot)
                    {
                        AtlasItemSetIcon.DrawFrame(SpriteBatchLight, 0, color, trans);
                    }
                    if (item.IsUpgradable)
                    {
                        if ((item.Place != ItemPlaceEnum.InShop) || item.Level > 0)//Hide level 0 in shop
                        {
                            if ((item.Level < item.Data.MaxLevel) && (!item.IsUpgradeTooExpensive))
                            {
                                // The green frames follow the brown ones by 4, so level 2 uses
                                // frame 6 when another affordable upgrade exists and frame 2
                                // otherwise.
                                AtlasSlotLevel.DrawFrame(SpriteBatchLight, item.Level + 4, color, trans);//Green level frame
                            }
                            else
                            {
                                AtlasSlotLevel.DrawFrame(SpriteBatchLight, item.Level, color, trans);//Brown level frame
                            }
                        }
                    }
                    if (item.Data.ItemType == ItemTypeEnum.Loadout)
                    {
                        if (item.Loadout != null)
                        {
                            AtlasSlot.DrawFrame(SpriteBatchLight, 7, color, trans, BlendModeEnum.Additive);
                            FontDefault.Write(SpriteBatchLight, $"{item.Loadout.Number}", trans.WorldPosition.X + 10, trans.WorldPosition.Y + 37, new Vector2(0.5f), color, TextAlign.Center, blendMode: BlendModeEnum.Additive);
                        }
                    }
                    // A shop item is marked new when its range starts at the current stage plus
                    // 1000 times the difficulty, counting at least 1: stage 3 at difficulty 0
                    // gives 1003, and at difficulty 2 gives 2003.
                    if (((item.Place == ItemPlaceEnum.InShop)) && (item.Data.ShopStageRange.From == (GameJnG.StageNumber + Math.Max(1, GameJnG.Difficulty) * 1000)))
                    {
                        AtlasSlot.DrawFrame(SpriteBatchLight, 9, color, trans, BlendModeEnum.Normal);//Red new item frame
                    }
                }
            }                
        }

        /// <summary>
        /// HP | Heat | Total DPS
        /// </summary>
        internal void DrawSummaryStats()
        {            
            // Rows are 18 apart. The font scale is capped at 0.5, so FontScale 1.5 still uses 0.5,
            // and values start at the widest label width times that scale plus 12.
            int st = 18;
            Transformation trans = Transformation.CreateByPosition(1020, 432);
            AtlasSummaryStatsBgr.DrawFrame(SpriteBatchNoLight, 0, new Color(255, 255, 255, (int)(255 * ShowHidePercentage)), trans, BlendModeEnum.Normal);
            Vector2 scale = new Vector2(Math.Min(FONT_SCALE_LABEL_SMALL.X, 0.5f));
            Vector2 pos = trans.Position + new Vector2(2, 7);
            float x = pos.X + _shipStatsLabelWidth * scale.X + 12;
            Color yellow = new Color(255, 255, 0, (int)(255 * ShowHidePercentage));
            Color blue = new Color(90, 210, 255, (int)(255 * ShowHidePercentage));            
            FontDefault.Write(SpriteBatchNoLight, $"{TextBundle.GetText("shop_summary_hp")}:", pos.X, pos.Y, scale, yellow);
            // HP reads 0 when the hero has no spawned object; the shield is appended after the
            // measured width of the HP text.
            string hp = $"{(int)(MyHero.MyObject?.MaxHP ?? 0)}";            
            FontDefault.Write(SpriteBatchNoLight, $"{hp}", x, pos.Y, scale, blue);
            if (MyHero.MaxShield > 0)
            {
                FontDefault.Write(SpriteBatchNoLight, $" + {(int)MyHero.MaxShield}", x + FontDefault.MeasureFont(hp).X * scale.X, pos.Y, scale, blue);
            }            
            pos.Y += st;
            FontDefault.Write(SpriteBatchNoLight, $"{TextBundle.GetText("shop_summary_heat")}:", pos.X, pos.Y, scale, yellow);
            Color heatColor;
            // Heat is shown in red above 90 %, orange between 75 % and 90 %, and blue otherwise.
            if (MyHero.HeatPercent > 0.9f)
            {
                heatColor = new Color(255, 0, 0, (int)(255 * ShowHidePercentage));
            }
            else if (MyHero.HeatPercent > 0.75f)
            {
                heatColor = new Color(255, 200, 0, (int)(255 * ShowHidePercentage));
            }
            else
            {
                heatColor = blue;
            }
            FontDefault.Write(SpriteBatchNoLight, $"{Utils.FormatDecimal1(MyHero.GetTotalHeatPS())} ({(int)(MyHero.HeatPercent * 100)} %)", x, pos.Y, scale, heatColor, TextAlign.Left, 80);            
            pos.Y += st;
            FontDefault.Write(SpriteBatchNoLight, $"{TextBundle.GetText("shop_summary_total_dps")}:", pos.X, pos.Y, scale, yellow);
            FontDefault.Write(SpriteBatchNoLight, $"{Utils.FormatBigNumber(MyHero.GetTotalDPS())}", x, pos.Y, scale, blue);
            pos.Y += st;
        }

        private void DrawExtraButtons()
        {
            // The test range button is drawn in the lit batch on every screen except Mia.
            if (CurrentScreen != ShopScreenEnum.Mia)
            {
                SpriteBatchBegin(true);
                ButtonTestRange.Draw();
                SpriteBatchEnd(true);
            }            
        }

        /// <summary>
        /// Returns previous light factor
        /// </summary>
        public float ChangeLightFactor(float lightFactor)
        {
            // The lit batch is ended so everything queued so far keeps the old factor, then
            // restarted with the new one; it must be called between SpriteBatchBegin(true) and
            // SpriteBatchEnd(true), and the returned factor lets the caller restore it.
            var factor = GameCore.EffectLight.LightFactor;
            SpriteBatchLight.End();
            GameCore.EffectLight.SetLightFactor(LayerShop, lightFactor);
            SpriteBatchBegin(true);
            return factor;
        }

        public void SpriteBatchBegin(bool bLight = true)
        {
            // The scissor rectangle is set before either batch begins. The lit batch uses the
            // light effect at factor 1 on LayerShop while the shop is enabled, and otherwise at 0
            // on the level's main layer.
            GameCore.SetViewScissorRectangle();
            if (bLight)
            {
                SpriteBatchLight.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, GameCore.EffectLight.MyEffect, GameCore.ViewPortMatrix);
                if (GameCore.IsShopMenuEnabled)
                {
                    GameCore.EffectLight.SetLightFactor(LayerShop, 1);
                }
                else
                {
                    GameCore.EffectLight.SetLightFactor(GameCore.GameLevel.MainLayer, 0);                    
                }
            }
            else
            {
                SpriteBatchNoLight.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, GameCore.ViewPortMatrix);
            }
        }

        public void SpriteBatchEnd(bool bLight = true)
        {
            // Must match the flag given to SpriteBatchBegin, since the two batches are separate
            // objects.
            if (bLight)
            {
                SpriteBatchLight.End();
            }
            else
            {
                SpriteBatchNoLight.End();
            }
        }

        /// <summary>
        /// No skull if gameMode is Normal
        /// </summary>
        public void DrawGameModeSkull(GameModeEnum gameMode, Transformation trans, int alpha)
        {
            // HardCore uses badge frame 1 and every other non-standard mode frame 0. The badge is
            // drawn 99 lower, and the offset is written into the passed transformation, so the
            // caller's object moves too.
            if (gameMode != GameModeEnum.Standard)
            {
                int frame;
                if (gameMode == GameModeEnum.HardCore)
                {
                    frame = 1;//Hardcore
                }
                else
                {
                    frame = 0;//Easy
                }
                trans.Position.Y += 99;
                PanelHeroStats.AtlasBadge.DrawFrame(SpriteBatchLight, frame, new Color(255, 255, 255, alpha), trans);                
            }
        }

        private void DrawBottomFiller(Color color)
        {            
            // Both fillers are drawn in the lit batch at the positions Update gave them.
            SpriteBatchBegin(true);
            _objBottomFillerLeft.Draw();
            _objBottomFillerRight.Draw();            
            SpriteBatchEnd(true);
        }

        private void DrawLoadoutItem()
        {
            // Draw calls this only when the hero has a loadout and cargo holds at least one. The
            // panel's alpha combines the big ship's fade and the menu's fade, with the background
            // at 80 % of that, and the loadout number sits in a slot frame above it.
            SpriteBatchBegin(false);
            Transformation trans = Transformation.CreateByPosition(480, 425);
            var color1 = new Color(1f, 1f, 1f, 0.8f * BigShip.ShowHidePercentage * ShowHidePercentage);
            AtlasLoadout.DrawFrame(SpriteBatchNoLight, 0, color1, trans);
            var color = new Color(1f, 1f, 1f, BigShip.ShowHidePercentage * ShowHidePercentage);
            GameCore.FontNoBorder.Write(SpriteBatchNoLight, TextBundle.GetText("shop_loadout"), trans.Position.X - 45, trans.Position.Y - 5 - 6 * Options.FontScale, ShopMenu.FONT_SCALE_LABEL, color, TextAlign.Center, blendMode: BlendModeEnum.Additive);
            Transformation trans2 = new Transformation(trans);
            trans2.Position.X += 10;
            trans2.Position.Y -= 28;            
            AtlasSlot.DrawFrame(SpriteBatchNoLight, 7, color, trans2, BlendModeEnum.Additive);
            GameCore.FontNoBorder.Write(SpriteBatchNoLight, $"{MyHero.CurrentLoadoutItem.Loadout.Number}", trans2.Position.X + 9, trans2.Position.Y + 36, ShopMenu.FONT_SCALE_LABEL, color, TextAlign.Center, blendMode: BlendModeEnum.Additive);
            // The swapper badge frame depends on the player number: frame 1 plus PlayerNumber.
            if (MyHero.IsLoadoutSwapperEnabled)
            {
                trans.Position.X += 47;
                trans.Position.Y -= 2;
                AtlasLoadout.DrawFrame(SpriteBatchNoLight, 1 + MyHero.PlayerNumber, color, trans, BlendModeEnum.Normal);
            }            
            SpriteBatchEnd(false);
        }

        public void Draw()
        {
            // Nothing is drawn before the first Update after Show, since that Update loads the
            // preview and lights.
            if (!WasFirstUpdateDone)
            {
                return;
            }

            if (State == ShopMenuState.Hiding || State == ShopMenuState.HidingToLevelLoading || State == ShopMenuState.HidingToMainMenu)
            {
                // Signals IsHideReady that a fully faded frame has been drawn.
                if (ShowHidePercentage <= 0)
                {
                    _lastHideFrameDrawed = true;
                }                
            }
            GUILevel.SetCurrentLayer(LayerShop);
            GameCore.GraphicsDeviceStatic.SetRenderTarget(GameCore.LevelRenderTarget);
            GameCore.UpdateViewScaleMatrix();
            GameCore.UseRenderTarget = true;            
            GameCore.SetDefaultRenderTarget();
            // The shop scene needs the menu not hidden, the mission screen not fully visible and
            // some opacity; while hiding from the mission screen it is skipped.
            if ((State != ShopMenuState.Hidden) && (ScreenMission.State != ShopMenuState.Visible) && (ShowHidePercentage > 0))
            {
                if ((CurrentScreen != ShopScreenEnum.Mission) || ((State != ShopMenuState.Hiding) && (State != ShopMenuState.HidingToLevelLoading) && (State != ShopMenuState.HidingToMainMenu)))
                {
                    // The preview is drawn only while the gate is open, matching the condition
                    // under which Update renders it.
                    if (ShopBackground.GateState != GateStateEnum.Closed)
                    {
                        DrawHeroPreviewLevel(new Vector2(1010, 123));
                    }
                    GameCore.EffectLightBasic.SetLightMaps(true);
                    GameCore.EffectLight.SetLightMaps(true);
                    ShopBackground.Draw();
                    BigShipSlotSet.Alpha = ((byte)(255 * ShowHidePercentage));
                    BigShipSlotSet.Draw();
                    if ((MyHero.CurrentLoadoutItem != null) && (MyHero.CurrentLoadoutItem.Loadout != null) && (GameJnG.Cargo.LoadouCount > 0))
                    {
                        DrawLoadoutItem();
                    }
                    DrawExtraButtons();
                }
            }
            // From here on the layers stack back to front: hint background, mission screen,
            // fillers, mission frame, panels, diodes, flying items, top buttons, parameter box,
            // modals, hint line, cursor and messages.
            PanelInfo.DrawHintBackground();
            if (ScreenMission.State != ShopMenuState.Hidden)
            {
                GameCore.EffectLightBasic.SetLightMaps(true);
                GameCore.EffectLight.SetLightMaps(true);
                ScreenMission.Draw();
            }
            DrawBottomFiller(new Color(1f, 1f, 1f, ShowHidePercentage));
            if (ScreenMission.State != ShopMenuState.Hidden)
            {
                ScreenMission.DrawFrame();
            }
            // On the Mia screen PanelMia takes the place of the cargo, shop and ship parameter
            // panels.
            if (CurrentScreen != ShopScreenEnum.Mia)
            {
                PanelCargo.Draw();
                PanelShop.Draw();
                PanelShipParams.Draw();
            }
            else
            {
                PanelMia.Draw();
            }            
            PanelHeroStats.Draw();
            PanelFaceSelector.Draw();
            PanelInfo.Draw();            
            SpriteBatchBegin(true);
            foreach (var diode in _diodeList)
            {
                diode.Draw();
            }
            SpriteBatchEnd(true);
            ItemFlySet.Draw();
            PanelTopButtons.Draw();
            // The hovered item's parameter box is shown only when it differs from the selected
            // item and the menu is fully visible.
            if ((CursorItem != null) && (CursorItem != SelectedItem) && (ScreenMission.State != ShopMenuState.Visible) && (State == ShopMenuState.Visible))
            {
                PanelInfo.DrawParamBox(CursorItem);
            }

            if (GameJnG.PopupMenuOptions.State != ShopMenuState.Hidden)
            {
                // Modal backgrounds darken in step with the dialog's own fade: alpha 200 gives a
                // factor of 0.5.
                GameCore.DrawDarkBackground(GameJnG.PopupMenuOptions.Color.A / 400f);
                GameJnG.PopupMenuOptions.Draw();
            }
            else if (YesNoEndCampaign.State != ShopMenuState.Hidden)
            {
                GameCore.DrawDarkBackground(YesNoEndCampaign.Color.A / 400f);
                YesNoEndCampaign.Draw();
            }
            else if (YesNoResetHeroProfiles.State != ShopMenuState.Hidden)
            {
                GameCore.DrawDarkBackground(YesNoResetHeroProfiles.Color.A / 400f);
                YesNoResetHeroProfiles.Draw();
            }

            if (ItemView.State != ItemViewStateEnum.Hidden)
            {
                ItemView.Draw();
            }

            if (Atarix.State != AtarixStateEnum.Hidden)
            {
                GameCore.DrawDarkBackground(Atarix.Color.A / 400f);
                Atarix.Draw();
            }
            
            DrawHintLine();
            // The mouse shows the cursor and its symbol; other controllers show only the symbol
            // over the focused slot, hidden when that slot is scrolled outside the visible band
            // (130 to 960 for cargo, 130 to 1050 for the shop).
            if (CurrentController == GameInput.ControllerTypeEnum.Mouse)
            {
                Cursor.Draw();
                Cursor.DrawSymbol(Cursor.Position + new Vector2(40, 38));
            }
            else if (PanelCargo.CursorSlotIndex >= 0)
            {
                Vector2 pos = PanelCargo.GetSlotPosition(PanelCargo.CursorSlotIndex) + SLOT_CENTER_OFFSET;
                if ((pos.Y > 130) && (pos.Y < 960))
                {
                    Cursor.DrawSymbol(pos);                    
                }
            }
            else if (BigShipSlotSet.CursorSlot != null)
            {
                Cursor.DrawSymbol(BigShipSlotSet.GetCursorSlotPosition() + SLOT_CENTER_OFFSET);
            }
            else if (PanelShop.CursorSlotIndex >= 0)
            {
                Vector2 pos = PanelShop.GetCursorSlotPosition() + SLOT_CENTER_OFFSET;
                if ((pos.Y > 130) && (pos.Y < 1050))
                {
                    Cursor.DrawSymbol(pos);
                }
            }
            SpriteBatchBegin(false);
            foreach (var cursorMessage in _cursorMessageList)
            {
                cursorMessage.Draw(SpriteBatchNoLight);
            }
            SpriteBatchEnd(false);
            // All shop drawing went into the level render target, which is now put on screen
            // before light maps are switched off for whatever is drawn next.
            GameCore.DrawLevelRenderTarget(false, Color.White);            
            GameCore.EffectLightBasic.SetLightMaps(false);
            GameCore.EffectLight.SetLightMaps(false);
        }
    }
}
