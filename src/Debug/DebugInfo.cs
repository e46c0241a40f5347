/*
 * Collects per-frame rendering statistics in static counters and draws them as right-aligned text
 * in the top right corner of the main viewport. The renderer fills the front and back particle and
 * strip line counters and the light and shadow arrays, ClearFrameInfo zeroes most of them between
 * frames, and BeginFrame and EndFrame time each frame to derive a once-per-second frame count.
 * Draw picks a layout: a shop cursor line when the shop menu is on, a full statistics block when
 * Options.DebugInfoMode is 1, otherwise a single FPS line. Init must run before Draw, since every
 * layout reads the stored GameCore and font.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;

namespace SyreVel.Debug
{
    //Holds debug info for drawing layer
    public class DebugInfoLayer
    {
        public string Name;
        public int LayerObjects;                //Objects drawn on layer
        public int LayerStrips;                 //Strips drawn on layer
        public int LayerParticleLists;          //ParticleLists drawn on layer

        public int LayerZFlushes;   

        public int ObjectDraws;                 //Objects to be drawn
        public int ObjectStrips;                //Strips to be drawn
        public int ObjectPolygons;              //Polygons to be drawn
        public int ObjectSpines;                //Spines animations
        public int ObjectSprites;               //Sprites
        public int ObjectParticleLists;         //ParticleLists to be drawn
        public int Particles;                   //Particles on layer
        public int ListParticleBegins;          //Textures changes in lists
        public int DistortionParticleBegins;    //Textures changes in distortion list

        public int ParticleFactorCount;             //Number of different colors for particles
        /// <summary>
        /// Both lists start with capacity 32, and Clear empties them while keeping that capacity,
        /// so reuse each frame does not reallocate below 32 entries.
        /// </summary>
        public List<float> ParticleFactors = new List<float>(32);
        public List<Vector3> LightFactors = new List<Vector3>(32);

        /// <summary>
        /// Zeroes every counter and empties both lists but leaves Name, so the same entry can be
        /// refilled for its layer.
        /// </summary>
        public void Clear()
        {
            LayerObjects = 0;
            LayerStrips = 0;
            LayerParticleLists = 0;
            LayerZFlushes = 0;

            ObjectDraws = 0;
            ObjectStrips = 0;
            ObjectPolygons = 0;
            ObjectSpines = 0;
            ObjectSprites = 0;
            ObjectParticleLists = 0;
            Particles = 0;
            ListParticleBegins = 0;
            DistortionParticleBegins = 0;
            ParticleFactorCount = 0;
            ParticleFactors.Clear();
            LightFactors.Clear();
        }

        public void Add(DebugInfoLayer other)
        {
        }

        public void AddParticleFactor(float factor)
        {
        }

        public void AddLightFactor(Vector3 factor)
        {
        }

    }

    /// <summary>
    /// The Front and Back pairs are summed by the Total properties for display.
    /// </summary>
    public static class DebugInfo
    {
        public static float CurrFPS;
        public static float AverageFPS;
        /// <summary>
        /// Frames begun since the last one-second rollover in EndFrame; it is a float and is copied
        /// into AverageFPS at each rollover.
        /// </summary>
        public static float FrameCount;
        /// <summary>
        /// Milliseconds summed over BeginFrame-to-EndFrame spans only; time between EndFrame and
        /// the next BeginFrame is not counted.
        /// </summary>
        public static float FrameTime;

        public static int ObjectParticleCountFront;
        public static int ObjectParticleCountBack;
        public static int LayerParticleCountFront;
        public static int LayerParticleCountBack;
        public static int ObjectStripLineCountFront;
        public static int ObjectStripLineCountBack;
        public static int LayerStripLineCountFront;
        public static int LayerStripLineCountBack;

        /// <summary>
        /// Three entries each, printed comma-joined by DrawFull, so {2,0,1} shows as Lights: 2,0,1.
        /// </summary>
        public static int[] LightCount = new int[3];
        public static int[] ShadowCount = new int[3];
        public static int DistortionParticles;
        public static int StripLineParticles;

        public static int ObjectParticlesTotal { get { return ObjectParticleCountFront + ObjectParticleCountBack; } }

        static Stopwatch _frameStopwatch;
        static BitmapFont _font;
        static GameCore _gameCore;

        public static void Init(GameCore gameCore, BitmapFont font)
        {
            _gameCore = gameCore;
            _font = font;
        }

        /// <summary>
        /// A new stopwatch is started every frame, so each EndFrame reads the span since the
        /// matching BeginFrame; EndFrame before any BeginFrame has no stopwatch to read.
        /// </summary>
        public static void BeginFrame()
        {
            _frameStopwatch = Stopwatch.StartNew();
            FrameCount += 1;
        }

        /// <summary>
        /// ElapsedMilliseconds gives whole milliseconds. When the sum reaches 1000 the frames
        /// counted so far become AverageFPS and the excess carries over: at 16 ms per frame, the
        /// 63rd frame brings FrameTime to 1008, so AverageFPS becomes 63 and FrameTime restarts at
        /// 8.
        /// </summary>
        public static void EndFrame()
        {
            FrameTime += _frameStopwatch.ElapsedMilliseconds;
            if (FrameTime >= 1000.0f)
            {
                FrameTime -= 1000.0f;
                AverageFPS = FrameCount;
                FrameCount = 0;
            }
        }

        public static int LayerParticlesTotal
        {
            get { return LayerParticleCountFront + LayerParticleCountBack; }
        }

        public static int ObjectStripLinesTotal
        {
            get { return ObjectStripLineCountFront + ObjectStripLineCountBack; }
        }

        public static int LayerStripLinesTotal
        {
            get { return LayerStripLineCountFront + LayerStripLineCountBack; }
        }

        /// <summary>
        /// Resets the front and back particle and strip line counters and StripLineParticles;
        /// DistortionParticles and the light and shadow arrays keep their values.
        /// </summary>
        public static void ClearFrameInfo()
        {
            ObjectParticleCountFront = 0;
            ObjectParticleCountBack = 0;
            LayerParticleCountFront = 0;
            LayerParticleCountBack = 0;
            ObjectStripLineCountFront = 0;
            ObjectStripLineCountBack = 0;
            LayerStripLineCountFront = 0;
            LayerStripLineCountBack = 0;
            StripLineParticles = 0;
        }

        public static List<DebugInfoLayer> Layers = new List<DebugInfoLayer>();
        private static InstanceBuffer<DebugInfoLayer> LayerCache = new InstanceBuffer<DebugInfoLayer>(64);

        /// <summary>
        /// Only one entry is ever created: the first call stores it under the given name, and every
        /// later call returns that same entry whatever name is passed.
        /// </summary>
        public static DebugInfoLayer AddLayer(string name)
        {
            if (Layers.Count == 0)
            {
                DebugInfoLayer layer = new DebugInfoLayer();
                layer.Name = name;
                Layers.Add(layer);
            }
            return Layers[0];
        }

        /// <summary>
        /// Reading this creates the single entry named unknown if AddLayer has not run yet.
        /// </summary>
        public static DebugInfoLayer CurrentLayer
        {
            get
            {
                return AddLayer("unknown");
            }
        }

        private static void DrawFps(GameTime gameTime, int posX, int posY)
        {
            Color color;
            // Colour follows the FpsCounter average: below 60 red, at least 60 but below 100
            // yellow, 100 or more white.
            if (_gameCore.FpsCounter.AverageFramesPerSecond < 60)
            {
                color = new Color(255, 0, 0);
            }
            else if (_gameCore.FpsCounter.AverageFramesPerSecond < 100)
            {
                color = new Color(255, 255, 0);
            }
            else
            {
                color = Color.White;
            }

            // V marks vertical sync and M a positive MaxFPS, so with both the line reads like FPS:
            // 60 VM; with neither no suffix or space is added.
            string synEtc = GameCore.GraphicsDeviceManager.SynchronizeWithVerticalRetrace ? "V" : "";
            synEtc += _gameCore.MaxFPS > 0  ? "M" : "";

            // posY += 16 passes the next row down, so a caller's -16 lands on y 0.
            _font.Write(
                GameCore.Editor.SpriteBatch,

                string.Format(
                    "FPS: {0}{1}, T: {2:0.00}, TF: {3:0.0}, CX: {4}, Mpos: {5:0.0}",
                    _gameCore.FpsCounter.AverageFramesPerSecond,
                    synEtc.Length > 0 ? " " + synEtc : "",
                    GameCore.GameLevel.Timer,
                    GameCore.TimeFactor,
                    (int)GameCore.CurrentLevel.Camera.Position.X,
                    GameCore.SoundSystem.GetMusicPositionInSec()),

                posX,
                posY += 16,
                color,
                TextAlign.Right,
                0);
        }

        private static void DrawShort(GameTime gameTime)
        {
            Viewport vp = GameCore.MainViewPort;

            // Starting at -16 lets the first up += 16 put the first row at y 0; right sits two
            // pixels inside the viewport edge because the text is right-aligned to it.
            int up = -16;
            int right = vp.Width - 2;
            DrawFps(gameTime, right, up);
        }

        /// <summary>
        /// The cursor row takes y 0 and DrawFps receives the updated up, so its FPS line falls on y
        /// 16 beneath it.
        /// </summary>
        private static void DrawShop(GameTime gameTime)
        {
            Viewport vp = GameCore.MainViewPort;

            int up = -16;
            int right = vp.Width - 2;

            _font.Write(
                GameCore.Editor.SpriteBatch,
                string.Format("Cursor: {0}, {1}",
                JnG.GameJnG.ShopMenu.Cursor.Position.X, JnG.GameJnG.ShopMenu.Cursor.Position.Y),
                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);

            DrawFps(gameTime, right, up);
        }


        /// <summary>
        /// Each row is written 16 pixels below the previous one from y 0, stacking down from the
        /// top right corner.
        /// </summary>
        private static void DrawFull(GameTime gameTime)
        {
            int totalGo = 0;
            Viewport vp = GameCore.MainViewPort;
            string layerGo = "";

            int up = -16;
            int right = vp.Width - 2;
            layerGo = "";
            // Builds visible/total object counts per layer, so two layers give 3/10, 0/5; totalGo
            // only counts layers so that no separator precedes the first.
            foreach (var layer in GameCore.CurrentLevel.LayerList)
            {
                if (totalGo > 0) layerGo += ", ";
                layerGo += string.Format("{0}/{1}", layer.VisibleGameObjectList.Count, layer.GameObjectList.Count);
                totalGo += 1;
            }

            _font.Write(
                GameCore.Editor.SpriteBatch,

                string.Format("Objects: {0}", layerGo),

                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);

            _font.Write(
                GameCore.Editor.SpriteBatch,

                string.Format("Phys: {0}", GameCore.GameLevel.PhysWorld.BodyList.Count),

                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);

            _font.Write(
                GameCore.Editor.SpriteBatch,

                string.Format("Lights: {0}, Shadows: {1}",
                        string.Join(",", LightCount),
                        string.Join(",", ShadowCount)),

                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);

            // Totals add the object and layer sums, each of which adds its front and back
            // counters.
            _font.Write(
                GameCore.Editor.SpriteBatch,

                string.Format("Particles: {0}, Strip Lines: {1}, Strip prtcs: {2}, Dist prtcs: {3}",
                    ObjectParticlesTotal + LayerParticlesTotal, ObjectStripLinesTotal + LayerStripLinesTotal,
                    StripLineParticles, DistortionParticles),

                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);


            // Back is printed before front in this row and the next.
            _font.Write(
                GameCore.Editor.SpriteBatch,

                string.Format("Particles: Obj: {0},{1}, Lay: {2},{3}",
                    ObjectParticleCountBack, ObjectParticleCountFront,
                    LayerParticleCountBack, LayerParticleCountFront),

                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);

            _font.Write(
                GameCore.Editor.SpriteBatch,

                string.Format("Strip lines: Obj: {0},{1}, Lay: {2},{3}",
                    ObjectStripLineCountBack, ObjectStripLineCountFront,
                    LayerStripLineCountBack, LayerStripLineCountFront),

                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);


            // The four allocator rows show whatever text the allocator formats for each of its
            // pools.
            _font.Write(
                GameCore.Editor.SpriteBatch,
                GameCore.Allocator.FormatGameForDebug(),
                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);

            _font.Write(
                GameCore.Editor.SpriteBatch,
                GameCore.Allocator.FormatRenderAForDebug(),
                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);

            _font.Write(
                GameCore.Editor.SpriteBatch,
                GameCore.Allocator.FormatRenderBForDebug(),
                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);

            _font.Write(
                GameCore.Editor.SpriteBatch,
                GameCore.Allocator.FormatHelpersForDebug(),
                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);

            _font.Write(
                GameCore.Editor.SpriteBatch,

                string.Format("Camera: {0:0.0}, {1:0.0} | SSpd: {2:0.0}",
                    GameCore.CurrentLevel.Camera.Position.X, GameCore.CurrentLevel.Camera.Position.Y,
                    GameCore.CurrentLevel.ScrollSpeed.X),

                right,
                up += 16,
                Color.White,
                TextAlign.Right,
                0);

            if (GameCore.IsEditorEnabled)
            {
                Vector2 cursorPos;

                // Without a current layer the cursor's layer position is taken as zero.
                if (GameCore.Editor.CurrentLayer != null)
                    cursorPos = GameCore.Editor.Cursor.GetCurrentLayerPosition();
                else
                    cursorPos = Vector2.Zero;

                // A NaN layer position skips the cursor row, and up is then not advanced, so later
                // rows move up by one.
                if (!float.IsNaN(cursorPos.X))
                _font.Write(
                    GameCore.Editor.SpriteBatch,

                    string.Format("Cursor: {0}, {1} / {2}, {3}",
                        GameCore.Editor.Cursor.Position.X, GameCore.Editor.Cursor.Position.Y,
                        (int)cursorPos.X, (int)cursorPos.Y),

                    right,
                    up += 16,
                    Color.White,
                    TextAlign.Right,
                    0);
            }

            // The closing row repeats the colour and suffix rules of DrawFps but leaves out camera
            // X and music position.
            Color color;
            if (_gameCore.FpsCounter.AverageFramesPerSecond < 60)
            {
                color = new Color(255, 0, 0);
            }
            else if (_gameCore.FpsCounter.AverageFramesPerSecond < 100)
            {
                color = new Color(255, 255, 0);
            }
            else
            {
                color = Color.White;
            }

            string synEtc = GameCore.GraphicsDeviceManager.SynchronizeWithVerticalRetrace ? "V" : "";
            synEtc += _gameCore.MaxFPS > 0 ? "M" : "";

            _font.Write(
                GameCore.Editor.SpriteBatch,

                string.Format(
                    "FPS: {0}{1}, T: {2:0.00}, TF: {3:0.0}",
                    _gameCore.FpsCounter.AverageFramesPerSecond,
                    synEtc.Length > 0 ? " " + synEtc : "",
                    GameCore.GameLevel.Timer,
                    GameCore.TimeFactor),

                right,
                up += 16,
                color,
                TextAlign.Right,
                0);

        }

        /// <summary>
        /// All layouts write into the editor sprite batch, so they sit between SpriteDrawBegin and
        /// SpriteDrawEnd; the shop layout takes precedence over DebugInfoMode, and any mode other
        /// than 1 gives the short layout.
        /// </summary>
        public static void Draw(GameTime gameTime)
        {
            GameCore.Editor.SpriteDrawBegin();

            if (GameCore.IsShopMenuEnabled)
            {
                DrawShop(gameTime);
            }
            else
            {
                if (Options.DebugInfoMode == 1)
                {
                    DrawFull(gameTime);
                }
                else
                {
                    DrawShort(gameTime);
                }
            }
            GameCore.Editor.SpriteDrawEnd();
        }
    }
}
