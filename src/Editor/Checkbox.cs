/*
 * A square toggle control for editor panels. Update reads the mouse only while the box's panel is
 * the editor's selected panel and the cursor is over the box. A left press flips IsChecked and
 * raises OnClick, a double click raises OnDoubleClick, and a right press raises OnRightClick. Draw
 * renders a lowered frame, plus an inset filled square when checked, coloured by the selection
 * state that Update set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Editor
{
    class Checkbox : FieldComponent
    {
        public delegate void OnClickHandler(Checkbox button);
        public event OnClickHandler OnClick;
        public event OnClickHandler OnDoubleClick;
        public delegate void OnRightClickHandler(Checkbox button);
        public event OnRightClickHandler OnRightClick;

        public bool IsChecked = true;

        public Checkbox(Panel panel) : this(null, panel) { }
        /// <summary>
        /// Sets up a 20x20 box with no label width. Because FrameColor starts transparent, Draw
        /// derives the frame colour from BackgroundColor instead.
        /// </summary>
        public Checkbox(SpriteAtlas atlas, Panel panel) : base(atlas, panel)
        {
            LabelWidth = 0;
            Width = 20;
            Height = 20;
            FrameColor = Color.Transparent;
            ForegroundColor = Color.LightBlue;
            ValueColor = Color.White;
            ValueColorSelected = Color.Yellow;
        }

        public override void Update(float elapsedTime)
        {
            if (!IsVisible)
                return;
            base.Update(elapsedTime);
            if (Editor.SelectedPanel == Panel && Panel.Editor.Cursor.IsInRect(ScreenPosition, Width, Height))
            {
                IsSelected = true;
                Editor.Cursor.Text = Tooltip ?? "Toggle check box";
                Editor.SelectedDragAction = DragAction.OnPanelComponent;
                // A right press raises OnRightClick and returns, so the left-press handling below
                // is skipped for that frame.
                if (GameInput.MousePressed(GameInput.MouseButton.Right))
                {
                    OnRightClick?.Invoke(this);
                    return;
                }
                if (GameInput.MousePressed(GameInput.MouseButton.Left))
                {

                    Editor.DragAction = DragAction.OnPanelComponent;
                    SetFocus(true);
                    // A press that counts as a double click raises OnDoubleClick and returns
                    // before the toggle, so that press leaves IsChecked unchanged.
                    if (GameInput.DoubleClick)
                    {
                        OnDoubleClick?.Invoke(this);
                        return;
                    }
                    IsChecked = !IsChecked;
                    OnClick?.Invoke(this);
                }
            }
        }

        public override void Draw()
        {
            if (!IsVisible)
                return;
            Vector2 pos = ScreenPosition;
            // A left-placed label shifts the box right by LabelWidth; any other placement puts the
            // box below the label with a 1-pixel gap.
            if (LabelPosition == LabelPosition.Left)
                pos.X += LabelWidth;
            else pos.Y += LabelHeight + 1;

            Editor.LineBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
            Editor.LineBatch.DrawRect(pos, Width, Height, FrameColor == Color.Transparent ? BackgroundColor * 1.5f : FrameColor, RectangleFrameType.Lowered);
            Editor.LineBatch.End();

            if (IsChecked)
            {
                Editor.TriangleBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
                Color c = IsSelected ? Color.Yellow : ForegroundColor;
                // The fill is inset 4 pixels on each side, so the default 20x20 box gets a 12x12
                // square from (4,4) to (16,16).
                Editor.TriangleBatch.DrawRect(pos + new Vector2(4), pos + new Vector2(Width - 4, Height - 4), c);
                Editor.TriangleBatch.End();
            }
        }


    }
}
