/*
 * A selectable option button for the shop menu with a label to its left and a value text inside a
 * frame whose width depends on Type. Update selects it from mouse hover. On the select or cancel
 * key it either marks the button activated or plays a confirm sound, depending on IsClickable, and
 * then raises OnClick. Draw picks atlas frames by Type and writes the label and the text scaled by
 * the global font scale.
 */
using System;
using SyreVel;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.JnG;

namespace SyreVel.Menu
{
    public class SwitchButton : ShopComponent
    {
        public const int HEIGHT = 42;

        public Vector2 LabelScale = ShopMenu.FONT_SCALE_BUTTON;

        public Vector2 TextScale = ShopMenu.FONT_SCALE_BUTTON;

        public Color TextColor = ShopMenu.FONT_COLOR_PARAM_VALUE;

        public TextAlign TextAlign = TextAlign.Center;

        public int PaddingLeft = 10;

        public bool IsSelectable = true;

        /// <summary>
        /// Small buttons are 160 wide and every other type is 244; the width also sets the mouse
        /// hit area and where left-aligned text starts.
        /// </summary>
        public int WIDTH
        {
            get
            {
                if (Type != ControlsButtonTypeEnum.Small)
                {
                    return 244;
                }

                return 160;
            }
        }

        public bool IsClickable;

        public GameInput.KeyTypeEnum KeyType;

        public string Text;

        public ControlsGroupEnum ControlsGroup;

        public ControlsButtonTypeEnum Type;

        public string Label;

        public Vector2 LabelOffset;

        public Color LabelColor;

        public delegate void OnEventHandler(SwitchButton btn);

        public event OnEventHandler OnClick;

        public SwitchButton(ShopMenu shopMenu)
          : base(shopMenu)
        {
            LabelColor = ShopMenu.FONT_COLOR_LABEL;
            LabelOffset = new Vector2(-185, -11);
            SelectSoundId = "menu_button_select";
        }


        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            // Hover is checked again each frame, selecting or unselecting by a rectangle centred
            // on WorldPosition; 21 is half of HEIGHT. Buttons that are not selectable keep
            // whatever selection they had.
            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse && IsSelectable)
            {
                if (_shopMenu.Cursor.IsInRect(WorldPosition.X - WIDTH / 2f, WorldPosition.Y - 21, WIDTH, HEIGHT))
                {
                    Select();
                }
                else
                {
                    Unselect();
                }
            }


            // A button that is not clickable becomes activated and stops reacting here until
            // IsActivated is cleared elsewhere; a clickable one stays unactivated and only plays
            // the set sound. OnClick runs in both cases.
            if (IsSelected && (!IsActivated))
            {
                if (_shopMenu.KeyPressed(ShopMenuKeys.Select, false) || _shopMenu.KeyPressed(ShopMenuKeys.CancelSelection, false))
                {
                    if (!IsClickable)
                    {
                        IsActivated = true;
                    }
                    else
                    {
                        GameCore.PlaySound("menu_option_set");
                    }

                    if (OnClick != null)
                    {
                        OnClick(this);
                    }
                }
            }

            if (IsSelected)
            {
                _shopMenu.CursorType = CursorTypeEnum.Select;
            }
        }

        public override void Draw()
        {
            // Frame 0 is the small frame and frame 1 the wide one; the selection overlay below
            // uses 8 and 7 in the same way.
            _shopMenu.AtlasOptionsElement.DrawFrame(
                _shopMenu.SpriteBatchLight,
              Type == ControlsButtonTypeEnum.Small ? 0 : 1,
              this.Color,
              WorldTransformation,
              BlendModeEnum.Normal);

            float alpha = Color.A / 255f;

            if (Label != null)
            {
                Color color = new Color(LabelColor, alpha);

                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, Label,
                WorldPosition.X + LabelOffset.X, WorldPosition.Y + LabelOffset.Y,
                (LabelScale * Options.FontScale),
                color, SyreVel.TextAlign.Left, 0, 1f);
            }
            if (IsSelected)
            {
                _shopMenu.AtlasSymbol.DrawFrame(
                    _shopMenu.SpriteBatchLight,
                     Type == ControlsButtonTypeEnum.Small ? 8 : 7,
                  this.Color,
                  WorldTransformation,
                  BlendModeEnum.Additive);
            }

            if (Text != null)
            {
                Color color = new Color(TextColor, alpha);

                // Any alignment other than Center falls back to left alignment, starting
                // PaddingLeft inside the frame's left edge. For a normal button WIDTH / 2 is 122,
                // so the text starts 112 px left of centre. Both branches raise the text by 20 px
                // per unit of scaled height.
                if (this.TextAlign == TextAlign.Center)
                {
                    _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, Text,
                        WorldPosition.X, WorldPosition.Y - 20 * TextScale.Y * Options.FontScale,
                        (TextScale * Options.FontScale),
                        new Color(TextColor, alpha), SyreVel.TextAlign.Center, 0, 1f);
                }
                else
                {
                    _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, Text,
                        WorldPosition.X - WIDTH / 2 + PaddingLeft, WorldPosition.Y - 20 * TextScale.Y * Options.FontScale,
                        (TextScale * Options.FontScale),
                        color, SyreVel.TextAlign.Left, 0, 1f);

                }
            }
        }
    }
}
