/*
 * Draws small world-space status bars around one hero. Update recentres the HUD on the hero,
 * advances a blink phase and eases the displayed mana value. Draw opens one additive
 * textured-triangle pass for the jetpack and ship bars, then draws bomb icons with a separate
 * sprite batch. Each bar draws a dimmed full frame behind a lit part whose width and texture
 * coordinates are both cut to the fill percentage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.JnG;

namespace SyreVel.src.JnG.HUD
{
    public class MiniHUD
    {
        private SpriteBatch _spriteBatch;
        private TriangleBatchTextured _triangleBatchTextured;
        private SpriteAtlas _atlas;
        private SpriteAtlas _colisoidAtlas;
        private Vector2 _position;
        private Vector2 _size;
        private Hero _myHero;
        private float _hpBlink;
        /// <summary>
        /// Displayed mana fraction. Update eases it toward the hero's real ManaPercent, so the mana
        /// bar slides rather than jumping.
        /// </summary>
        private float _drawManaPercent;

        public MiniHUD(Hero hero)
        {
            _myHero = hero;
            _atlas = GameCore.GetSpriteAtlas("hud_mini", false);
            _colisoidAtlas = GameCore.GetSpriteAtlas("hud_colisoid", false);
            _triangleBatchTextured = new TriangleBatchTextured(GameCore.GraphicsDeviceStatic);
            _size = new Vector2(_atlas.GetFrameRectangle(0).Width, _atlas.GetFrameRectangle(0).Height);
            _spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
        }

        public void Update(float elapsedTime)
        {
            _position = _myHero.MyObject.WorldPosition - new Vector2(_size.X / 2, 55f);
            _hpBlink += elapsedTime * 15f;
            Utils.ChangeValueToTarget(ref _drawManaPercent, _myHero.ManaPercent, 5f * elapsedTime);
        }
        /// <summary>
        /// Draws into the triangle batch without beginning it, so it relies on the Begin/End pair
        /// that Draw places around it.
        /// </summary>
        public void DrawJetPackHUD()
        {
            Vector2 pos = _myHero.JetPackObject.WorldPosition - new Vector2(_size.X / 2, 40f);
            Vector2 pos1;
            Vector2 pos2;
            float perc = _myHero.JetPackObject.HPPercent;
            if (perc < 1f)
                _atlas.GetFrameUV(0, out pos1, out pos2);
            else _atlas.GetFrameUV(1, out pos1, out pos2);

            // Colour steps down with health: green when full or at 0.75 and above, yellow from
            // 0.5, orange above 0.25. At 0.25 or below the bar is red with alpha 150 + 100 * sin
            // of the blink phase, which ranges from 50 to 250.
            Color c;
            if (perc >= 1f)
                c = new Color(0, 255, 0);
            else if (perc >= 0.75f)
                c = new Color(20, 230, 0);
            else if (perc >= 0.5f)
                c = new Color(240, 240, 0);
            else if (perc > 0.25f)
                c = new Color(255, 100, 0);
            else c = new Color(255, 0, 0, (int)(150f + 100f * Utils.Sin(_hpBlink)));

            // A damaged bar first draws the whole frame at half colour as its empty track.
            if (perc < 1f)
                _triangleBatchTextured.DrawRect(pos, pos + _size, c * 0.5f, _atlas.Texture, pos1, pos2);
            // The lit part is cut to perc in both size and UV. With a 40-wide frame at 0.6, it is
            // 24 wide and samples the first 60% of the frame's U range.
            _triangleBatchTextured.DrawRect(pos, pos + new Vector2(_size.X * perc, _size.Y), c, _atlas.Texture, pos1, new Vector2(pos1.X + (pos2.X - pos1.X) * perc, pos2.Y));
        }

        private void DrawShipHUD()
        {
            Vector2 pos1, pos2;
            Vector2 pos = _position;
            float perc;
            int frame;
            Color c = Color.White;
            // Any remaining shield replaces the health bar, using frames 4 and 5 instead of 0 and
            // 1; only the health bar blinks below a quarter.
            if (_myHero.Shield > 0f)
            {
                perc = _myHero.ShieldPercent;
                if (perc < 1f)
                    frame = 4;
                else frame = 5;
            }
            else
            {
                perc = _myHero.MyObject.HPPercent;
                if (perc < 1f)
                    frame = 0;
                else frame = 1;
                if (perc < 0.25f)
                    c = new Color(1f, 1f, 1f, 0.5f + 0.5f * Utils.Sin(_hpBlink));
            }

            _atlas.GetFrameUV(frame, out pos1, out pos2);

            if (perc < 1f)
                _triangleBatchTextured.DrawRect(pos, pos + _size, c * 0.5f, _atlas.Texture, pos1, pos2);
            _triangleBatchTextured.DrawRect(pos, pos + new Vector2(_size.X * perc, _size.Y), c, _atlas.Texture, pos1, new Vector2(pos1.X + (pos2.X - pos1.X) * perc, pos2.Y));

            if (_drawManaPercent < 1f)
                _atlas.GetFrameUV(2, out pos1, out pos2);
            else _atlas.GetFrameUV(3, out pos1, out pos2);

            // The mana bar sits one unit below the top bar, uses frames 2 and 3, and has a
            // background with alpha fixed at 100.
            pos.Y += _size.Y + 1;
            c = Color.White;
            if (_drawManaPercent < 1f)
                _triangleBatchTextured.DrawRect(pos, pos + _size, new Color(c * 0.5f, 100), _atlas.Texture, pos1, pos2);
            _triangleBatchTextured.DrawRect(pos, pos + new Vector2(_size.X * _drawManaPercent, _size.Y), c, _atlas.Texture, pos1, new Vector2(pos1.X + (pos2.X - pos1.X) * _drawManaPercent, pos2.Y));
        }

        private void DrawBombs()
        {
            // Bomb icons are drawn only while the hero has fewer than its maximum bomb count.
            if (_myHero.CurrentBombCount < _myHero.MaxBombCount)
            {
                GameCore.EffectLight.SetLightFactor(0f, 0f, 0f);
                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, GameCore.EffectLight.MyEffect, _myHero.MyObject.MyCamera.WorldMatrixMainLayer);
                // The row starts half its length left of the hero, at 5 units per icon. With 4
                // bombs, the icons sit at -10, -5, 0 and 5, offset 45 on Y.
                Transformation trans = Transformation.CreateByPosition(_myHero.MyObject.WorldPosition + new Vector2(-_myHero.MaxBombCount / 2f * 5f, 45f));
                for (int i = 0; i < _myHero.MaxBombCount; i++)
                {
                    // The first CurrentBombCount icons use the lit frame 6 drawn additively, and
                    // the rest use the empty frame 7. With 2 of 4 bombs, icons 0 and 1 are lit.
                    if (i <= _myHero.CurrentBombCount - 1f)
                        _atlas.DrawFrame(_spriteBatch, 6, Color.White, trans, BlendModeEnum.Additive);
                    else _atlas.DrawFrame(_spriteBatch, 7, Color.White, trans, BlendModeEnum.Normal);
                    trans.Position.X += 5;
                }
                _spriteBatch.End();
            }
        }

        public void DrawColisoid()
        {
            _triangleBatchTextured.Begin(BlendState.Additive, _myHero.MyObject.MyCamera.WorldMatrixMainLayer);
            Transformation trans = Transformation.CreateByPosition(_myHero.MyObject.WorldPosition);
            trans.Rotation = _myHero.MyObject.Rotation;
            trans.Scale = _myHero.MyObject.Scale;
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, GameCore.EffectLight.MyEffect, _myHero.MyObject.MyCamera.WorldMatrixMainLayer);
            _colisoidAtlas.DrawFrame(_spriteBatch, _myHero.PlayerNumber, Color.White, trans, BlendModeEnum.Additive);
            _spriteBatch.End();
        }

        public void Draw()
        {
            _triangleBatchTextured.Begin(BlendState.Additive, _myHero.MyObject.MyCamera.WorldMatrixMainLayer);
            if (_myHero.IsJetPackActive)
                DrawJetPackHUD();
            if (!_myHero.IsDestroyed)
                DrawShipHUD();
            _triangleBatchTextured.End();
            // Bombs are drawn after End because they use the separate sprite batch, which has its
            // own Begin and End.
            if (!_myHero.IsDestroyed)
                DrawBombs();
        }
    }
}
