/*
 * Runs the game loop on top of the Microsoft.Xna.Framework Game class. The constructor loads
 * options and configures the graphics device manager, and Initialize creates the objects that need
 * the device. The heavy CoreInit and CoreLoad work runs from Update only after the first Draw has
 * put a splash image on screen; the _coreInitState counter drives that sequence. Each Update
 * scales frame time by a smoothed time factor, reads input, hands the frame to the splash screen,
 * main menu, shop or level-side menus and editor, and then updates the level. Draw renders the
 * light and shadow maps, draws the level and overlays onto ScreenRenderTarget, and finally copies
 * that target to the back buffer. Most state is static, so other classes reach the device,
 * batches, effects, levels and content lookups through GameCore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using FarseerPhysics;
using FarseerPhysics.DebugView;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Runtime;

using SyreVel;
using SyreVel.Debug;

using SyreVel.Font.BMFont;
using SyreVel.JnG;
using SyreVel.Menu;
using SyreVel.Sound;
using SyreVel.Steam;

using GameInput = SyreVel.GameInput;
using DataConstant = SyreVel.DataConstant;
using SyreVel.Editor;

using SyreVel.Spine;

namespace SyreVel
{
    /// <summary>
    /// Most members are static and are assigned by this instance's constructor, Initialize and
    /// CoreInit. They stay null or default until those have run, so static helpers such as
    /// DrawBegin or PlaySound depend on that startup order.
    /// </summary>
    public class GameCore : Game
    {
        public const int MAX_PLAYERS = 2;
        /// <summary>
        /// MAX_LIGHT_MAP sets the length of both LightMapArray and ShadowMapArray. GetRenderEffect
        /// also uses it as the exclusive upper bound for a layer's ShadowFromMapNumber, so valid
        /// map numbers are 0, 1 and 2.
        /// </summary>
        public const int MAX_LIGHT_MAP = 3;

        /// <summary>
        /// CoreLoad passes this name to GameLoader. When that load returns false, the level set,
        /// global content, save game and default hero setup are all skipped, and only the font and
        /// text bundle are loaded.
        /// </summary>
        public const string GAME_FILE_NAME = "game.txt";

        public const string GL_DX = "GL";

        public static string APP_NAME = "Jets'n'Guns 2";
        public static string APP_VERSION = "1.03";
        public static string LEVEL_DIR = "level";

        /// <summary>
        /// The fixed 1920x1080 coordinate space that HUD and menu positions are written in.
        /// UpdateViewScaleMatrix maps it onto the real window with one uniform scale plus a
        /// letterbox offset, so hard-coded positions such as 960,540 land at the screen centre
        /// whatever the window size.
        /// </summary>
        public const float VIRTUAL_SCREEN_WIDTH = 1920f;
        public const float VIRTUAL_SCREEN_HEIGHT = 1080f;

        internal DebugViewXNA PhysDebugView;
        /// <summary>
        /// The simulation step set in Update: raw frame seconds capped at 0.05, set to zero while
        /// paused, then multiplied by TimeFactor. Level, HUD, boss meters, sound and the fade
        /// effect advance by this value.
        /// </summary>
        public static float ElapsedTime;
        public static Allocator Allocator;
        /// <summary>
        /// Gives static code access to the device without a Game reference. It is valid only once
        /// the GraphicsDeviceManager created in the constructor has produced its device.
        /// </summary>
        public static GraphicsDevice GraphicsDeviceStatic
        {
            get { return GraphicsDeviceManager.GraphicsDevice; }
        }
        public static GraphicsDeviceManager GraphicsDeviceManager;
        public static SpriteBatch SpriteBatch;
        public static SpriteBatch SpriteBatchDistortion;
        public static TriangleBatch TriangleBatch;
        public static TriangleBatchTextured TriangleBatchTextured;
        public static GameContent GlobalContent;
        /// <summary>
        /// Covers the whole client area of the window and is rebuilt by InitMainViewPort on every
        /// refresh. The render targets, ViewPortMatrix and the physics debug projection are all
        /// sized from it.
        /// </summary>
        public static Viewport MainViewPort;
        /// <summary>
        /// Update copies Game.IsActive into this every frame, and the Activated handler sets it
        /// true. The Deactivated handler only reads it.
        /// </summary>
        public static bool IsApplicationActive { get; private set; }
        public static Texture2D DefaultTexture;

        public static EffectLight EffectLight;
        public static EffectLight EffectParticle;
        public static EffectLightBasic EffectLightBasic;
        public static EffectDistortion EffectDistortion;
        public static SyreVel.Editor.Editor Editor;
        public static Effect CurrentEffect;
        public static RasterizerState RasterizerState;

        /// <summary>
        /// Pixel offset of the scaled virtual screen inside the window. Only one axis is non-zero,
        /// and only when the window is not exactly 16:9. VirtualAspectRatio holds the uniform scale
        /// factor in both of its components.
        /// </summary>
        public static Vector2 ScreenCenterOffset;
        public static Vector2 VirtualAspectRatio;
        
        /// <summary>
        /// CurrentLevel is set in the constructor to the first GameLevel, and camera, scissor, zoom
        /// and physics-debug code read it. GameLevel is the instance that LoadGameLevel replaces
        /// with a new object on every load.
        /// </summary>
        public static GameLevel CurrentLevel;
        public static GameLevel GameLevel;
        public static TextureCache TextureCache;
        public static ISoundSystem SoundSystem;
        public static SteamManager SteamManager;
        /// <summary>
        /// ParseInput rewrites this every frame from whichever device produced input. It picks the
        /// control text shown in prompts such as the press-escape message.
        /// </summary>
        public static GameInput.ControllerTypeEnum CurrentController;
        /// <summary>
        /// Every LogErr call increments this count. GameExit writes the total to the log.
        /// </summary>
        public static int ErrorCount = 0;
        public static bool ForceUpdateBlendState;
        /// <summary>
        /// Raw seconds of the last frame from GameTime, with no cap and no time scaling. Input,
        /// menus, the console and debug scrolling use it, so they keep normal speed while the game
        /// is paused or slowed.
        /// </summary>
        public static float FrameTime;

        public static SyreVel.Debug.Console Console;
        public static BMFont FontNoBorder;

        /// <summary>
        /// When false, GetRenderEffect returns null and sprites are drawn without the light effect.
        /// Ctrl+Shift+F5 in debug input toggles it.
        /// </summary>
        public static bool IsLightRenderingEnabled;

        /// <summary>
        /// True in every main menu state except Hidden, which includes the transitional states.
        /// </summary>
        public static bool IsMainMenuEnabled
        {
            get { return GameJnG.MainMenu.State != MainMenuStateEnum.Hidden; }
        }

        public FrameCounter FpsCounter { get; private set; }

        /// <summary>
        /// Update resets this each frame from Options.UseDistortionShader. It is cleared for the
        /// rest of the frame when the splash screen is up or DrawPopupMenus runs.
        /// SetDefaultRenderTarget uses it to choose LevelRenderTarget over ScreenRenderTarget.
        /// </summary>
        public static bool UseRenderTarget = true;

        /// <summary>
        /// The frame cap enforced by the sleep loop at the end of Update; 0 means uncapped. Only
        /// SetMaxFPS assigns it.
        /// </summary>
        public int MaxFPS { get; private set; }

        /// <summary>
        /// Update clears this at the start of every frame and again after popup handling; nothing
        /// in this class sets it to true.
        /// </summary>
        public static bool UseShopLightMaps;

        public static bool IsShopMenuEnabled
        {
            get { return GameJnG.ShopMenu != null && GameJnG.ShopMenu.IsEnabled; }
        }

        public static bool IsSplashScreenEnabled
        {
            get { return GameJnG.SplashScreen != null && GameJnG.SplashScreen.Mode != SplashScreen.SplashScreenMode.Hidden; }
        }

        /// <summary>
        /// True while the in-level popup is showing, or while the options popup is showing with the
        /// shop closed. Options opened from inside the shop therefore do not count as an in-level
        /// menu.
        /// </summary>
        public static bool IsInLevelMenuEnabled
        {
            get
            {
                return
                    GameJnG.PopupMenuInLevel.State != ShopMenuState.Hidden ||
                    (GameJnG.PopupMenuOptions.State != ShopMenuState.Hidden && !IsShopMenuEnabled);
            }
        }

        /// <summary>
        /// Set when a viewport refresh happens with _coreInitState at 2 or more. That first occurs
        /// in Update right after CoreInit, so resize events during startup leave it false.
        /// </summary>
        public static bool IsMainViewPortInitialized = false;
        public static bool IsEditorEnabled;
        private static bool _updateHeroes = true;
        public static bool IsPaused = false;
        /// <summary>
        /// Update resets this to IsEditorEnabled every frame. The comma debug-scroll key sets it
        /// true for the remainder of that frame only.
        /// </summary>
        public static bool IgnoreDestroyOnRightEdge;

        /// <summary>
        /// Each array holds MAX_LIGHT_MAP maps created once in CoreInit. Update clears them through
        /// ResetLights, and RenderLightAndShadow renders them at the start of Draw. GetRenderEffect
        /// binds one shadow map to the light effect, chosen by the layer's ShadowFromMapNumber.
        /// </summary>
        public static LightMap[] LightMapArray;
        public static LightMap[] ShadowMapArray;

        public static SkeletonMeshRenderer SpineSkeletonRenderer;

        /// <summary>
        /// Update moves TimeFactor toward TargetTimeFactor by TimeFactorChangeSpeed per second of
        /// raw frame time, clamping at the target so it never overshoots. At speed 2, going from 1
        /// down to 0.25 takes 0.75 / 2 = 0.375 s.
        /// </summary>
        public static float TimeFactor = 1f;
        public static float TargetTimeFactor = TimeFactor;
        public static float TimeFactorChangeSpeed = 2f;

        /// <summary>
        /// Scale plus letterbox translation from virtual 1920x1080 coordinates to window pixels,
        /// built by UpdateViewScaleMatrix. LevelMatrix falls back to it when no level layer is
        /// current.
        /// </summary>
        public static Matrix ViewPortMatrix;
        /// <summary>
        /// SetupLevelRenderTarget sizes both targets to MainViewPort. ScreenRenderTarget collects
        /// the whole frame and is copied to the back buffer at the end of Draw. LevelRenderTarget
        /// receives level drawing only when UseRenderTarget is on, and DrawLevelRenderTarget copies
        /// it onto ScreenRenderTarget.
        /// </summary>
        public static RenderTarget2D LevelRenderTarget;
        public static RenderTarget2D ScreenRenderTarget;
        /// <summary>
        /// Holds the last rectangle built by SetViewScissorRectangle or by the camera branch of
        /// SetScissorRectangle. The viewport-wide branch writes the device scissor directly and
        /// leaves this field unchanged.
        /// </summary>
        public static Rectangle ScissorRectangle;
        public static int MaxParticleCountPerLayer;


        /// <summary>
        /// Startup state: 0 until the first Draw shows the splash, 1 until Update runs CoreInit,
        /// and 2 once CoreInit completes. It becomes 9 when CoreInit catches an exception, after
        /// which Update exits with code -1.
        /// </summary>
        private int _coreInitState;
        /// <summary>
        /// Measures time since the last frame-cap wait ended. It is not started until the first
        /// Restart in Update, so the first capped frame does not wait.
        /// </summary>
        private Stopwatch _loopStopwatch;
        static Logger _logger;
        private static BitmapFont _fontDebug;
        /// <summary>
        /// Pixel-space orthographic projection rebuilt in UpdateViewScaleMatrix; only the physics
        /// debug view uses it.
        /// </summary>
        private static Matrix _projectionMatrix;

        public static bool UpdateHeroes
        {
            get { return _updateHeroes; }
            // Only a true-to-false change has an effect: every hero's rigid body is destroyed and
            // the physics world processes the change immediately. Update assigns !IsEditorEnabled
            // each frame, so entering the editor removes hero bodies. Setting the value back to
            // true does not recreate them here.
            set
            {
                if (value == false && _updateHeroes)
                {
                    foreach (Hero hero in GameJnG.HeroList)
                    {
                        hero.DestroyRigidBody();
                    }

                    GameLevel?.PhysWorld.ProcessChanges();
                }

                _updateHeroes = value;
            }
        }

        /// <summary>
        /// Always false in the editor; otherwise it follows Options.SkipExpiredObjects.
        /// </summary>
        public static bool SkipExpiredObjects
        {
            get { return !IsEditorEnabled && Options.SkipExpiredObjects; }
        }

        /// <summary>
        /// True when the dark overlay alpha is exactly 0. That is both the end state of a fade-in
        /// and the start state of a fade-out.
        /// </summary>
        public static bool IsFadeEffectDone { get { return _fadeEffectAlpha == 0f; } }

        /// <summary>
        /// _fadeEffectAlpha is the opacity of the black overlay Draw puts over the level (1 is
        /// fully dark), and Update moves it toward _targetFadeEffectAlpha. _fadeEffectFirstFrame
        /// holds that movement back until Draw has rendered once after SetFadeEffect.
        /// _pressKeyAlphaFactor is the phase of the pulsing press-key prompt.
        /// </summary>
        static float _fadeEffectAlpha;
        static float _targetFadeEffectAlpha;
        static bool _fadeEffectFirstFrame;
        static float _pressKeyAlphaFactor;

        /// <summary>
        /// A fade-in starts fully dark at 1 and clears to 0; a fade-out starts at 0 and darkens to
        /// 1. Both set the first-frame flag, so the starting alpha is drawn once before Update
        /// begins changing it.
        /// </summary>
        public static void SetFadeEffect(bool bFadeIn)
        {
            if (bFadeIn)
            {
                _fadeEffectAlpha = 1f;
                _targetFadeEffectAlpha = 0f;
            }
            else
            {
                _fadeEffectAlpha = 0f;
                _targetFadeEffectAlpha = 1f;
            }
            _fadeEffectFirstFrame = true;
        }

        /// <summary>
        /// Sets the current and target factors together, so the speed change is immediate with no
        /// ramp. ChangeTimeFactor is the ramped alternative.
        /// </summary>
        public void SetTimeFactor(float timeFactor)
        {
            TimeFactor = timeFactor;
            TargetTimeFactor = timeFactor;
        }

        /// <summary>
        /// The logger must exist before the first Log call. The first three log lines reach only
        /// the logger, because Console is created after them. Options get defaults, then the game
        /// ini when it exists, then debug.ini from the app data directory, loaded in that order.
        /// The device-manager settings below are made before the framework creates the device.
        /// </summary>
        public GameCore()
        {
            _logger = new Logger();

            Log("App: {0}", APP_NAME);
            Log("Ver: {0}", APP_VERSION);
            Log("DotNet: {0}", Utils.GetDotNetVersion());

            Options.IsNewVersionInstalled = true;

            SetGCPhase(GCPhase.Construct);

            Console = new SyreVel.Debug.Console(this);

            Options.SetDefaults();

            var pathOptions = DataUtils.GetGameIniPath();

            if (File.Exists(pathOptions))
            {
                Options.Load(pathOptions);
            }
            else
            {
                Log("Using default option values.");
            }

            pathOptions = Path.Combine(DataUtils.GetAppDataDirectory(), "debug.ini");
            if (File.Exists(pathOptions))
            {
                Options.Load(pathOptions);
            }


            Log("Options loaded OK");

            // A failure while listing the content archives is logged, and construction continues.
            try
            {
                GameContent.LoadContentArchiveList();
                Log("Content OK");
            }
            catch (Exception ex)
            {
                LogErr("Problem with loading content. Ex: {0}", ex);
            }

            Log("Ciphering init");
            StringCipher.SetPassword("CIPHER_PASSWORD_PLACEHOLDER");

            SoundSystem = new Sound.SoundDataBass.SoundSystemBass();
            Log("Sound system OK");

            // Any positive StartInEditor starts with the editor on. In the first-frame setup, any
            // non-zero value loads the first campaign level instead of showing the splash and main
            // menu.
            IsEditorEnabled = Options.StartInEditor > 0;


            // IsFullScreen starts false even when Options.FullScreen is set. The first-frame setup
            // in Update switches to full screen after init.
            GraphicsDeviceManager = new GraphicsDeviceManager(this);
            GraphicsDeviceManager.PreferMultiSampling = false;
            GraphicsDeviceManager.GraphicsProfile = GraphicsProfile.HiDef;
            GraphicsDeviceManager.SynchronizeWithVerticalRetrace = Options.VSync;
            GraphicsDeviceManager.HardwareModeSwitch = Options.HwFullScreen;
            GraphicsDeviceManager.IsFullScreen = false;

            // A negative configured size falls back to the virtual 1920 or 1080; zero or positive
            // values are used as given.
            if (Options.ScreenResolutionWidth >= 0)
            {
                GraphicsDeviceManager.PreferredBackBufferWidth = Options.ScreenResolutionWidth;
            }
            else
            {
                GraphicsDeviceManager.PreferredBackBufferWidth = (int) VIRTUAL_SCREEN_WIDTH;
            }

            if (Options.ScreenResolutionHeight >= 0)
            {
                GraphicsDeviceManager.PreferredBackBufferHeight = Options.ScreenResolutionHeight;
            }
            else
            {
                GraphicsDeviceManager.PreferredBackBufferHeight = (int)VIRTUAL_SCREEN_HEIGHT;
            }

            // The window is resizable, and each resize goes through OnWindowClientSizeChanged to
            // rebuild the viewport, scaling and render targets.
            Window.AllowUserResizing = true;
            Window.IsBorderless = false;

            // IsPaused is still false here, so MaxFPS starts from Options.MaxFPS.
            SetMaxFPS();

            TextureCache = new TextureCache(80);
            Log("Texture cache OK");

            ScissorRectangle = new Rectangle();

            // GameLevel and CurrentLevel start as the same level object, so code that reads
            // CurrentLevel has an instance before any level file is loaded.
            GameLevel = new GameLevel();

            CurrentLevel = GameLevel;

            FpsCounter = new FrameCounter();
            _loopStopwatch = new Stopwatch();
            Log("Core OK");
        }

        /// <summary>
        /// Turns off the fixed time step so Update and Draw run back to back, leaving frame pacing
        /// to the sleep loop at the end of Update. While paused the cap is 30, or the option if it
        /// is lower: 144 gives 30, 20 gives 20. While running, an option below 10 is raised to 10
        /// and written back into Options; 0 or less means uncapped.
        /// </summary>
        public void SetMaxFPS()
        {
            IsFixedTimeStep = false;
            TargetElapsedTime = TimeSpan.FromMilliseconds(1);
            if (IsPaused)
            {
                MaxFPS = Options.MaxFPS > 0 ? Math.Min(30, Options.MaxFPS) : 30;
            }
            else if (Options.MaxFPS > 0)
            {
                Options.MaxFPS = Math.Max(10, Options.MaxFPS);
                MaxFPS = Options.MaxFPS;
            }
            else
            {
                MaxFPS = 0;
            }
        }

        /// <summary>
        /// Stores the choice in Options and applies it to the device immediately. It then rebuilds
        /// viewport, matrices and render targets through RefreshView.
        /// </summary>
        public void SetVSync(bool vsync)
        {
            Options.VSync = vsync;
            GraphicsDeviceManager.SynchronizeWithVerticalRetrace = Options.VSync;
            GraphicsDeviceManager.ApplyChanges();

            RefreshView();
        }

        /// <summary>
        /// Draw sets CurrentLevel.CurrentLayer to null at the start of each frame. Until a layer is
        /// selected, DrawBegin() therefore uses the screen-space ViewPortMatrix; with a layer it
        /// uses that layer's camera transform.
        /// </summary>
        public static Matrix LevelMatrix
        {
            get
            {
                if (CurrentLevel.CurrentLayer != null )
                {
                    return CurrentLevel.Camera.WorldMatrixCurrentLayer;
                }

                return ViewPortMatrix;
            }
        }

        public static bool IgnoreDestroyOnEdge { get; internal set; }

        /// <summary>
        /// base.Initialize runs first, so GraphicsDevice exists for the batches and display-mode
        /// queries below. The window is centred on the display from its current client size, and a
        /// centred position of exactly 0,0 is moved to 0,1. CoreInit centres it again later from
        /// the preferred back buffer size.
        /// </summary>
        protected override void Initialize()
        {
            SetGCPhase(GCPhase.Init);
            base.Initialize();

            Allocator = new Allocator();
            // SteamManager is always created because Update calls its Update every frame and the
            // Activated handler reads IsSteamOverlayActive. Its Init runs only when
            // Options.UseSteam allows it.
            SteamManager = new SteamManager(this);

            if (Options.UseSteam)
            {
                SteamManager.Init();
            }

            Window.Title = string.Format("{0} - Ver. {1}", APP_NAME, APP_VERSION);
            Window.ClientSizeChanged += OnWindowClientSizeChanged;

            Log("Preffered buffer size = {0}x{1} ", GraphicsDeviceManager.PreferredBackBufferWidth, GraphicsDeviceManager.PreferredBackBufferHeight);

            // A provisional viewport taken from the window. RefreshView rebuilds it after
            // CoreInit.
            MainViewPort = new Viewport(0, 0, Window.ClientBounds.Width, Window.ClientBounds.Height);

            Window.Position = new Point(GraphicsDevice.DisplayMode.Width / 2 - Window.ClientBounds.Width / 2, GraphicsDevice.DisplayMode.Height / 2 - Window.ClientBounds.Height / 2);

            if (Window.Position.X == 0 && Window.Position.Y == 0)
            {
                Window.Position = new Point(0, 1);
            }

            Log("Display mode: {0} x {1}", GraphicsDevice.DisplayMode.Width, GraphicsDevice.DisplayMode.Height);


            // Shared state for DrawBegin. Scissor testing is on so the rectangle from
            // SetScissorRectangle clips level sprites, and culling is off so triangles of either
            // winding are drawn.
            RasterizerState = new RasterizerState();
            RasterizerState.FillMode = FillMode.Solid;
            RasterizerState.ScissorTestEnable = true;
            RasterizerState.CullMode = CullMode.None;

            IsLightRenderingEnabled = true;

            SpriteBatch = new SpriteBatch(GraphicsDevice);
            SpriteBatchDistortion = new SpriteBatch(GraphicsDevice);

            GlobalContent = new GameContent();
        }

        public static void SetGCPhase(GCPhase phase)
        {
        }

        /// <summary>
        /// Records whether the game was paused in play, outside the main menu and shop, and then
        /// forces a pause. It does nothing while ToggleFullScreen is running, so a display-mode
        /// switch does not pause the game.
        /// </summary>
        private void GameCoreEventDeactivated(object sender, EventArgs e)
        {
            if (IsApplicationActive && !_togglingScreen)
            {
                _wasPausedOnDeactivate = IsPaused && !IsMainMenuEnabled && !IsShopMenuEnabled;
                Pause(true);
            }
        }

        private bool _wasPausedOnDeactivate;

        /// <summary>
        /// Runs one zero-length input update and its end step, then restores the pause state saved
        /// at deactivation. While SteamManager reports its overlay active, the forced pause stays
        /// in place.
        /// </summary>
        private void GameCoreEventActivated(object sender, EventArgs e)
        {
            IsApplicationActive = true;
            GameInput.Update(0f);
            GameInput.UpdateEnd();
            if (!SteamManager.IsSteamOverlayActive)
            {
                Pause(_wasPausedOnDeactivate);
            }
        }

        /// <summary>
        /// Runs once, from Update, after the first Draw has shown the splash. Any exception in the
        /// block sets _coreInitState to 9, which makes Update exit with code -1. The state becomes
        /// 2 only after every step through the effect creation has finished; the window and gamepad
        /// steps after that run inside the same catch.
        /// </summary>
        protected void CoreInit()
        {
            Stopwatch t = new Stopwatch();
            t.Start();

            GameInput.SetGameCore(this);

            try
            {
                TriangleBatchTextured = new TriangleBatchTextured(GraphicsDevice);
                TriangleBatch = new TriangleBatch(GraphicsDevice);

                DataConstant.LoadFromFile(DataConstant.CONST_FILE_NAME);

                // The sound system is bound to the window handle first, and volumes from Options
                // are applied after it is set up.
                SoundSystem.Init(Window.Handle);
                UpdateVolumeByOptions();
                GameLevel.Init();

                SpineSkeletonRenderer = new SkeletonMeshRenderer(GraphicsDeviceStatic);
                SpineSkeletonRenderer.PremultipliedAlpha = true;

                // The physics debug view draws shapes and centres of mass, without AABBs, the
                // performance graph or the debug panel. Draw renders it only when
                // Options.ShowDebugPhysics is on.
                PhysDebugView = new DebugViewXNA(CurrentLevel.PhysWorld);
                PhysDebugView.LoadContent(GraphicsDevice, Content);
                PhysDebugView.RemoveFlags(DebugViewFlags.PerformanceGraph);
                PhysDebugView.RemoveFlags(DebugViewFlags.AABB);
                PhysDebugView.RemoveFlags(DebugViewFlags.DebugPanel);
                PhysDebugView.AppendFlags(DebugViewFlags.Shape);
                PhysDebugView.AppendFlags(DebugViewFlags.CenterOfMass);

                _fontDebug = new BitmapFont("Font GUI");
                _fontDebug.SetGrid(16, 16, 8, 16, 8);
                _fontDebug.FirstCharNumber = 0;
                _fontDebug.LoadTexture("ui/font/font_gui.png");

                // DebugDraw, DebugInfo, the Editor and later Console.Init all share this one
                // bitmap font.
                DebugDraw.Init(_fontDebug);
                DebugInfo.Init(this, _fontDebug);

                DefaultTexture = DataLoader.LoadTexture("ui/editor/undefined_texture.png");

                Editor = new SyreVel.Editor.Editor(this, _fontDebug);

                // CoreLoad runs before GameJnG.Init, so game data, save data and texts are in
                // place when the game-side objects are created.
                CoreLoad();

                // When GameJnG.Init returns false the game exits with code 0, so OnExiting still
                // saves options and the save game. No return follows, so the rest of CoreInit
                // still runs.
                if (GameJnG.Init(this) == false)
                {
                    GameExit(0);
                }

                // Three light maps and three shadow maps, each created and initialised once here
                // and reused every frame.
                LightMapArray = new LightMap[MAX_LIGHT_MAP];
                for (int i = 0; i < MAX_LIGHT_MAP; i++)
                {
                    LightMapArray[i] = new LightMap();
                    LightMapArray[i].Init();
                }

                ShadowMapArray = new LightMap[MAX_LIGHT_MAP];
                for (int i = 0; i < MAX_LIGHT_MAP; i++)
                {
                    ShadowMapArray[i] = new LightMap();
                    ShadowMapArray[i].Init();
                }

                EffectLight = new EffectLight();
                EffectLight.Init();
                // EffectParticle is a second EffectLight instance, separate from the EffectLight
                // that GetRenderEffect configures per layer.
                EffectParticle = new EffectLight();
                EffectParticle.Init();
                EffectLightBasic = new EffectLightBasic();
                EffectLightBasic.Init();
                Log("Light & shadow effects initialized.");

                EffectDistortion = new EffectDistortion();
                EffectDistortion.Init();
                Log("Distortion effects initialized.");       
                
                // The pause handlers are attached only at the end of init, because they call Pause
                // and read menu state that needs SoundSystem and GameJnG's menus to exist.
                Activated += GameCoreEventActivated;
                Deactivated += GameCoreEventDeactivated;

                Window.IsBorderless = false;

                // The option is a percentage; for example 150 gives a zoom of 1.5.
                GameLevel.Camera.SetZoom(Options.StartCameraZoom / 100f);

                t.Stop();

                Log("Init time: {0} sec.", t.ElapsedMilliseconds / 1000f);
                _coreInitState = 2;

                // Runs and then clears the console's batch once all systems exist.
                Console.DoBatch();
                Console.ClearBatch();
                // Centred from the preferred back buffer size. The top edge is kept at least 25
                // pixels down; for example, a 1080-high window on a 1080-high display would get Y
                // 0 and is moved to 25.
                Window.Position = new Point(GraphicsDevice.DisplayMode.Width / 2 - GraphicsDeviceManager.PreferredBackBufferWidth / 2, GraphicsDevice.DisplayMode.Height / 2 - GraphicsDeviceManager.PreferredBackBufferHeight / 2);
                if (Window.Position.Y <= 25)
                {
                    Window.Position = new Point(Window.Position.X, 25);
                }

                // Player 1's pad is chosen first, passing player 2's stored pad number. Player 2's
                // choice then passes player 1's newly assigned number.
                if (Options.PlayerController[0] == GameInput.PlayerControllerEnum.Gamepad)
                {
                    Options.GamePadNumber[0] = GameInput.GetFirstConnectedGamePad(Options.GamePadNumber[1]);
                }

                if (Options.PlayerController[1] == GameInput.PlayerControllerEnum.Gamepad)
                {
                    Options.GamePadNumber[1] = GameInput.GetFirstConnectedGamePad(Options.GamePadNumber[0]);
                }

                // Runs the controller-unplugged check once with false as its argument; Update
                // later passes whether no popup menu is visible.
                GameJnG.CheckControlerUnplugged(false);
            }
            catch (Exception ex)
            {
                LogErr("Init Faied: {0}", ex);
                _coreInitState = 9;
            }
        }

        /// <summary>
        /// Called from CoreInit. Levels, global content and save data load only when game.txt
        /// loads. Save slot 0, or a slot whose load fails, gets default values, and an empty hero
        /// list gets hero 0. Any exception is logged and exits with code -1, so OnExiting skips all
        /// saving.
        /// </summary>
        protected void CoreLoad()
        {
            try
            {
                var loader = new GameLoader();
                if (loader.Load(GAME_FILE_NAME))
                {
                    GameJnG.LoadLevelData("level_set.txt");
                    GlobalContent.Init();


                    GlobalContent.LogInfo("Global content: ");
                    
                    if (Options.SaveGameNumber == 0 || !SaveGame.Load(Options.SaveGameNumber, true))
                    {
                        SaveGame.CreateDefaultValues();
                    }

                    if (Utils.IsNullOrEmpty(GameJnG.HeroList))
                    {
                        GameJnG.CreateHero(0);
                    }
                }

                FontNoBorder = GetBMFont("level_font");


                // When the wanted language fails to load, the text bundle falls back to "en".
                TextBundle.Load(TextBundle.WantedLanguage);

                if (!TextBundle.IsLoaded)
                {
                    TextBundle.Load("en");
                }

                GameJnG.CheckNoSaveGame();
            }
            catch (Exception ex)
            {
                LogErr("System exception: " + ex.ToString());
                GameExit(-1);
            }

        }

        /// <summary>
        /// Draws straight to the current render target with its own SpriteBatch begin and end. When
        /// the "Loading Screen" atlas is not yet in global content, it loads ui/splash_screen_N.png
        /// and wraps it in a one-frame, centre-aligned atlas. The first Draw calls this with 0.
        /// </summary>
        public void ShowSplashScreen(int screenNumber)
        {
            var atlas = GlobalContent.GetSpriteAtlas("Loading Screen");

            if (atlas == null)
            {
                var textureLoading = DataLoader.LoadTexture(string.Format("ui/splash_screen_{0}.png", screenNumber));
                atlas = GlobalContent.CreateSpriteAtlas("loading_splash_screen", textureLoading, textureLoading?.Name);
                atlas.OneFrame(Align.Center);
            }

            var pp = GraphicsDevice.PresentationParameters;
            // Translation to the back buffer centre, for example 960,540 at 1920x1080. The atlas
            // frame is centre-aligned, so the image is centred on screen in raw pixels without
            // virtual scaling.
            var p = Matrix.CreateTranslation(new Vector3(pp.BackBufferWidth/2, pp.BackBufferHeight/2, 0));
            var c = Color.White;

            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            atlas.DrawFrame(SpriteBatch, 0, c, p, atlas.Texture, 1f, BlendModeEnum.Default);
            SpriteBatch.End();
        }

        void InitMainViewPort()
        {
            MainViewPort = new Viewport(0,0,Window.ClientBounds.Width, Window.ClientBounds.Height);
            
            // Resize events during startup rebuild the viewport but do not mark it initialised
            // until CoreInit has finished.
            if(_coreInitState >= 2)
            {
                IsMainViewPortInitialized = true;
            }
        }

        void OnWindowClientSizeChanged(object sender, EventArgs e)
        {
            RefreshView();
        }

        /// <summary>
        /// The viewport is rebuilt first, because UpdateViewScaleMatrix and SetupLevelRenderTarget
        /// both size themselves from MainViewPort. RefreshView runs on resize, on a VSync change
        /// and once after CoreInit.
        /// </summary>
        public void RefreshView()
        {
            InitMainViewPort();
            UpdateViewScaleMatrix();
            SetupLevelRenderTarget();
        }

        /// <summary>
        /// While true, GameCoreEventDeactivated ignores deactivation, so focus changes caused by
        /// the display switch do not pause the game.
        /// </summary>
        private static bool _togglingScreen;

        /// <summary>
        /// Stores the resulting full-screen state in Options; OnExiting saves it on an exit with
        /// code 0.
        /// </summary>
        public static void ToggleFullScreen()
        {
            _togglingScreen = true;
            GraphicsDeviceManager.ToggleFullScreen();
            Options.FullScreen = GraphicsDeviceManager.IsFullScreen;
            _togglingScreen = false;
        }

        private void DisableFullscreen()
        {
            if (GraphicsDeviceManager.IsFullScreen)
            {
                GraphicsDeviceManager.IsFullScreen = false;
                GraphicsDeviceManager.ApplyChanges();
            }
        }

        /// <summary>
        /// Setting the current value again returns immediately, so sounds are not paused or resumed
        /// twice.
        /// </summary>
        public void Pause(bool paused)
        {
            if (IsPaused == paused)
            {
                return;
            }

            IsPaused = paused;

            if(IsPaused)
            {
                SoundSystem.PauseAllSounds();
                SoundSystem.PauseMusic();
            }
            else
            {
                // Unpausing resumes sound effects only when no in-level menu covers the game, or
                // when the main menu is up. Music also stays paused in the editor and while any
                // popup menu is visible.
                if (!IsInLevelMenuEnabled || IsMainMenuEnabled)
                {
                    SoundSystem.ResumeAllSounds();
                    if (!IsEditorEnabled && !GameJnG.IsAnyPopupMenuVisible)
                    {
                        SoundSystem.ResumeMusic();
                    }
                }
            }

            // Recomputes the frame cap, which drops to at most 30 while paused.
            SetMaxFPS();
        }

        /// <summary>
        /// The stage number only moves forward unless bAllowLowerStage is set: with StageNumber 3,
        /// loading a stage-2 level leaves 3, but with the flag it becomes 2. The stage number and
        /// the death counter change even if the load then fails.
        /// </summary>
        public static bool LoadGameLevel(LevelData levelData, bool bAllowLowerStage)
        {
            int stageNumber = GameJnG.Campaign.GetStageNumberByLevelData(levelData);

            GameJnG.HeroDeathCountInLevel = 0;

            if (bAllowLowerStage || stageNumber > GameJnG.StageNumber)
            {
                GameJnG.StageNumber = stageNumber;
            }

            if (LoadGameLevel(levelData.FileName, levelData))
            {
                GameLevel.LevelData = levelData;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the old level, then builds a fresh GameLevel on every call. The old zoom carries
        /// over only when bResetCamera is false, and a different level Id puts the camera at the
        /// origin. Outside the editor the heroes are spawned, camera X is set to 0, and Y is set so
        /// the first hero sits half a virtual screen below the top, which needs a non-empty
        /// GameLevel.HeroList. Begin and a zero-time Update run before returning, and the editor is
        /// pointed at the new instance.
        /// </summary>
        public static bool LoadGameLevel(string fileName, LevelData levelData, bool bResetCamera = true)
        {
            string prevId = null;
            if (GameLevel != null)
            {
                prevId = GameLevel.Id;
            }

            SetGCPhase(GCPhase.Loading);

            float zoom; 

            if (GameLevel != null)
            {
                GameLevel.Clear();
                zoom = GameLevel.Camera.Zoom;
            }
            else
            {
                zoom = 1f;
            }

            GameLevel = new GameLevel();
            GameLevel.LevelData = levelData;
            GameLevel.Init();

            if (GameLevel.LoadFromFile(fileName, bResetCamera))
            {
                if (!Utils.Equals(prevId, GameLevel.Id))
                {
                    GameLevel.Camera.Position = Vector2.Zero;
                }

                if (!bResetCamera)
                {
                    GameLevel.Camera.Zoom = zoom;
                }

                if (!IsEditorEnabled)
                {
                    GameLevel.Camera.Position.X = 0f;

                    GameLevel.SpawnHeroes(GameJnG.HeroList);

                    // Example: a hero at Y 2000 gives a camera Y of 2000 - 540 = 1460.
                    GameLevel.Camera.Position.Y = GameLevel.HeroList[0].MyObject.Position.Y - VIRTUAL_SCREEN_HEIGHT / 2;
                }

                GameLevel.Begin();

                GameLevel.Update(0f);

                Editor.SetLevel(GameLevel);
                SetGCPhase(GameJnG.LoadingScreen != null && GameJnG.LoadingScreen.IsFadeToShop ? GCPhase.Menu : GCPhase.Game);

                return true;
            }

            SetGCPhase(GCPhase.Game);
            return false;
        }


        /// <summary>
        /// Toggles around 1: asking for a speed-up while already sped up, or a slow-down while
        /// already slowed, targets 1 instead. From target 1, ChangeTimeFactor(0.25) targets 0.25,
        /// calling it again targets 1, and ChangeTimeFactor(2) from 0.25 targets 2. The ramp speed
        /// is reset to 2 per second, and Update does the ramping.
        /// </summary>
        public static void ChangeTimeFactor(float targetFactor)
        {
            TimeFactorChangeSpeed = 2f;

            if (targetFactor > 1f)
            {
                if (TargetTimeFactor > 1f)
                {
                    TargetTimeFactor = 1f;
                }
                else
                {
                    TargetTimeFactor = targetFactor;
                }
            }
            else
            {
                if (TargetTimeFactor < 1f)
                {
                    TargetTimeFactor = 1f;
                }
                else
                {
                    TargetTimeFactor = targetFactor;
                }
            }
        }

        /// <summary>
        /// Called only when Options.MasterOfTheUniverse is set. Handles debug toggles, camera zoom
        /// and scroll, time scaling, camera shake, editor toggling and screenshots. While the shop
        /// menu is open it returns after the shop toggle, so every key handled after that check is
        /// ignored.
        /// </summary>
        private void ParseDebugInput()
        {
            // F5 alone toggles lights and Shift+F5 toggles shadows. Ctrl+F5 toggles the light-map
            // preview, and Ctrl+Shift+F5 toggles light rendering. The lights and preview toggles
            // are ignored in the editor.
            if (GameInput.SystemKeyPressed(Keys.F5))
            {
                if (GameInput.ControlDown)
                {
                    if (GameInput.ShiftDown)
                    {
                        IsLightRenderingEnabled = !IsLightRenderingEnabled;
                    }
                    else
                    {
                        if (!IsEditorEnabled)
                        {
                            Options.ShowLightmaps = !Options.ShowLightmaps;
                        }
                    }
                }
                else
                {
                    if (GameInput.ShiftDown)
                    {
                        Options.IsShadowsOn = !Options.IsShadowsOn;
                    }
                    else
                    {
                        if (!IsEditorEnabled)
                        {
                            Options.IsLightsOn = !Options.IsLightsOn;
                        }
                    }
                }
            }

            if (GameInput.SystemKeyPressed(Keys.F7))
            {
                Options.UseDistortionShader = !Options.UseDistortionShader;
            }

            // Outside the main menu, Ctrl+Tab leaves the editor if it is open, stops every sound
            // and flips the shop menu state.
            if (!IsMainMenuEnabled && GameInput.ControlDown && GameInput.SystemKeyPressed(Keys.Tab))
            {
                if (IsEditorEnabled)
                {
                    IsEditorEnabled = false;
                    Editor.Hide();
                }

                SoundSystem.StopAllSounds();
                GameJnG.ShopMenu.ToggleState();
            }

            if (IsShopMenuEnabled)
            {
                return;
            }

            if (!IsEditorEnabled)
            {
                if (GameInput.SystemKeyPressed(Keys.F3)) { Options.DebugPath = !Options.DebugPath; }
                if (GameInput.ControlDown)
                {
                    if (GameInput.SystemKeyPressed(Keys.F6)) Options.ShowDebugPhysics = !Options.ShowDebugPhysics;
                }

                // F8 toggles ScissorsMode between 0 and 2, and Ctrl+F8 between 0 and 1. From the
                // other non-zero mode the key switches directly; for example, mode 1 then F8 gives
                // 2.
                if(GameInput.SystemKeyPressed(Keys.F8))
                {
                    if (GameInput.ControlDown)
                    {
                        Options.ScissorsMode = Options.ScissorsMode == 1 ? 0 : 1;
                    }
                    else
                    {
                        Options.ScissorsMode = Options.ScissorsMode == 2 ? 0 : 2;
                    }
                }
            }

            if (GameInput.ControlDown)
            {
                // Each step multiplies the zoom by 1.25 or 0.8, so 1.0 becomes 1.25 or 0.8.
                // NumPad0 returns it to 1. The second argument is twice the current zoom for a
                // step, six times it when resetting from above 1, and 5 otherwise.
                if (GameInput.SystemKeyPressed(Keys.OemPlus) || GameInput.SystemKeyPressed(Keys.Add))
                {
                    CurrentLevel.Camera.ZoomTo(CurrentLevel.Camera.Zoom / 0.8f, CurrentLevel.Camera.Zoom * 2f);
                }
                else
                {
                    if (GameInput.SystemKeyPressed(Keys.OemMinus) || GameInput.SystemKeyPressed(Keys.Subtract))
                    {
                        CurrentLevel.Camera.ZoomTo(CurrentLevel.Camera.Zoom * 0.8f, CurrentLevel.Camera.Zoom * 2f);
                    }
                    else
                        if (GameInput.SystemKeyPressed(Keys.NumPad0))
                        {
                            if (CurrentLevel.Camera.Zoom > 1f)
                            {
                                CurrentLevel.Camera.ZoomTo(1f, CurrentLevel.Camera.Zoom * 6f);
                            }
                            else
                            {
                                CurrentLevel.Camera.ZoomTo(1f, 5f);
                            }
                        }
                }
            }

            // Holding comma or period scrolls the camera by 1000 per second of raw frame time, or
            // 3000 with Shift. Unless the game is paused, the heroes are moved by the same amount.
            // Nothing scrolls while Ctrl or the 1 to 3 digit keys are held, or in the editor.
            if (!GameInput.ControlDown && !GameInput.SystemKeyDown(Keys.D1) && !GameInput.SystemKeyDown(Keys.D2) && !GameInput.SystemKeyDown(Keys.D3))
            {
                int scrollSpeed = 1000;
                if (GameInput.ShiftDown) scrollSpeed *= 3;

                if (!IsEditorEnabled)
                {
                    if (GameInput.SystemKeyDown(Keys.OemComma))
                    {
                        IgnoreDestroyOnRightEdge = true;
                        CurrentLevel.Camera.Position.X -= scrollSpeed * FrameTime;
                        if (!IsPaused)
                        {
                            GameJnG.HeroList.ForEach(hero =>
                            {
                                hero.MyObject.SetPosition(hero.MyObject.Position.X - scrollSpeed * FrameTime,
                                    hero.MyObject.Position.Y);
                            });
                        }
                    }

                    else if (GameInput.SystemKeyDown(Keys.OemPeriod))
                    {
                        CurrentLevel.Camera.Position.X += scrollSpeed * FrameTime;
                        if (!IsPaused)
                        {
                            GameJnG.HeroList.ForEach(hero =>
                            {
                                hero.MyObject.SetPosition(hero.MyObject.Position.X + scrollSpeed * FrameTime,
                                    hero.MyObject.Position.Y);
                            });
                        }
                    }
                }
            }

            // Skipped while the console or main menu is active or an editor text field has focus,
            // so typing B or N does not change the game speed.
            if (!Console.IsActive && !IsMainMenuEnabled)
            {
                if (Editor.FocusComponent == null || Editor.FocusComponent.GetType() != typeof(SyreVel.Editor.TextField))
                {
                    if (GameInput.SystemKeyPressed(Keys.B)) ChangeTimeFactor(0.25f);
                    else if (GameInput.SystemKeyPressed(Keys.N)) ChangeTimeFactor(2f);
                }
            }

            // Q adds camera shake, 100 with Ctrl and 60 without, unless the console is active or
            // an editor component has focus.
            if (!Console.IsActive && GameInput.SystemKeyPressed(Keys.Q) && Editor.FocusComponent == null)
            {
                if (GameInput.ControlDown) CurrentLevel.Camera.AddQuake(100f);
                else CurrentLevel.Camera.AddQuake(60f);
            }

            // F12 or Ctrl+E toggles the editor unless a mission screen is visible. Any in-level
            // menu is closed first.
            if (!GameJnG.IsAnyMissionScreenVisible)
            {
                if (GameInput.SystemKeyPressed(Keys.F12) || (GameInput.SystemKeyPressed(Keys.E) && GameInput.ControlDown))
                {
                    IsEditorEnabled = !IsEditorEnabled;

                    if (IsInLevelMenuEnabled)
                    {
                        GameJnG.PopupMenuOptions.Hide();
                        GameJnG.PopupMenuInLevel.Hide();
                    }

                    // Entering without Alt reloads the level and marks it to be saved when the
                    // editor is hidden; entering with Alt keeps the running state and turns that
                    // save off. The shop and main menu are hidden before the editor pops up.
                    if (IsEditorEnabled)
                    {
                        if (!GameInput.AltDown)
                        {
                            GameLevel.Reload();
                            Editor.SaveLevelOnHide = true;
                        }
                        else
                        {
                            Editor.SaveLevelOnHide = false;
                        }

                        GameJnG.ShopMenu.Hide(false, null);

                        GameJnG.MainMenu.SetState(MainMenuStateEnum.Hidden);
                        Editor.Popup();
                    }
                    else
                    {
                        Editor.Hide();
                    }
                }
            }

            // The screenshot key works only when neither the console, the editor nor the shop is
            // using the keyboard.
            if (!Console.IsActive)
            {
                if (!IsEditorEnabled || Editor.IsKeyboardFree)
                {
                    if (GameJnG.ShopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.U))
                    {
                        TakeScreenshot();
                    }
                }
            }
        }

        /// <summary>
        /// Runs every frame from Update, after GameInput.Update and before any menu or level
        /// update.
        /// </summary>
        protected void ParseInput(float elapsedTime)
        {
            if (Options.MasterOfTheUniverse) ParseDebugInput();

            // Priority is gamepad, then keyboard, then mouse. A frame with no pad button down on
            // pads 0 or 1 and no key pressed (or the console open) sets Mouse, so the value
            // reflects only the current frame's input.
            if (GameInput.AnyGamepadButtonDown(0) || GameInput.AnyGamepadButtonDown(1))
            {
                CurrentController = GameInput.ControllerTypeEnum.GamePad;
            }
            else if (!Console.IsActive && GameInput.SystemGetPressedKey() != Keys.None)
            {
                CurrentController = GameInput.ControllerTypeEnum.Keyboard;
            }
            else
            {
                CurrentController = GameInput.ControllerTypeEnum.Mouse;
            }


            // Alt+Enter toggles full screen and then cancels the pressed key.
            if (GameInput.AltDown && GameInput.SystemKeyPressed(Keys.Enter))
            {
                ToggleFullScreen();
                GameInput.CancelKeyPressed();
            }

            // Tilde or F11 toggles the console, but not while Ctrl is held.
            if (!GameInput.ControlDown)
            {
                if (GameInput.SystemKeyPressed(Keys.OemTilde) || GameInput.SystemKeyPressed(Keys.F11))
                {
                    Console.Toggle();
                }
            }

            // These shortcuts apply only in plain play: no editor, console, mission screen, main
            // menu, shop or in-level menu.
            if (!IsEditorEnabled && !Console.IsActive && !GameJnG.IsAnyMissionScreenVisible && !IsMainMenuEnabled && !IsShopMenuEnabled && !IsInLevelMenuEnabled)
            {
                if (!GameJnG.IsAnyPopupMenuVisible)
                {
                    if (GameInput.SystemKeyPressed(Keys.Escape) || GameInput.SystemGPButtonPressedAll(Buttons.Back) || GameInput.SystemGPButtonPressedAll(Buttons.Start))
                    {
                        // What the back key does depends on state. In the test range it returns to
                        // the shop, CutsceneMode 9 shows the finish-campaign popup, and any other
                        // non-zero cutscene mode shows the loading screen. In normal play it
                        // pauses sounds and music and opens the in-level popup with Resume
                        // preselected.
                        if (GameJnG.IsTestRangeEnabled)
                        {
                            GameJnG.ShopMenu.ShowFromLevel();
                        }
                        else if (GameLevel.CutsceneMode == 9)
                        {
                            GameJnG.PopupMenuFinishCampaign.Show();
                        }
                        else if (GameLevel.CutsceneMode != 0)
                        {
                            GameJnG.LoadingScreen.Show(null, true);
                        }
                        else
                        {
                            SoundSystem.Resume();
                            SoundSystem.PauseAllSounds();
                            SoundSystem.PauseMusic();

                            GameJnG.ShopMenu.CurrentController = GameInput.ControllerTypeEnum.GamePad;
                            GameJnG.PopupMenuInLevel.ButtonOptions.SetUnselected();
                            GameJnG.PopupMenuInLevel.ButtonEndMission.SetUnselected();
                            GameJnG.PopupMenuInLevel.ButtonResume.SetSelected();
                            GameJnG.PopupMenuInLevel.Show();
                            PlaySound("menu_yesno_show");
                        }

                    }
                }

                // P flips the pause state through Pause, which also pauses or resumes sound and
                // resets the frame cap.
                if (GameInput.SystemKeyPressed(Keys.P))
                {
                    Pause(!IsPaused);
                }

                // Ctrl+F1 switches between no HUD and both; F1 alone steps through the modes with
                // Options.ToggleHUDMode. Either way a menu sound plays.
                if (GameInput.SystemKeyPressed(Keys.F1))
                {
                    if (GameInput.ControlDown)
                    {
                        if (Options.HUDMode == HUDModeEnum.None)
                        {
                            Options.HUDMode = HUDModeEnum.Both;
                        }
                        else
                        {
                            Options.HUDMode = HUDModeEnum.None;
                        }
                    }
                    else
                    {
                        Options.ToggleHUDMode();
                    }
                    PlaySound("menu_option_set");
                }
            }
        }


        /// <summary>
        /// Per-frame order: allocator, flag resets, play time, SteamManager, the startup state
        /// machine, time scaling, sound, light reset, input, one menu or editor branch, then the
        /// level, fade, input end step, frame cap and base.Update. The loading-screen branch
        /// returns early, so nothing after it runs while that screen is visible.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            Allocator.Update();


            // These flags are recomputed every frame; the splash screen and DrawPopupMenus can
            // clear UseRenderTarget again later in the same frame.
            IgnoreDestroyOnRightEdge = IsEditorEnabled;
            UseRenderTarget = Options.UseDistortionShader;
            UseShopLightMaps = false;

            // Play time counts raw seconds, unaffected by pause or time factor, and stops while
            // GameJnG.Mia is true.
            if (!GameJnG.Mia) GameJnG.PlayTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            SteamManager.Update();

            // Until the first Draw has shown the splash and set state 1, Update does nothing else.
            if (_coreInitState < 1)
            {
                base.Update(gameTime);
                return;
            }
            else
            {
                // State 1 means this is the first Update after the splash frame: init runs, the
                // view is built, then the starting content is chosen.
                if (_coreInitState == 1)
                {
                    CoreInit();

                    Console.Init(_fontDebug);
                    RefreshView();

                    // CoreInit sets state 9 on an exception; the game exits with code -1 before
                    // any level setup is attempted.
                    if (_coreInitState == 9)
                    {
                        GameExit(-1);
                        return;
                    }

                    UpdateViewScaleMatrix();
                    // GameLevel.HeroList is pointed at the shared GameJnG.HeroList here, and again
                    // every frame before GameLevel.Update.
                    GameLevel.HeroList = GameJnG.HeroList;

                    // A configured start level loads that directory directly, first setting
                    // difficulty 1 and hiding secret levels when no campaign exists. Otherwise
                    // StartInEditor 0 shows the splash and main menu, and any other value loads
                    // the first level of the first stage.
                    if (Options.StartLevelName != null)
                    {
                        if (GameJnG.Campaign == null)
                        {
                            GameJnG.SetDifficulty(1);
                            Campaign.HideAllSecretLevels();
                        }

                        GameLevel.LevelData = GameJnG.Campaign.GetLevelDataByFileName(Options.StartLevelName + "/level.txt");
                        GameLevel.LoadFromDir(Options.StartLevelName);
                        GameLevel.Begin();
                    }
                    else
                    {
                        if (Options.StartInEditor == 0)
                        {
                            GameJnG.SplashScreen.Show();
                            GameJnG.MainMenu.Show();
                        }
                        else
                        {
                            GameLevel.LevelData = GameJnG.Campaign.StageDataList[0].LevelDataList[0];
                            if (GameLevel.LevelData != null)
                            {
                                GameLevel.LoadFromFile(GameLevel.LevelData.FileName);
                                GameLevel.Begin();
                            }
                        }
                    }

                    // A configured start position is applied once and then cleared in Options.
                    if (Options.StartLevelPosition != Vector2.Zero)
                    {
                        CurrentLevel.Camera.Position = Options.StartLevelPosition;
                        Options.StartLevelPosition = Vector2.Zero;
                    }

                    Editor.Init();
                    Editor.SetLevel(GameLevel);

                    // In the editor, the level is marked to be saved on hide and the editor pops
                    // up; otherwise the heroes are spawned into the level.
                    if (IsEditorEnabled)
                    {
                        Editor.SaveLevelOnHide = true;
                        Editor.Popup();
                    }
                    else
                    {
                        GameLevel.SpawnHeroes(GameJnG.HeroList);
                    }

                    // Switches to full screen only when the option asks for it and the device is
                    // not already in that mode.
                    if (Options.FullScreen)
                    {
                        if (Options.FullScreen != GraphicsDeviceManager.IsFullScreen)
                        {
                            ToggleFullScreen();
                        }
                    }
                }
                else
                {
                    // On every frame after the first, only the FPS counter is updated here; its
                    // ActualizeCount gates the frame cap at the end of Update.
                    FpsCounter.Update(gameTime.ElapsedGameTime.TotalSeconds);
                }
            }


            IsApplicationActive = IsActive;
            DebugInfo.ClearFrameInfo();

            FrameTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Moves TimeFactor toward its target using raw frame time and clamps at the target, so
            // the ramp never overshoots in either direction.
            if (TargetTimeFactor < TimeFactor)
            {
                TimeFactor -= FrameTime * TimeFactorChangeSpeed;
                if (TimeFactor < TargetTimeFactor) TimeFactor = TargetTimeFactor;
            }
            else if (TargetTimeFactor > TimeFactor)
            {
                TimeFactor += FrameTime * TimeFactorChangeSpeed;
                if (TimeFactor > TargetTimeFactor) TimeFactor = TargetTimeFactor;
            }

            ElapsedTime = FrameTime;

            // Zero while paused; otherwise capped at 0.05 s, so one long hitch advances the
            // simulation by at most that much. The time factor is applied afterwards: a 0.1 s
            // frame at TimeFactor 0.25 gives 0.05 × 0.25 = 0.0125.
            if (IsPaused)
            {
                ElapsedTime = 0f;
            }
            else
            {
                if (ElapsedTime >= 0.05f) ElapsedTime = 0.05f;
            }

            ElapsedTime *= TimeFactor;

            // Sound receives the scaled step, which is 0 while paused.
            SoundSystem.Update(ElapsedTime);

            // Light maps are reset here, before the menus and level update, and rendered at the
            // start of Draw.
            ResetLights();

            // The mouse is held in place only during active, unpaused play with mouse control on
            // and no menu, editor, mission screen or popup showing.
            if (!GameJnG.IsMouseControlEnabled || IsPaused || !IsActive || IsShopMenuEnabled || IsMainMenuEnabled || IsEditorEnabled || GameJnG.IsAnyMissionScreenVisible || GameJnG.IsAnyPopupMenuVisible)
            {
                GameInput.IsMouseFixed = false;
            }
            else
            {
                GameInput.IsMouseFixed = true;
            }

            GameInput.Update(FrameTime);
            ParseInput(FrameTime);

            // While the loading screen is visible, only it and the console update. The level,
            // fade, GameInput.UpdateEnd, frame cap and base.Update are all skipped.
            if (GameJnG.LoadingScreen != null && GameJnG.LoadingScreen.State != MissionScreenStateEnum.Hidden)
            {
                GameJnG.LoadingScreen.Update(FrameTime);
                Console.Update(FrameTime);
                return;
            }

            // Assigning false destroys hero rigid bodies through the UpdateHeroes setter, so
            // entering the editor takes the heroes out of physics.
            UpdateHeroes = !IsEditorEnabled;

            // Exactly one branch runs: splash, main menu, shop, or the level-side branch with
            // popups and editor. The splash also turns off the level render target for this frame.
            if (IsSplashScreenEnabled)
            {
                UseRenderTarget = false;
                GameJnG.SplashScreen.Update(ElapsedTime);
            }
            else if (IsMainMenuEnabled)
            {
                GameJnG.MainMenu.Update(ElapsedTime);
            }
            else if (IsShopMenuEnabled)
            {
                GameJnG.ShopMenu.Update(ElapsedTime);
            }
            else
            {
                if (GameJnG.ShopMenu.State == ShopMenuState.ShowingFromLevel)
                {
                    GameJnG.ShopMenu.UpdateShowHide(ElapsedTime);
                }

                GameJnG.UpdateFinishLevel(ElapsedTime);

                // While an in-level or finish-campaign popup is up, outside the main menu, the
                // shop's input and cursor objects drive it. Only one popup updates per frame, with
                // options taking priority.
                if ((IsInLevelMenuEnabled || GameJnG.PopupMenuFinishCampaign.State != ShopMenuState.Hidden) && !IsMainMenuEnabled)
                {
                    GameJnG.ShopMenu.OnlyOneKeyPressedProtection = false;
                    GameJnG.ShopMenu.ShopInput.Update(FrameTime);
                    GameJnG.ShopMenu.CursorType = CursorTypeEnum.NoAction;

                    if (GameJnG.PopupMenuOptions.State != ShopMenuState.Hidden)
                    {
                        GameJnG.PopupMenuOptions.Update(FrameTime);
                    }
                    else if(GameJnG.PopupMenuInLevel.State != ShopMenuState.Hidden)
                    {
                        GameJnG.PopupMenuInLevel.Update(FrameTime);
                    }
                    else if (GameJnG.PopupMenuFinishCampaign.State != ShopMenuState.Hidden)
                    {
                        GameJnG.PopupMenuFinishCampaign.Update(FrameTime);
                    }

                    // With a shop popup visible, ElapsedTime is forced to 0, so the level update
                    // below runs without advancing time.
                    if (GameJnG.ShopMenu.IsAnyPopupMenuVisible)
                    {
                        GameJnG.ShopMenu.Cursor.Update(FrameTime);
                        ElapsedTime = 0f;

                        GameJnG.ShopMenu.Cursor.SetCursorType(GameJnG.ShopMenu.CursorType);
                        GameJnG.ShopMenu.RenderLightMaps();
                    }

                    UseShopLightMaps = false;
                }
                else if (IsEditorEnabled)
                {
                    Editor.Update(FrameTime);
                }
            }

            // The location text advances only in normal play: heroes updating, no shop or main
            // menu, no screenshot mode, no cutscene and no mission-failed screen.
            if (UpdateHeroes && !IsShopMenuEnabled && !IsMainMenuEnabled && !Options.ScreenShotModeEnabled && GameLevel.CutsceneMode == 0 && GameJnG.MissionFailedScreen.State == MissionScreenStateEnum.Hidden)
            {
                GameJnG.LocationText.Update(ElapsedTime);
            }

            Console.Update(FrameTime);

            // The level runs unless a shop or main menu is open, the mission-failed screen is past
            // ShowingFromHiden in its enum order, the mission-completed screen is fully visible,
            // or loading is shown. Draw applies the same mission-screen and loading conditions
            // before GameLevel.Draw.
            if (!IsShopMenuEnabled && !IsMainMenuEnabled && GameJnG.MissionFailedScreen.State <= MissionScreenStateEnum.ShowingFromHiden && GameJnG.MissionCompletedScreen.State != MissionScreenStateEnum.Visible && GameJnG.LoadingScreen.State == MissionScreenStateEnum.Hidden)
            {
                GameLevel.HeroList = GameJnG.HeroList;
                GameLevel.Update(ElapsedTime);
                GameJnG.CheckControlerUnplugged(!GameJnG.IsAnyPopupMenuVisible);


                // Iterating backwards lets RemoveAt drop destroyed meters without skipping one.
                // Survivors are stacked 40 apart from Y 50, so indices 0, 1 and 2 target 50, 90
                // and 130.
                for (int i = GameJnG.BossMeterList.Count - 1; i >= 0; i--)
                {
                    BossMeter bossMeter = GameJnG.BossMeterList[i];

                    if (bossMeter.IsDestroyed)
                    {
                        GameJnG.BossMeterList.RemoveAt(i);
                    }
                    else
                    {
                        bossMeter.TargetPositionY = 50 + i * 40;
                        bossMeter.Update(ElapsedTime);
                    }
                }

                GameJnG.ScoreHUD.Update(ElapsedTime);
                GameJnG.CarnageTV?.Update(ElapsedTime);

                // The press-key prompt phase advances only in the test range or a cutscene, at 5
                // per second of scaled time.
                if (GameJnG.IsTestRangeEnabled || GameLevel.CutsceneMode != 0)
                {
                    _pressKeyAlphaFactor += 5f * ElapsedTime;
                }

                GameJnG.CheckMissionState();
            }

            // The fade is held still on the frame after SetFadeEffect and while the mission-failed
            // screen is shown. Otherwise it moves toward its target with a step of 4 ×
            // ElapsedTime.
            if (!_fadeEffectFirstFrame && GameJnG.MissionFailedScreen.State == MissionScreenStateEnum.Hidden)
            {
                Utils.ChangeValueToTarget(ref _fadeEffectAlpha, _targetFadeEffectAlpha, 4f * ElapsedTime);
            }

            GameInput.UpdateEnd();

            // Frame cap: the wait is 1000 / MaxFPS in integer milliseconds, so 60 gives 16 ms. The
            // loop sleeps 1 ms at a time until the stopwatch reaches it, then restarts the
            // stopwatch. The cap applies only after init, and once FpsCounter.ActualizeCount
            // exceeds 4.
            if (MaxFPS > 0 && _coreInitState >= 2 && FpsCounter.ActualizeCount > 4)
            {
                int millisecods = 1000 / MaxFPS;

                while (_loopStopwatch.IsRunning && _loopStopwatch.ElapsedMilliseconds < millisecods)
                {
                    Thread.Sleep(1);
                }

                _loopStopwatch.Restart();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Clears every level light and shadow map each frame. The shop's own light maps are
        /// cleared only while the shop, main menu or a shop popup is showing.
        /// </summary>
        internal static void ResetLights()
        {
            foreach (LightMap lightMap in LightMapArray)
            {
                lightMap.Reset();
            }

            foreach (LightMap shadowMap in ShadowMapArray)
            {
                shadowMap.Reset();
            }

            if (IsShopMenuEnabled || IsMainMenuEnabled || GameJnG.ShopMenu.IsAnyPopupMenuVisible)
            {
                foreach (LightMap lightMap in GameJnG.ShopMenu.LightMapArray)
                {
                    lightMap.Reset();
                }
            }
        }

        /// <summary>
        /// Creates new targets on every call, which is every RefreshView. ScreenRenderTarget uses
        /// PreserveContents because Draw selects it several times per frame, and earlier drawing
        /// must survive each switch back to it.
        /// </summary>
        public static void SetupLevelRenderTarget()
        {
            LevelRenderTarget = new RenderTarget2D(GraphicsDeviceStatic, MainViewPort.Width, MainViewPort.Height, false, GraphicsDeviceStatic.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);
            ScreenRenderTarget = new RenderTarget2D(GraphicsDeviceStatic, MainViewPort.Width, MainViewPort.Height, false, GraphicsDeviceStatic.PresentationParameters.BackBufferFormat, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
        }

        /// <summary>
        /// Returns null when there is no layer, light rendering is off, or the total light, hit and
        /// shadow factors are all zero; SpriteBatch then uses its default shader. Otherwise it
        /// binds the layer's shadow map when shadows are on, the map number is 0 to 2 and the
        /// shadow factor is positive, or sets the shadow factor to 0. It then returns the shared
        /// light effect. Example: ShadowMapFactor 0.5 and LightFactor 0.8 give 0.4.
        /// </summary>
        public static Effect GetRenderEffect(Layer layer)
        {
            if (layer == null || !IsLightRenderingEnabled) return null;

            var shadowFactor = layer.ShadowMapFactor * EffectLight.LightFactor;

            if (EffectLight.TotalLightFactor == 0f && EffectLight.HitFactor == 0f && shadowFactor == 0f) return null;

            if (Options.IsShadowsOn && layer.ShadowFromMapNumber >= 0 && layer.ShadowFromMapNumber < MAX_LIGHT_MAP && shadowFactor > 0f)
            {
                EffectLight.MyEffect.Parameters["shadowSampler"].SetValue(ShadowMapArray[layer.ShadowFromMapNumber].RenderTarget);
                EffectLight.SetShadowFactor(shadowFactor);
            }
            else
            {
                EffectLight.SetShadowFactor(0f);
            }


            return EffectLight.MyEffect;
        }

        /// <summary>
        /// Copies the level target onto ScreenRenderTarget, optionally through the distortion
        /// effect. Source and destination are the same scissor rectangle, so pixels copy 1:1 and
        /// only that area is drawn. It does nothing before SetupLevelRenderTarget has run.
        /// </summary>
        public static void DrawLevelRenderTarget(bool bUseDistortion, Color color)
        {
            if (LevelRenderTarget == null)
                return;

            GraphicsDeviceStatic.SetRenderTarget(ScreenRenderTarget);

            if (bUseDistortion)
            {
                EffectDistortion.Begin();

                SpriteBatch.Begin(sortMode: SpriteSortMode.Immediate, blendState: BlendState.NonPremultiplied, samplerState: SamplerState.LinearWrap, depthStencilState: DepthStencilState.None, rasterizerState: RasterizerState.CullCounterClockwise, effect: EffectDistortion.Effect, transformMatrix: Matrix.Identity);
            }
            else
            {
                SpriteBatch.Begin(sortMode: SpriteSortMode.Immediate, blendState: BlendState.AlphaBlend, samplerState: SamplerState.LinearWrap, depthStencilState: DepthStencilState.None, rasterizerState: RasterizerState.CullCounterClockwise, transformMatrix: Matrix.Identity);
            }

            SetScissorRectangle();
            SpriteBatch.Draw(LevelRenderTarget, GraphicsDeviceStatic.ScissorRectangle, GraphicsDeviceStatic.ScissorRectangle, color);

            SpriteBatch.End();
        }

        /// <summary>
        /// Renders all light maps, then all shadow maps, with the same camera, recording each map's
        /// object count into DebugInfo at indices 0 to 2.
        /// </summary>
        public static void RenderLightAndShadow(Camera camera)
        {
            int lightMapNumber = 0;
            foreach (LightMap lightMap in LightMapArray)
            {
                lightMap.Render(camera);
                DebugInfo.LightCount[lightMapNumber++] = lightMap.LightObjectList.Count;
            }

            lightMapNumber = 0;
            foreach (LightMap shadowMap in ShadowMapArray)
            {
                shadowMap.Render(camera);
                DebugInfo.ShadowCount[lightMapNumber++] = shadowMap.LightObjectList.Count;
            }
        }

        /// <summary>
        /// Level drawing goes to LevelRenderTarget when UseRenderTarget is set, for the later
        /// distortion copy; otherwise it goes straight to ScreenRenderTarget.
        /// </summary>
        public static void SetDefaultRenderTarget()
        {
            if (UseRenderTarget)
                GraphicsDeviceStatic.SetRenderTarget(LevelRenderTarget);
            else
                GraphicsDeviceStatic.SetRenderTarget(ScreenRenderTarget);
        }

        /// <summary>
        /// Fills the window plus a 2-pixel margin on every side with black at the given alpha, in
        /// raw window pixels with an identity matrix. Non-premultiplied blending means alpha 0.5
        /// darkens by half.
        /// </summary>
        public void DrawDarkBackground(float alpha)
        {
            TriangleBatch.Begin(blendState: BlendState.NonPremultiplied, worldMatrix: Matrix.Identity);
            TriangleBatch.DrawRect(new Vector2(-2f, -2f), new Vector2(Window.ClientBounds.Width + 2, Window.ClientBounds.Height + 2), new Color(0f, 0f, 0f, alpha));
            TriangleBatch.End();
        }

        /// <summary>
        /// Draws to ScreenRenderTarget and clears UseRenderTarget for the rest of the frame. The
        /// backdrop uses the popup's alpha divided by 350, so a fully opaque popup (A 255) darkens
        /// by about 0.73; options over the in-level menu use a fixed 0.425. Only one popup is
        /// drawn, in the order options, finish campaign, in-level. The gamepad cursor is drawn only
        /// for gamepad control.
        /// </summary>
        public void DrawPopupMenus()
        {
            GraphicsDeviceStatic.SetRenderTarget(ScreenRenderTarget);
            UseRenderTarget = false;

            EffectLight.LayerBeginDraw(GameJnG.ShopMenu.LayerShop);

            if (GameJnG.IsAnyPopupMenuVisible)
            {
                float v;
                if (GameJnG.PopupMenuInLevel.State != ShopMenuState.Hidden)
                {
                    if (GameJnG.PopupMenuOptions.State != ShopMenuState.Hidden)
                    {
                        v = 0.425f;
                    }
                    else
                    {
                        v = GameJnG.PopupMenuInLevel.Color.A / 350f;
                    }
                }
                else if (GameJnG.PopupMenuFinishCampaign.State != ShopMenuState.Hidden)
                {
                    v = GameJnG.PopupMenuFinishCampaign.Color.A / 350f;
                }
                else
                {
                    v = GameJnG.PopupMenuOptions.Color.A / 350f;
                }

                DrawDarkBackground(v);
            }

            if (GameJnG.PopupMenuOptions.State != ShopMenuState.Hidden)
            {
                GameJnG.PopupMenuOptions.Draw();
            }
            else if (GameJnG.PopupMenuFinishCampaign.State != ShopMenuState.Hidden)
            {
                GameJnG.PopupMenuFinishCampaign.Draw();
            }
            else if (GameJnG.PopupMenuInLevel.State != ShopMenuState.Hidden)
            {
                GameJnG.PopupMenuInLevel.Draw();
            }

            if (GameJnG.IsAnyPopupMenuVisible && GameJnG.ShopMenu.CurrentController == GameInput.ControllerTypeEnum.GamePad)
                GameJnG.ShopMenu.Cursor.Draw();
        }


        /// <summary>
        /// The first call only shows the splash and moves startup to state 1, so CoreInit runs in
        /// the next Update with the splash on screen. Later calls render light maps and distortion,
        /// draw the frame onto ScreenRenderTarget, and copy it to the back buffer.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            if (_coreInitState == 0)
            {
                ShowSplashScreen(0);
                _coreInitState = 1;
                base.Draw(gameTime);
                return;
            }

            base.Draw(gameTime);

            // Clearing CurrentLayer makes LevelMatrix fall back to ViewPortMatrix. Light, shadow
            // and distortion passes render into their own targets before the screen target is
            // selected.
            if (GameLevel != null)
            {
                GameLevel.CurrentLayer = null;
                EffectLightBasic.Update();
                RenderLightAndShadow(GameLevel.Camera);

				if (Options.UseDistortionShader)
				{
					if (IsMainMenuEnabled)
					{
						GameJnG.MainMenu.Level.RenderDistortion();
					}
					else
					{
						GameLevel.RenderDistortion();
					}
				}
			}

			// ScreenRenderTarget is always cleared to black. SetDefaultRenderTarget may then
			// switch to LevelRenderTarget, which is cleared to the editor background colour or
			// black.
			GraphicsDeviceStatic.Viewport = MainViewPort;

            GraphicsDeviceStatic.SetRenderTarget(ScreenRenderTarget);
            GraphicsDeviceStatic.Clear(Color.Black);

            SetDefaultRenderTarget();
            

            if (IsEditorEnabled)
            {
                GraphicsDeviceStatic.Clear(Options.BgrColor);
            }
            else
            {
                GraphicsDeviceStatic.Clear(Color.Black);
            }

            // One of splash, main menu or level is drawn; with the shop open, only the shop is
            // drawn, further down.
            if (IsSplashScreenEnabled)
            {
                GameJnG.SplashScreen.Draw();
            }
            else if (IsMainMenuEnabled)
            {
                GameJnG.MainMenu.Draw();
            }
            else if (!IsShopMenuEnabled)
            {
                if (GameLevel != null && GameJnG.MissionFailedScreen.State <= MissionScreenStateEnum.ShowingFromHiden && GameJnG.MissionCompletedScreen.State != MissionScreenStateEnum.Visible && GameJnG.LoadingScreen.State == MissionScreenStateEnum.Hidden)
                {
                    GameLevel.Draw();
                }
                else
                {
                    // When the level is not drawn, the screen target is still selected so the
                    // overlays below land on it.
                    GraphicsDeviceStatic.SetRenderTarget(ScreenRenderTarget);
                }
            }

            if (!IsSplashScreenEnabled)
            {
                if (GameJnG.LoadingScreen.State != MissionScreenStateEnum.Hidden)
                {
                    GameJnG.LoadingScreen.Draw();
                }
                else
                {
                    if (GameLevel != null)
                    {
                        // ConvertUnits.ToDisplayUnits(1) scales physics simulation units up to
                        // display units. That scale comes before the main layer's camera matrix,
                        // so debug shapes line up with level sprites.
                        if(Options.ShowDebugPhysics)
                        {
                            GraphicsDeviceStatic.BlendState = BlendState.AlphaBlend;

                            CurrentLevel.Camera.SetLayer(CurrentLevel.MainLayer);

							var debugMatrix = Matrix.CreateScale(ConvertUnits.ToDisplayUnits(1)) * CurrentLevel.Camera.WorldMatrixCurrentLayer;

                            PhysDebugView.SetWorld(CurrentLevel.PhysWorld);
                            PhysDebugView.RenderDebugData(ref _projectionMatrix, ref debugMatrix);
                        }

                        DebugDraw.DrawPrints();

                        // The HUD and location text are drawn only while heroes update (not in the
                        // editor). Mission screens and press-key prompts are drawn only outside
                        // the editor, with failed taking priority over completed, then cutscene,
                        // then test range.
                        if (!IsMainMenuEnabled && !IsShopMenuEnabled)
                        {
                            if (UpdateHeroes)
                            {
                                GameJnG.DrawHUD();

                                if (!Options.ScreenShotModeEnabled && GameLevel.CutsceneMode == 0 && GameJnG.MissionFailedScreen.State == MissionScreenStateEnum.Hidden)
                                {
                                    GameJnG.DrawLocationText();
                                }
                            }

                            if (!IsEditorEnabled)
                            {
                                if (GameJnG.MissionFailedScreen.State != MissionScreenStateEnum.Hidden)
                                {
                                    GameJnG.MissionFailedScreen.Draw();
                                }
                                else if (GameJnG.MissionCompletedScreen.State != MissionScreenStateEnum.Hidden)
                                {
                                    GameJnG.MissionCompletedScreen.Draw();
                                }

                                else if (GameLevel.CutsceneMode > 0 && !GameJnG.IsAnyPopupMenuVisible)
                                {
                                    // The prompt sits at virtual 960,990, horizontally centred
                                    // near the bottom. Its alpha is 0.6 + 0.4 × Utils.Sin of the
                                    // phase that Update advances.
                                    GameJnG.ShopMenu.SpriteBatchBegin(false);
                                    GameJnG.ShopMenu.FontDefault.Write(GameJnG.ShopMenu.SpriteBatchNoLight, TextBundle.GetControlText("press_esc_to_continue", CurrentController), 960f, 990f, Vector2.One, Color.White,
                                        TextAlign.Center, 0, 0.6f + 0.4f * Utils.Sin(_pressKeyAlphaFactor));
                                    GameJnG.ShopMenu.SpriteBatchEnd(false);
                                }
                                else if (GameJnG.IsTestRangeEnabled && !GameJnG.IsAnyPopupMenuVisible)
                                {
                                    GameJnG.ShopMenu.SpriteBatchBegin(false);
                                    GameJnG.ShopMenu.FontDefault.Write(GameJnG.ShopMenu.SpriteBatchNoLight, TextBundle.GetControlText("press_esc_to_return_to_shop", CurrentController), 960f, 990f, Vector2.One, Color.White,
                                        TextAlign.Center, 0, 0.6f + 0.4f * Utils.Sin(_pressKeyAlphaFactor));
                                    GameJnG.ShopMenu.SpriteBatchEnd(false);
                                }
                            }
                        }

                        // While the shop slides in from the level, its progress drives the fade
                        // overlay alpha directly.
                        if (GameJnG.ShopMenu.State == ShopMenuState.ShowingFromLevel)
                        {
                            _fadeEffectAlpha = GameJnG.ShopMenu.FadeFromlevelPercentage;
                        }

                        // The fade overlay is hidden while either mission screen is shown.
                        if (_fadeEffectAlpha > 0f && GameJnG.MissionCompletedScreen.State == MissionScreenStateEnum.Hidden && GameJnG.MissionFailedScreen.State == MissionScreenStateEnum.Hidden)
                        {
                            DrawDarkBackground(_fadeEffectAlpha);
                        }
                        // The pause overlay is a half-black layer with the paused text at virtual
                        // 960,540 through ViewPortMatrix. Options.DebugPause suppresses it.
                        if (IsPaused && !Options.DebugPause)
                        {
                            DrawDarkBackground(0.5f);

                            DrawBegin(ViewPortMatrix);
                            GameJnG.ShopMenu.FontDefault.Write(SpriteBatch, TextBundle.GetText("game_paused"), 960f, 540f, Vector2.One, Color.LightCyan, TextAlign.Center);
                            DrawEnd();
                        }

                        // The shop, the editor or the screen frame guides are drawn on top of the
                        // level, checked in that order.
                        if (IsShopMenuEnabled && !IsMainMenuEnabled)
                        {
                            GameJnG.ShopMenu.Draw();
                        }
                        else if (IsEditorEnabled)
                        {
                            Editor.Draw();
                        }
                        else if (UpdateHeroes && GameJnG.MissionFailedScreen.State == MissionScreenStateEnum.Hidden && GameJnG.MissionCompletedScreen.State == MissionScreenStateEnum.Hidden)
                        {
                            DebugDraw.ShowScreenFrames();
                        }

                        // Popup menus are drawn over everything else except when the shop is open.
                        if (!IsShopMenuEnabled)
                        {
                            DrawPopupMenus();
                        }

                        if (Options.ShowLightmaps)
                        {
                            DrawLighMapsPreview();
                        }
                    }
                }
            }

            // The debug info and sound debug overlays are drawn whenever their modes are non-zero,
            // whichever screen is showing.
            if (Options.DebugInfoMode != 0 && CurrentLevel != null)
            {
                DebugInfo.Draw(gameTime);
            }

            if (Options.SoundDebugInfoMode > 0)
            {
                SpriteBatch.Begin(sortMode: SpriteSortMode.Immediate, blendState: BlendState.NonPremultiplied, samplerState: SamplerState.LinearWrap, depthStencilState: DepthStencilState.None, rasterizerState: RasterizerState.CullCounterClockwise, transformMatrix: Matrix.Identity);
                SoundSystem.DrawDebugInfo(SpriteBatch, _fontDebug);
                SpriteBatch.End();
            }

            Console.Draw();

            // The first-frame flag is cleared once a frame has been drawn after SetFadeEffect.
            if (_fadeEffectFirstFrame)
            {
                _fadeEffectFirstFrame = false;
            }

            // Back to the back buffer. The editor copies the frame 1:1 from the top-left;
            // otherwise it is stretched to the device viewport bounds.
            GraphicsDevice.SetRenderTarget(null);
            SpriteBatch.Begin(sortMode: SpriteSortMode.Immediate, blendState: BlendState.NonPremultiplied, samplerState: SamplerState.LinearWrap, depthStencilState: DepthStencilState.None, rasterizerState: RasterizerState.CullCounterClockwise, transformMatrix: Matrix.Identity);

            if (IsEditorEnabled)
            {
                SpriteBatch.Draw(ScreenRenderTarget, Vector2.Zero, Color.White);
            }
            else
            {
                SpriteBatch.Draw(ScreenRenderTarget, GraphicsDeviceStatic.Viewport.Bounds, Color.White);
            }

            SpriteBatch.End();
        }

        /// <summary>
        /// Draws quarter-size thumbnails: light maps in column 0, shadow maps in column 1, and the
        /// shop's light maps in column 2 while a shop, popup or main menu is shown. At 1920x1080
        /// each thumbnail is 480x270, rows start at Y 0, 272 and 544, and columns start at X 0, 482
        /// and 964.
        /// </summary>
        private void DrawLighMapsPreview()
        {
            int i = 0;
            Editor.SpriteDrawBegin();
            foreach (LightMap lightMap in LightMapArray)
            {
                Editor.SpriteBatch.Draw(lightMap.RenderTarget, new Rectangle(0, (GraphicsDevice.Viewport.Height / 4 + 2) * i, GraphicsDevice.Viewport.Width / 4, GraphicsDevice.Viewport.Height / 4), Color.White);
                i++;
            }

            i = 0;
            foreach (LightMap shadowMap in ShadowMapArray)
            {
                Editor.SpriteBatch.Draw(shadowMap.RenderTarget, new Rectangle(GraphicsDevice.Viewport.Width / 4 + 2, (GraphicsDevice.Viewport.Height / 4 + 2) * i, GraphicsDevice.Viewport.Width / 4, GraphicsDevice.Viewport.Height / 4), Color.White);
                i++;
            }

            if (IsShopMenuEnabled || GameJnG.ShopMenu.IsAnyPopupMenuVisible || IsMainMenuEnabled)
            {
                i = 0;
                foreach (LightMap lightMap in GameJnG.ShopMenu.LightMapArray)
                {
                    Editor.SpriteBatch.Draw(lightMap.RenderTarget, new Rectangle(GraphicsDevice.Viewport.Width / 2 + 4, (GraphicsDevice.Viewport.Height / 4 + 2) * i, GraphicsDevice.Viewport.Width / 4, GraphicsDevice.Viewport.Height / 4), Color.White);
                    i++;
                }
            }
            Editor.SpriteDrawEnd();
        }

        /// <summary>
        /// Centres the scaled virtual screen, 1 pixel smaller, in the device viewport and pads it
        /// by 2. Example at 1280x1024 with scale 2/3: size 1279.3 × 719.3 gives X (int)0.33 = 0, Y
        /// (int)152.3 = 152, width 1281 and height 721.
        /// </summary>
        public static void SetViewScissorRectangle()
        {
            Vector2 s = new Vector2(VIRTUAL_SCREEN_WIDTH - 1f, VIRTUAL_SCREEN_HEIGHT - 1f) * VirtualAspectRatio;
            ScissorRectangle = new Rectangle((int)(GraphicsDeviceStatic.Viewport.Width / 2 - s.X / 2f), (int)(GraphicsDeviceStatic.Viewport.Height / 2 - s.Y / 2f), (int)(s.X + 2), (int)(s.Y + 2));
            GraphicsDeviceStatic.ScissorRectangle = ScissorRectangle;
        }

        /// <summary>
        /// Mode comes from the editor while it is open, otherwise from Options. Mode 0 clips to the
        /// whole viewport, unless the shop is open. Mode 2 clips to the camera's on-screen view.
        /// Every other case, including mode 1, uses the virtual-screen rectangle.
        /// </summary>
        public static void SetScissorRectangle()
        {
            if ((!IsEditorEnabled && Options.ScissorsMode == 0) || (IsEditorEnabled && Editor.ScissorsMode == 0))
            {
                if (!IsShopMenuEnabled)
                {
                    GraphicsDeviceStatic.ScissorRectangle = GraphicsDeviceStatic.Viewport.Bounds;
                    return;
                }
            }

            if ((!IsEditorEnabled && Options.ScissorsMode == 2) || (IsEditorEnabled && Editor.ScissorsMode == 2))
            {
                // A NaN camera corner skips the camera rectangle and falls through to the
                // virtual-screen rectangle.
                if (!Single.IsNaN(CurrentLevel.Camera.ViewTopLeftOnScreen.X))
                {
                    // The +1 includes the bottom-right corner; for example, corners at X 100 and
                    // 1019 give a width of 920.
                    ScissorRectangle = new Rectangle((int)CurrentLevel.Camera.ViewTopLeftOnScreen.X, (int)CurrentLevel.Camera.ViewTopLeftOnScreen.Y,
                                                     (int)(CurrentLevel.Camera.ViewBottomRightOnScreen.X - CurrentLevel.Camera.ViewTopLeftOnScreen.X + 1),
                                                     (int)(CurrentLevel.Camera.ViewBottomRightOnScreen.Y - CurrentLevel.Camera.ViewTopLeftOnScreen.Y + 1));
                    GraphicsDeviceStatic.ScissorRectangle = ScissorRectangle;
                    return;
                }
            }

            SetViewScissorRectangle();
        }

        /// <summary>
        /// Uses the current layer's camera matrix, or the viewport matrix when no layer is set.
        /// </summary>
        public static void DrawBegin()
        {
            DrawBegin(LevelMatrix);
        }

        /// <summary>
        /// Opens the shared SpriteBatch with alpha blending, the scissor-enabled RasterizerState
        /// and, when GetRenderEffect returns one, the light effect set up for CurrentLevel's
        /// current layer. It must be paired with DrawEnd.
        /// </summary>
        public static void DrawBegin(Matrix matrix)
        {
            SpriteBatch.Begin(blendState: BlendState.AlphaBlend, rasterizerState: RasterizerState, effect: GetRenderEffect(CurrentLevel.CurrentLayer), transformMatrix: matrix);
        }

        public static void DrawEnd()
        {
            SpriteBatch.End();
        }

        /// <summary>
        /// Fits the virtual screen inside the viewport with a uniform scale. A 2560x1080 window is
        /// wider than 16:9, so the scale is 1080/1080 = 1 and the X offset is (2560 - 1920)/2 =
        /// 320. A 1280x1024 window uses a scale of 1280/1920 = 0.667 and a Y offset of (1024 -
        /// 720)/2 = 152.
        /// </summary>
        public static void UpdateViewScaleMatrix()
        {
            if (MainViewPort.AspectRatio > 16f / 9f)
            {
                float scale = MainViewPort.Height / VIRTUAL_SCREEN_HEIGHT;
                VirtualAspectRatio = new Vector2(scale);
                
                ScreenCenterOffset = new Vector2((MainViewPort.Width - VIRTUAL_SCREEN_WIDTH*scale) / 2f, 0f);
                ViewPortMatrix = Matrix.CreateScale(scale);
            }
            else
            {
                float scale = MainViewPort.Width / VIRTUAL_SCREEN_WIDTH;
                VirtualAspectRatio = new Vector2(scale);
               
                ScreenCenterOffset = new Vector2(0f, (MainViewPort.Height - VIRTUAL_SCREEN_HEIGHT*scale) / 2f); 
                ViewPortMatrix = Matrix.CreateScale(scale);
            }

            // The scale is applied first and the translation second, so the offset is in unscaled
            // window pixels.
            ViewPortMatrix *= Matrix.CreateTranslation(ScreenCenterOffset.X, ScreenCenterOffset.Y, 0);

            // The camera receives the new viewport only once it exists; early calls still build
            // the matrices.
            if (CurrentLevel.Camera != null)
            {
                CurrentLevel.Camera.SetViewPort(MainViewPort);
            }

            // Origin at the top-left with Y growing downward, matching SpriteBatch pixel
            // coordinates.
            _projectionMatrix = Matrix.CreateOrthographicOffCenter(0, (float)MainViewPort.Width, (float)MainViewPort.Height, 0, 0, 1000);
            SetViewScissorRectangle();
        }

        /// <summary>
        /// Normal messages get a "- " prefix and go to the logger, and also to the console once it
        /// exists.
        /// </summary>
        public static void Log(string message, params object[] args)
        {
            var s = string.Format("- " + message, args);
            _logger.Log(s);
            if (Console != null)
                Console.AddMessage(s, ConsoleMessageType.Normal);
        }

        /// <summary>
        /// Error messages get a "! " prefix and count toward ErrorCount, which GameExit logs.
        /// </summary>
        public static void LogErr(string message, params object[] args)
        {
            var s = string.Format("! " + message, args);
            _logger.Log(s);
            if (Console != null)
                Console.AddMessage(s, ConsoleMessageType.Error);

            ErrorCount++;
        }

        /// <summary>
        /// Each lookup here searches the current level's content first and GlobalContent second, so
        /// a level asset hides a global asset with the same id. Either content source may be null.
        /// Missing atlases are logged only when asked.
        /// </summary>
        public static SpriteAtlas GetSpriteAtlas(string id, bool logWhenNotFound = false)
        {
            SpriteAtlas atlas = null;
            if (GameLevel.Content != null) atlas = GameLevel.Content.GetSpriteAtlas(id);
            if (atlas == null && GlobalContent != null) atlas = GlobalContent.GetSpriteAtlas(id);

            if (logWhenNotFound && atlas == null) LogErr("Atlas '{0}' not found in game content", id);

            return atlas;
        }

        public static SpineData GetSpineData(string id)
        {
            SpineData item = null;
            if (GameLevel.Content != null) item = GameLevel.Content.GetSpineData(id);
            if (item == null && GlobalContent != null) item = GlobalContent.GetSpineData(id);
            return item;
        }

        public static SoundData GetSoundData(string id)
        {
            SoundData item = null;
            if (GameLevel.Content != null) item = GameLevel.Content.GetSoundData(id);
            if (item == null && GlobalContent != null) item = GlobalContent.GetSoundData(id);
            return item;
        }

        /// <summary>
        /// Concatenates level sounds, then global sounds; an id present in both appears twice.
        /// </summary>
        public static List<SoundData> GetAllSoundData()
        {
            var result = new List<SoundData>();
            if (GameLevel.Content != null)
            {
                result.AddRange(GameLevel.Content.GetAllSoundData());
            }
            if (GlobalContent != null)
            {
                result.AddRange(GlobalContent.GetAllSoundData());
            }
            return result;
        }

        /// <summary>
        /// Unlike GetSpriteAtlas, a missing emitter is logged by default.
        /// </summary>
        public static ParticleEmitterData GetParticleEmitterData(string id, bool logWhenNotFound = true)
        {
            ParticleEmitterData item = null;
            if (GameLevel.Content != null) item = GameLevel.Content.GetParticleEmitterData(id);
            if (item == null && GlobalContent != null) item = GlobalContent.GetParticleEmitterData(id);

            if (logWhenNotFound && item == null) LogErr("Emitter data '{0}' not found in game content", id);

            return item;
        }

        public static BMFont GetBMFont(string id, bool logWhenNotFound = true)
        {
            BMFont item = null;
            if (GameLevel.Content != null) item = GameLevel.Content.GetBMFont(id);
            if (item == null && GlobalContent != null) item = GlobalContent.GetBMFont(id);

            if (logWhenNotFound && item == null) LogErr("Font '{0}' not found in game content", id);

            return item;
        }

        /// <summary>
        /// A null id returns null without any lookup or log entry.
        /// </summary>
        public static HeroItemData GetHeroItemData(string id)
        {
            HeroItemData item = null;
            if (id != null)
            {
                if (GameLevel.Content != null) item = GameLevel.Content.GetHeroItemData(id);
                if (item == null && GlobalContent != null) item = GlobalContent.GetHeroItemData(id);
            }

            return item;
        }

        /// <summary>
        /// Copies both volumes from Options; CoreInit calls it once the sound system is
        /// initialised.
        /// </summary>
        public static void UpdateVolumeByOptions()
        {
            SoundSystem.SoundVolume = Options.SoundVolume;
            SoundSystem.MusicVolume = Options.MusicVolume;
        }

        /// <summary>
        /// Returns null on failure after logging one of two errors: the id was not found in either
        /// content source, or the sound system could not start the sound. Volume defaults to 100
        /// and pan to 0.
        /// </summary>
        public static ISound2D PlaySound(string id, float volume = 100f, float pan = 0f, bool looped = false)
        {
            ISound2D sound = null;
            var soundData = GetSoundData(id);
            if (soundData != null)
            {
                sound = SoundSystem.PlaySound(soundData, volume, pan, looped);

                if (sound == null)
                {
                    LogErr("Unable to play sound '{0}'.", id);
                }
            }
            else
            {
                LogErr("Unable to play undefined sound '{0}'.", id);
            }


            return sound;
        }

        /// <summary>
        /// A null id is logged and returns null; a missing id is logged only when logWhenNotFound
        /// is true.
        /// </summary>
        public static PartData GetPartData(string id, bool logWhenNotFound = true)
        {
            if (id == null)
            {
                LogErr("Null id for GetPartData");
                return null;
            }

            PartData item = null;
            if (GameLevel.Content != null) item = GameLevel.Content.GetPartData(id);
            if (item == null && GlobalContent != null) item = GlobalContent.GetPartData(id);

            if (item == null & logWhenNotFound) LogErr("Part data '{0}' not found in game content", id);

            return item;
        }

        /// <summary>
        /// A null id returns null silently, while a missing texture is logged by default.
        /// </summary>
        public static Texture2D GetTexture2D(string id, bool logWhenNotFound = true)
        {
            if (id == null) { return null; }

            Texture2D item = null;
            if (GameLevel.Content != null) item = GameLevel.Content.GetTexture(id);
            if (item == null && GlobalContent != null) item = GlobalContent.GetTexture(id);

            if (item == null & logWhenNotFound) LogErr("Texture '{0}' not found in game content", id);

            return item;
        }

        /// <summary>
        /// A null id returns null silently; every other miss is logged, with no option to suppress
        /// it.
        /// </summary>
        public static BezierPath GetBezierPath(string id)
        {
            if (id == null) { return null; }

            BezierPath item = null;
            if (GameLevel.Content != null) item = GameLevel.Content.GetBezierPath(id);
            if (item == null && GlobalContent != null) item = GlobalContent.GetBezierPath(id);

            if (item == null) LogErr("Path '{0}' not found in game content", id);

            return item;
        }

        /// <summary>
        /// Stored by GameExit and read in OnExiting to decide whether to save. It stays 0 when the
        /// window is closed by other means.
        /// </summary>
        private int _exitCode;

        public void GameExit(int exitCode = 0)
        {
            _exitCode = exitCode;
            Log("Error count: {0}", ErrorCount);
            Exit();
        }

        /// <summary>
        /// Always stops sound and SteamManager. Options, save game and editor options are written
        /// only for exit code 0, so a failed startup (-1) leaves the files untouched.
        /// Level-achieved values are cleared before the save game is written.
        /// </summary>
        protected override void OnExiting(object sender, EventArgs args)
        {
            Log("Exiting with code {0}", _exitCode);

            SoundSystem?.Destroy();

            if (_exitCode == 0)
            {
                Options.Save(DataUtils.GetGameIniPath());
                GameJnG.ClearLevelAchievedValues();

                if (Options.SaveGameNumber > 0)
                {
                    SaveGame.Save(Options.SaveGameNumber);
                }

                Editor.SaveOptionsToFile();
            }

            SteamManager?.Destroy();
        }

        /// <summary>
        /// Saves ScreenRenderTarget, which holds the last composed frame, as a PNG. The counter is
        /// zero-padded to three digits, so 5 gives jng_shot_005.png, and it is incremented before
        /// the file is opened, so a failed save still uses up a number. A null SShotDir makes the
        /// path relative to the working directory, and errors are logged rather than thrown.
        /// </summary>
        public void TakeScreenshot()
        {
            string sshotPath = null;
            try
            {
                sshotPath = Path.Combine(Options.SShotDir ?? "", string.Format("jng_shot_{0:D3}.png", Options.SShotNumber++));

                Stream stream;
                using (var file = new FileStream(sshotPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    stream = file;
                    ScreenRenderTarget.SaveAsPng(stream, ScreenRenderTarget.Width, ScreenRenderTarget.Height);
                    stream.Close();
                }

                Log("SShot saved to '{0}'", sshotPath);
            }
            catch (Exception ex)
            {
                LogErr("Unable to save sshot to file '{0}': {1}", sshotPath, ex);
            }
        }
    }
}
