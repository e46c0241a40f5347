/*
 * Animates a short floating text message for the shop menu that drifts up, slows, fades and moves
 * its scale toward the shop's label scale, then flags itself destroyed. Its owner calls Update
 * each frame, draws it with the shop's default font, and can drop it once IsDestroyed is true.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Menu
{
    public class CursorMessage
    {
        public string Text;
        public Vector2 Position;
        public Color Color;
        public bool IsDestroyed;

        private float _lifeTime;
        private float _velocity;
        private ShopMenu _shopMenu;
        private Vector2 _scale;

        public CursorMessage(string text, Vector2 position, Color color, ShopMenu shopMenu)
        {
            Text = text;
            Position = position;
            Color = color;
            this._shopMenu = shopMenu;
            _lifeTime = 1.1f;
            // Upward speed in units per second, reduced by 160 per second, so it stops after about
            // 0.94 s.
            _velocity = 150;
            _scale = new Vector2(0.3f);
        }

        public void Update(float elapsedTime)
        {
            // Becomes true once the 1.1 s lifetime has run down to zero.
            IsDestroyed = Utils.ChangeValueToTarget(ref _lifeTime, 0, elapsedTime);
            Position.Y -= _velocity * elapsedTime;
            Utils.ChangeValueToTarget(ref _velocity, 0, 160 * elapsedTime);
            // Alpha stays full until 0.5 s of life remain, then fades: at 0.25 s left, 0.25 × 2 ×
            // 255 ≈ 127.
            Color.A = (byte)Utils.Clamp(_lifeTime * 2 * 255, 0, 255);
            Utils.ChangeValueToTarget(ref _scale, ShopMenu.FONT_SCALE_LABEL, 0.9f * elapsedTime);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            _shopMenu.FontDefault.Write(
                spriteBatch,
                Text,
                Position.X,
                Position.Y - (_shopMenu.FontDefault.BaseHeight / 2) * _scale.Y,
                _scale,
                Color,
                TextAlign.Center);
        }
    }
}
