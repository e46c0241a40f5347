/*
 * Base for labeled editor fields, holding label layout, colors, focus and selection flags and an
 * optional bound data object. It resets IsSelected after each base update, so subclasses recompute
 * hover every frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Editor
{
    public class FieldComponent : PanelComponent
    {
        public string Label;
        public LabelPosition LabelPosition;
        public int LabelWidth;
        public int LabelHeight;
        public Color LabelColor;
        public Color ValueColor;
        public Color ValueColorSelected;

        public bool IsSelected;

        public object BindedData;

        private Color _frameColor;
        public Color FrameColor
        {
            get
            {
                // While the field still holds Color.Transparent, the frame color is derived from
                // the panel background. Channels are scaled by 1.5 with clamping, so (40,40,80)
                // gives (60,60,120), and alpha is forced to 200.
                if (_frameColor == Color.Transparent)
                {
                    var result = Panel.BackgroundColor * 1.5f;
                    result.A = 200;
                    return result;
                }
                else
                    return _frameColor;
            }
            set { _frameColor = value; }
        }

        public bool IsVisible = true;

        public FieldComponent(SpriteAtlas atlas, Panel panel): base(atlas, panel)
        {
            LabelColor = Color.White;
            ValueColor = Color.LightSteelBlue;
            ValueColorSelected = Color.Yellow;
            LabelWidth = 50;
            IsFocusable = true;
        }

        public FieldComponent(Panel panel) : this(null, panel)
        {
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            IsSelected = false;
        }
    }
}
