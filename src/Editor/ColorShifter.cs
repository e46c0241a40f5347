/*
 * Shifts an RGB color by adding the same amount to all three channels, shown as a 16×16 editor
 * swatch. Each Update decides whether the cursor is over the swatch on the editor's selected panel
 * and, if so, makes it the editor's selected component. ParseInput then turns keys, the mouse
 * wheel and double clicks into a step. IncreaseValue and SetValue store the new color and raise
 * OnValueChanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
    public class ColorShifter : PanelComponent
    {
        public delegate void OnValueChangedHandler(ColorShifter shifter);
        public event OnValueChangedHandler OnValueChanged = null;

        public bool IsSelected;
        /// <summary>
        /// Current color. Assigning it directly does not raise OnValueChanged; only SetValue does.
        /// </summary>
        public Color Value;

        public ColorShifter(Panel panel) : base(null, panel)
        {
            Width = 16;
            Height = 16;
        }

        public override void Draw()
        {
            base.Draw();
            if (IsSelected)
                Editor.ComponentRenderer.Color = Color.Yellow;
            else
                Editor.ComponentRenderer.Color = Color.White;
            Editor.ComponentRenderer.Frame = 0;
            Editor.ComponentRenderer.Draw(Transformation.CreateByPosition(ScreenPosition), Editor.SpriteBatch,
                BlendModeEnum.Default);
        }
        private void ParseInput()
        {
            if (IsSelected)
            {
                // The second chain below runs independently of the first, so a Home/End press or
                // wheel movement replaces any step picked from +, −, PageUp or PageDown. Example:
                // PageUp with Control sets 50, and Home in the same frame then sets −1000.
                int delta = 0;
                if (GameInput.SystemKeyPressed(Keys.Add) || GameInput.SystemKeyPressed(Keys.OemPlus))
                    delta = 1;
                else if (Editor.KeyPressed(Keys.Subtract) || Editor.KeyPressed(Keys.OemMinus))
                    delta = -1;

                else if (GameInput.SystemKeyPressed(Keys.PageUp))
                {
                    if (GameInput.ControlDown)
                        delta = 50;
                    else
                        delta = 10;
                }
                else if (GameInput.SystemKeyPressed(Keys.PageDown))
                {
                    if (GameInput.ControlDown)
                        delta = -50;
                    else
                        delta = -10;
                }

                // ±1000 is beyond any channel range, so after clamping Home drives the color to
                // black and End drives it to white.
                if (GameInput.SystemKeyPressed(Keys.Home))
                    delta = -1000;
                else if (GameInput.SystemKeyPressed(Keys.End))
                    delta = +1000;

                else if (GameInput.GetMouseWheelDelta() > 0)
                {
                    if (GameInput.ShiftDown)
                        delta = 10;
                    else
                        delta = 1;
                }
                else if (GameInput.GetMouseWheelDelta() < 0)
                {
                    if (GameInput.ShiftDown)
                        delta = -10;
                    else
                        delta = -1;
                }
                // Any nonzero step clears the editor's focused component before the shift is
                // applied.
                if (delta != 0)
                {
                    Editor.FocusComponent = null;
                    IncreaseValue(delta);
                }

                if (GameInput.MousePressed(GameInput.MouseButton.Left))
                {
                    SetFocus(false);
                    // A double click toggles between black and white, judged by the red channel
                    // alone: (255,0,0) becomes black and (128,128,128) becomes white.
                    if (GameInput.DoubleClick)
                    {
                        if (Value.R == 255)
                            SetValue(new Color(0, 0, 0));
                        else
                            SetValue(new Color(255, 255, 255));
                    }
                }
            }
        }

        public override void Update(float elapsedTime)
        {
            IsSelected = false;
            // The swatch is selected only while the cursor is inside its 16×16 bounds and its
            // panel is the editor's selected panel; ParseInput acts only in that state.
            IsSelected = (Editor.Cursor.IsInRect(ScreenX, ScreenY, Width, Height)) &&
                         (Editor.SelectedPanel == Panel);

            if (IsSelected)
            {
                Editor.SelectedComponent = this;
                Editor.SelectedDragAction = DragAction.OnPanelComponent;
                Editor.Cursor.Text = "Shift color";
                GameInput.MousePressed(GameInput.MouseButton.Left);
            }
            ParseInput();
        }

        public void IncreaseValue(int delta)
        {
            // Color's int constructor clamps each channel to 0–255, so (250,10,0) with delta 10
            // gives (255,20,10).
            SetValue(new Color(Value.R + delta, Value.G + delta, Value.B + delta));
        }

        public void SetValue(Color color)
        {
            Value = color;
            if (OnValueChanged != null)
                OnValueChanged(this);
        }
    }
}
