/*
 * A panel button with a press animation and a mouse-hover highlight. Press moves to Pressing only
 * from Released but always raises OnClick, so every press notifies the panel. Update animates
 * _clickPercentage toward 1 or 0, tests the cursor against the sprite's frame rectangle, and fades
 * the highlight toward IsSelected. Draw darkens and shrinks the sprite by the press depth and
 * blends in the highlight atlas.
 */
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;


namespace SyreVel.Menu.Atarix
{
    public class AtarixButton : Transformation
    {
        public delegate void OnEventHandler(AtarixButton button);

        public enum AtarixButtonStateEnum
        {
            Released,
            Pressing,
            Pressed,
            Releasing
        }


        public AtarixButtonStateEnum State;
        public bool IsSelected;
        public bool IsUnderCursor;
        /// <summary>
        /// True as soon as a press starts, and still true until a release begins.
        /// </summary>
        public bool IsPressed => State == AtarixButtonStateEnum.Pressing || State == AtarixButtonStateEnum.Pressed;

        public int Frame;

        public event OnEventHandler OnClick;

        private Atarix _atarix;
        private ShopMenu _shopMenu;

        /// <summary>
        /// Press depth, from 0 to 1. At 1 the sprite draws at brightness 170 and scale 0.9.
        /// </summary>
        private float _clickPercentage;
        private float _highliteAlpha;

        /// <summary>
        /// Shared by every button. These stay null until InitStatic runs.
        /// </summary>
        private static SpriteAtlas _atlas;
        private static SpriteAtlas _atlasHighlight;


        /// <summary>
        /// With the panel as parent and ColorMode.ParentAlpha, the button's position is relative to
        /// the panel and its alpha follows the panel's fade.
        /// </summary>
        public AtarixButton(Atarix atarix, ShopMenu shopMenu)
        {
            _atarix = atarix;
            _shopMenu = shopMenu;

            ParentTransformation = atarix;
            ColorMode = ColorMode.ParentAlpha;
        }


        public static void InitStatic()
        {
            _atlas = GameCore.GetSpriteAtlas("atarix_button");
            _atlasHighlight = GameCore.GetSpriteAtlas("atarix_button_highlight");
        }


        public void Press()
        {
            if (State == AtarixButtonStateEnum.Released)
            {
                State = AtarixButtonStateEnum.Pressing;
                _clickPercentage = 0;
            }

            OnClick?.Invoke(this);
        }


        /// <summary>
        /// A release that arrives while still Pressing is ignored. The button then finishes
        /// pressing and stays Pressed until a later Release call.
        /// </summary>
        public void Release()
        {
            if (State == AtarixButtonStateEnum.Pressed)
            {
                State = AtarixButtonStateEnum.Releasing;
            }
        }


        public void Update(float elapsedTime)
        {
            ResetPrecalculations();

            switch (State)
            {
                case AtarixButtonStateEnum.Pressing:
                    // At 12 × elapsedTime per frame, a press or release animation finishes in
                    // about a twelfth of a second.
                    if (Utils.ChangeValueToTarget(ref _clickPercentage, 1, 12f * elapsedTime))
                    {
                        State = AtarixButtonStateEnum.Pressed;
                    }
                    break;


                case AtarixButtonStateEnum.Pressed:
                    _clickPercentage = 1;
                    break;


                case AtarixButtonStateEnum.Releasing:
                    if (Utils.ChangeValueToTarget(ref _clickPercentage, 0, 12f * elapsedTime))
                    {
                        State = AtarixButtonStateEnum.Released;
                    }
                    break;

                case AtarixButtonStateEnum.Released:
                    break;
            }

            Rectangle frameRect = _atlas.GetFrameRectangle(Frame);

            // The hit box is the frame size padded by 3 px on every side around WorldPosition, and
            // it ignores the press scale; for example, a 50 × 40 frame gives a 56 × 46 box. It
            // only counts while the current controller is the mouse.
            IsUnderCursor = _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse && _shopMenu.Cursor.IsInRect(
                this.WorldPosition.X - frameRect.Width / 2 - 3,
                this.WorldPosition.Y - frameRect.Height / 2 - 3,
                frameRect.Width + 6,
                frameRect.Height + 6
            );

            // The panel sets IsSelected after this Update, so the highlight reacts one frame late.
            Utils.ChangeValueToTarget(ref _highliteAlpha, IsSelected ? 1 : 0, 5f * elapsedTime);
        }


        public void Draw()
        {
            // For example, _clickPercentage 0.5 gives brightness 255 × (1 - 0.1667) = 212 and
            // scale 0.95.
            int brightness = (int)(255 * (1 - _clickPercentage / 3f));
            
            var color = new Color(brightness, brightness, brightness, Color.A);

            var transform = Transformation.CreateByPosition(this.WorldPosition);
            transform.Scale = new Vector2(1 - _clickPercentage / 10f);

            // The base sprite is skipped once the highlight is fully opaque, and the highlight is
            // skipped at 0. Between the two, both are drawn.
            if(_highliteAlpha < 1)
                _atlas.DrawFrame(_shopMenu.SpriteBatchLight, Frame, color, transform);

            if (_highliteAlpha > 0)
                _atlasHighlight.DrawFrame(_shopMenu.SpriteBatchLight, Frame, new Color(color, _highliteAlpha), transform);
        }
    }
}
