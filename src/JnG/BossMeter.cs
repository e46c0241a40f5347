/*
 * Draws a boss health bar made of a background frame, an HP fill cropped to the boss's current HP
 * fraction, and two half-scale text lines for the name and the HP count. Update slides the bar
 * vertically toward TargetPositionY. It also fades the bar to 0.3 opacity while any hero's
 * controlled object is close to it, and Draw applies that opacity to every part it draws. Draw
 * depends on the shared atlas and font that the static Init loads, so Init has to run before the
 * first Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.Font.BMFont;

namespace SyreVel.JnG
{
    public class BossMeter
    {
        /// <summary>
        /// Width and height of the bar in the viewport space set by GameCore.ViewPortMatrix; the
        /// fill width and the text wrap width are both derived from it.
        /// </summary>
        public static readonly Vector2 Size = new Vector2(512, 18);
        public Vector2 Position;
        public float TargetPositionY;

        /// <summary>
        /// Shared by all meters and set only by Init: frame 0 is the background and frame 1 is the
        /// fill.
        /// </summary>
        static SpriteAtlas _atlas;
        static BMFont _font;

        GameObject _bossObject;
        string _bossName;
        SpriteBatch _spriteBatch;
        TriangleBatchTextured _triangleBatchTextured;
        /// <summary>
        /// Starts at 0, so a new meter fades in: at a step of 3 per second it reaches 1.0 after
        /// about a third of a second.
        /// </summary>
        float _hideAlphaFactor;

        public bool IsDestroyed { get { return _bossObject == null || !_bossObject.IsAlive; } }

        public BossMeter(GameObject go, string name)
        {
            _bossObject = go;
            _bossName = name;

            _triangleBatchTextured = new TriangleBatchTextured(GameCore.GraphicsDeviceStatic);
            _spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
        }

        public static void Init()
        {
            _atlas = GameCore.GetSpriteAtlas("boss_meter", false);
            _font = GameCore.GetBMFont("shop_font", true);
        }

        public void Update(float elapsedTime)
        {
            if (_bossObject != null)
            {
                // The step per call is 200 * elapsedTime, so at 60 frames per second the bar moves
                // about 3.3 units toward its target each frame.
                Utils.ChangeValueToTarget(ref Position.Y, TargetPositionY, 200.0f * elapsedTime);
            }

            bool hide = false;
            foreach (var hero in GameJnG.HeroList)
            {
                var controlledObject = hero.GetControlledObject();
                // The hide zone reaches 40 units past each end of the bar and covers everything
                // above Position.Y + 40. For a bar at (100, 20), a hero at (120, 50) hides it and
                // a hero at (120, 70) does not.
                if (controlledObject != null && controlledObject.ScreenPosition.Y < Position.Y + 40.0f && 
                    controlledObject.ScreenPosition.X > Position.X - 40.0f &&
                    controlledObject.ScreenPosition.X < Position.X + Size.X + 40.0f)
                {
                    hide = true;
                    break;
                }
            }

            // A nearby hero pulls the opacity toward 0.3; otherwise it returns toward 1.0.
            Utils.ChangeValueToTarget(ref _hideAlphaFactor, hide ? 0.3f : 1.0f, 3.0f * elapsedTime);
        }

        public void Draw()
        {
            // A meter with no boss object draws nothing, but IsDestroyed still reports true for
            // it.
            if (_bossObject == null)
                return;

            var color = new Color(1.0f, 1.0f, 1.0f, _hideAlphaFactor);

            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, GameCore.ViewPortMatrix);
            _atlas.DrawFrame(_spriteBatch, 0, color, Transformation.CreateByPosition(Position), BlendModeEnum.Normal);
            _spriteBatch.End();

            // The fill is drawn additively over the background frame.
            _triangleBatchTextured.Begin(BlendState.Additive, GameCore.ViewPortMatrix, null, 0.0f);

            Vector2 uvMin, uvMax;

            _atlas.GetFrameUV(1, out uvMin, out uvMax);
            // The guard on MaxHP keeps a zero or negative MaxHP from dividing. For example, 250 of
            // 1000 HP gives 0.25, which makes a fill 128 units wide.
            float hpfactor = (_bossObject.MaxHP > 0.0f ? (float)(_bossObject.CurrentHP / _bossObject.MaxHP) : 0.0f);

            // The right edge of the U coordinate is scaled by the same fraction, so the fill
            // texture is cropped rather than squashed.
            _triangleBatchTextured.DrawRect(Position, Position + new Vector2(Size.X * hpfactor, Size.Y), color, _atlas.Texture, 
                uvMin, new Vector2(uvMin.X + (uvMax.X - uvMin.X) * hpfactor, uvMax.Y));

            _triangleBatchTextured.End();

            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, GameCore.ViewPortMatrix);
            // Falls back to the object's Id when no name was given. The text is drawn 14 units
            // above the bar at half scale and wraps at Size.X - 10.
            _font.Write(_spriteBatch, _bossName ?? _bossObject.Id, Position.X + 4.0f, Position.Y - 14.0f, 
                new Vector2(0.5f, 0.5f), new Color(255, 255, 255), 
                TextAlign.Left, (int)(Size.X - 10.0f), _hideAlphaFactor);
            // Fractional HP in (0, 1] shows as 1, so a boss with 0.4 HP left does not read as 0.
            // Any other value is truncated toward zero.
            long chp = (_bossObject.CurrentHP > 0.0f && _bossObject.CurrentHP <= 1.0f ? 1 : (long)_bossObject.CurrentHP);
            _font.Write(_spriteBatch, string.Format("\\3{0}\\- / {1}", chp, (long)_bossObject.MaxHP), 
                Position.X + Size.X - 4.0f, Position.Y - 14.0f,
                new Vector2(0.5f, 0.5f), new Color(255, 200, 0), 
                TextAlign.Right, (int)(Size.X - 10.0f), _hideAlphaFactor);
            _spriteBatch.End();
        }
    }
}
