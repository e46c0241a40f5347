/*
 * A labelled option field for the shop menu: a 260 by 45 box with a caption to its left and a
 * summary of a list of value entries, which switches an activated state on and off when chosen.
 * Entries are added with AddValue or removed with ClearValues, and SetTextByValueList builds the
 * shown Text from them. Update handles mouse hover and the select or cancel keys, raising
 * OnActivate only when the box switches on. Draw renders the frame, the caption and a highlight
 * using the owning ShopMenu's atlases and font.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Menu
{
    /// <summary>
    /// One entry of a Combo: a number, a type that SetTextByValueList filters on, and the text it
    /// shows.
    /// </summary>
    public struct ComboValue
    {
        public int Value;

        public int Type;

        public string Text;

        public ComboValue(int value, int type, string text)
        {
            Value = value;
            Type = type;
            Text = text;
        }
    }

    public class Combo : ShopComponent
    {
        public const int WIDTH = 260;

        public const int HEIGHT = 45;

        public delegate void OnEventHandler(Combo slider);

        public List<ComboValue> ValueList;

        public string Text;

        public string Caption;

        public Vector2 CaptionScale = new Vector2(0.5f);

        public Vector2 CaptionOffset;

        public Color CaptionColor;

        public event OnEventHandler OnActivate;

        public Combo(ShopMenu shopMenu)
          : base(shopMenu)
        {
            CaptionColor = ShopMenu.FONT_COLOR_LABEL;
            // Places the caption 275 px left of and 10 px above the box's position.
            CaptionOffset = new Vector2(-275, -10);
            ValueList = new List<ComboValue>();
            SelectSoundId = "menu_button_select";
        }

        /// <summary>
        /// Joins the texts of entries whose Type equals type, or of every entry when type is
        /// negative, with ", " between them, stopping after four. With type -1 and entries A to E
        /// the result is "A, B, C, D"; with no match Text becomes empty.
        /// </summary>
        public void SetTextByValueList(int type)
        {
            string text = "";

            int it = 0;
            foreach (ComboValue val in ValueList)
            {
                if (type < 0 || val.Type == type)
                {
                    if (it > 0)
                    {
                        text += ", ";
                    }
                    text += val.Text;
                    it++;

                    // it counts appended texts, so the loop ends as soon as the fourth one has
                    // been added.
                    if (it > 3)
                    {
                        break;
                    }
                }
            }

            Text = text;
        }

        public void ClearValues()
        {
            ValueList.Clear();
        }

        public void AddValue(int value, int type, string text)
        {
            ValueList.Add(new ComboValue(value, type, text));
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            // With the mouse, selection follows hover over a rectangle centred on Position; 130
            // and 22.5 are half of WIDTH and HEIGHT.
            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
            {
                IsSelected = false;
                if (_shopMenu.Cursor.IsInRect(Position.X - 130, Position.Y - 22.5f, WIDTH, HEIGHT))
                {
                    IsSelected = true;
                }
            }

            if (IsSelected || IsActivated)
            {
                // Either key flips activation, so pressing again while activated switches it off;
                // OnActivate fires only on the switch to activated.
                if (_shopMenu.KeyPressed(ShopMenuKeys.Select, false) || _shopMenu.KeyPressed(ShopMenuKeys.CancelSelection, false))
                {
                    IsActivated = !IsActivated;
                    if (IsActivated)
                    {
                        if (OnActivate != null)
                        {
                            OnActivate(this);
                        }
                    }
                }
            }
        }

        public override void Draw()
        {
            _shopMenu.AtlasOptionsElement.DrawFrame(
                    _shopMenu.SpriteBatchLight, 0,
                  this.Color,
                  WorldTransformation,
                  BlendModeEnum.Normal);

            // The caption fades with the alpha of the component's own Color.
            float alpha = Color.A / 255f;

            Color color = new Color(CaptionColor, alpha);

            _shopMenu.FontDefault.Write(
                _shopMenu.SpriteBatchLight,
                 TextBundle.GetText(Caption) + ":",
                WorldPosition.X + CaptionOffset.X,
                WorldPosition.Y + CaptionOffset.Y,
                CaptionScale,
                color, SyreVel.TextAlign.Left, 0, 1f);

            if (IsSelected)
            {
                _shopMenu.AtlasSymbol.DrawFrame(
                    _shopMenu.SpriteBatchLight, 3,
                  this.Color,
                  WorldTransformation,
                  BlendModeEnum.Additive);
            }
        }
    }
}
