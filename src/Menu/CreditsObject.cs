/*
 * Draws one string centred on the object's position with the given bitmap font, scaled by Scale
 * times the global font scale and faded by the Color alpha; a null string draws nothing.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using SyreVel.Font.BMFont;

namespace SyreVel.Menu
{
    public class CreditsObject : GameObject
    {
        private string _text;

        private BMFont _font;

        public CreditsObject(BMFont font, string text)
        {
            _font = font;
            _text = text;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (_text != null)
            {
                _font.Write(spriteBatch, _text,
                  Position.X, Position.Y,
                  Scale * Options.FontScale,
                  null,
                  SyreVel.TextAlign.Center, 0, Color.A / 255f);
            }
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
        }
    }
}
