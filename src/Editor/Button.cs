/*
 * Implements a clickable editor button that reacts to hover, left, right and double clicks and an
 * optional keyboard shortcut, raising the matching event. Update decides from the cursor and mouse
 * state whether to highlight or click, then steps a shared brightness factor toward its target. A
 * click dips the factor to 0.75 and brings it back to 1.0, hovering raises it to 1.25, and leaving
 * fades it back to 1.0. Draw uses that factor to tint the sprite background when a sprite renderer
 * exists, or draws a plain frame otherwise, then writes the label, icon and caption.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
    internal class Button
		: FieldComponent
	{
		public delegate void OnClickHandler(Button button);
		public delegate void OnRightClickHandler(Button button);

		public event OnClickHandler OnClick;
		public event OnClickHandler OnDoubleClick;
		public event OnRightClickHandler OnRightClick;
	   
        public string Caption;
		public SpriteAtlas IconAtlas;
		public int IconFrame;

		/// <summary>
		/// The shortcut fires only when this key is pressed with exactly this combination of
		/// modifier flags; Keys.None turns it off.
		/// </summary>
		public Keys ShortcutKey;
		public bool ShortCutControl;
		public bool ShortCutShift;
        public bool ShortCutAlt;

        /// <summary>
        /// When false, Click skips the dimming pulse.
        /// </summary>
        public bool HasClickEffect = true;
        public TextAlign CaptionAlign = TextAlign.Center;
        public bool IsEnabled = true;
        
        /// <summary>
        /// Brightness multiplier for the background sprite color: 1.0 is neutral, 0.75 is the
        /// bottom of a click pulse and 1.25 is the full hover highlight.
        /// </summary>
        float _colorFactor;
        /// <summary>
        /// -1 while dimming after a click, +1 while recovering to 1.0, 0 when idle; Update checks
        /// it before the highlight direction.
        /// </summary>
        int _clickDirection;
        /// <summary>
        /// +1 while hovered, -1 while fading down from a highlight, 0 otherwise.
        /// </summary>
        int _highliteDirection;
        const float _maxHigliteFactor = 1.25f;

        public Button(Panel panel)
            : this(null, panel)
		{            
		}

        /// <summary>
        /// The defaults give a 100 by 20 button with no label column.
        /// </summary>
        public Button(SpriteAtlas atlas, Panel panel)
            : base(atlas, panel)
		{
            _colorFactor = 1.0f;
            LabelWidth = 0;
            Width = 100;
            Height = 20;
            ValueColor = Color.White;
            ValueColorSelected = Color.Yellow;
            FrameColor = new Color(150, 150, 150, 200);
            BackgroundColor = new Color(50, 50, 50, 50);
        }

		/// <summary>
		/// Update also calls this for a matching shortcut, so mouse and keyboard activation share
		/// the same animation and event.
		/// </summary>
		public void Click()
		{	
            if (HasClickEffect)
            {
                _clickDirection = -1;
            }
            else
            {
                _clickDirection = 0;
            }
            // Hover is reset so that only the click pulse drives the factor until it ends.
            _highliteDirection = 0;

            if (OnClick != null)
                OnClick(this);
		}
     
        public override void Update(float elapsedTime)
		{
			// Hidden buttons neither animate nor respond to shortcuts.
			if (!IsVisible) return;

			base.Update(elapsedTime);

			// Hover handling needs the button to be enabled, the cursor inside its rectangle and
			// its panel to be the editor's selected panel.
			if (IsEnabled && Panel.Editor.Cursor.IsInRect(ScreenPosition, Width, Height) && Editor.SelectedPanel == Panel)
			{
				IsSelected = true;
				Editor.Cursor.Text = Tooltip;

				Editor.SelectedComponent = this;
				Editor.SelectedPanel = Panel;

				// Right is checked first, so pressing both buttons in one frame raises only
				// OnRightClick.
				if (GameInput.MousePressed(GameInput.MouseButton.Right))
				{
					if (OnRightClick != null)
                        OnRightClick(this);
				}
				else if (GameInput.MousePressed(GameInput.MouseButton.Left))
				{
                    // Marks the drag state so that this press counts as acting on a panel
                    // component.
                    Editor.DragAction = DragAction.OnPanelComponent;
					SetFocus(false);

					// A double click raises only OnDoubleClick, not OnClick.
					if (GameInput.DoubleClick)
					{
						if (OnDoubleClick != null)
                            OnDoubleClick(this);
					}
					else
					{
						Click();
					}
				}
                else
                {
                    _highliteDirection = 1;
                }
			}
            else if (_colorFactor > 1.0f)
            {
                _highliteDirection = -1;
            }
            else
            {
                _highliteDirection = 0;
            }

            // Click pulse at 7 per second: with elapsedTime 0.016 the factor goes 1.0, 0.888,
            // 0.776, then is clamped at 0.75 and turns back up.
            if (_clickDirection < 0)
            {
                _colorFactor -= 7.0f * elapsedTime;
                if (_colorFactor <= 0.75f)
                {
                    _colorFactor = 0.75f;
                    _clickDirection = 1;
                }
            }
            else if (_clickDirection > 0)
            {
                _colorFactor += 7.0f * elapsedTime;
                if (_colorFactor >= 1.0f)
                {
                    _colorFactor = 1.0f;
                    _clickDirection = 0;
                }
            }
            else if (_highliteDirection > 0)
            {
                // Hover rises at 5 per second, so it takes 0.05 s to go from 1.0 to 1.25, and then
                // holds there.
                _colorFactor += 5 * elapsedTime;
                if (_colorFactor >= _maxHigliteFactor)
                {
                    _colorFactor = _maxHigliteFactor;
                }
            }
            else if (_highliteDirection < 0)
            {
                // The fade-out falls at 6 per second and stops at 1.0.
                _colorFactor -= 6 * elapsedTime;
                if (_colorFactor <= 1.0f)
                {
                    _colorFactor = 1.0f;
                }
            }

            // Shortcuts are ignored while the keyboard is taken or the console is active; each
            // modifier must match exactly, so Ctrl+S does not fire a plain S shortcut.
            if (IsVisible && IsEnabled && Editor.IsKeyboardFree && !GameCore.Console.IsActive && ShortcutKey != Keys.None &&
                GameInput.SystemKeyPressed(ShortcutKey) && ShortCutControl == GameInput.ControlDown && 
                ShortCutShift == GameInput.ShiftDown && ShortCutAlt == GameInput.AltDown)
            {
                Click();   
            }
		}

        /// <summary>
        /// Draws the fallback background and raised frame, shifted right past the label column when
        /// the label is on the left, otherwise moved down below the label.
        /// </summary>
        void DrawFrame()
		{
            Vector2 screenPos = ScreenPosition;
			if (LabelPosition == LabelPosition.Left)
			{
                screenPos.X += LabelWidth;
			}
			else
			{
                screenPos.Y += LabelHeight + 1;
			}

            Vector2 screenPos2 = new Vector2(screenPos.X + Width - 1, screenPos.Y + Height - 1);

            Editor.TriangleBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
            // The background is inset by one pixel so that the frame lines stay visible over it.
            Editor.TriangleBatch.DrawRect(screenPos + Vector2.One, screenPos2, BackgroundColor);
            Editor.TriangleBatch.End();

            Editor.LineBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
            Editor.LineBatch.DrawRect(screenPos, Width, Height, FrameColor, RectangleFrameType.Raised);
            Editor.LineBatch.End();
		}

		public override void Draw()
		{
			if (!IsVisible) return;
            
            Color color = (IsSelected ? ValueColorSelected : ValueColor);
            if (!Enabled)
            {
                color *= 0.5f;
            }

            if (_spriteRenderer != null)
            {
                // Scaling tints the background by the hover/click factor, and alpha is then
                // restored so that only brightness changes.
                _spriteRenderer.Color = BackgroundColor * _colorFactor;
                _spriteRenderer.Color.A = BackgroundColor.A;
                if (!Enabled)
                {
                    _spriteRenderer.Color *= 0.5f;
                }
                base.Draw();
            }
            else
            {
                base.Draw();
                DrawFrame();
            }
			
			// Label
			if (LabelPosition == LabelPosition.Left)
			{
				Editor.Font.Write(Editor.SpriteBatch, Label, ScreenX, ScreenY, LabelColor, TextAlign.Left, 0);
			}
			else
			{
				// A label above the button wraps at the panel width minus a 10 pixel margin.
				Editor.Font.Write(Editor.SpriteBatch, Label, ScreenX, ScreenY, LabelColor, TextAlign.Left, Panel.Width - 10);
			}

			// Caption & Icon
            Vector2 pos = new Vector2(ScreenPosition.X + LabelWidth, ScreenPosition.Y + Height / 2 - 8f);
			
            // The caption anchor sits 8 pixels above the vertical center, past the label column;
            // centered captions are anchored at the middle of the button, others 4 pixels in from
            // its left edge.
            if (CaptionAlign == TextAlign.Center)
            {
                pos.X += Width / 2;
            }
            else
            {
                pos.X += 4;
            }

			if (IconAtlas != null)
			{
				// The icon is drawn 8 pixels below the caption anchor, which is the vertical
				// center of the button.
				IconAtlas.DrawFrame(Editor.SpriteBatch, IconFrame, Color.White, Transformation.CreateByPosition(pos.X, pos.Y + 8), BlendModeEnum.Normal);
			}

			if (Caption != null)
			{
				// The caption gets the button width minus 8 as its width limit.
				Editor.Font.Write(Panel.Editor.SpriteBatch, Caption, pos.X, pos.Y, color, CaptionAlign, Width - 8);
			}
		}

        /// <summary>
        /// Jumps straight to full highlight; if the cursor is not over the button, Update then
        /// fades it back to 1.0.
        /// </summary>
        public void SetHighlited()
        {
            _colorFactor = _maxHigliteFactor;
        }
    }
}
