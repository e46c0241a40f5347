/*
 * Implements an editor window that can be moved, resized and minimized, owns a list of
 * PanelComponent children, and draws a bevelled frame around them. On each frame, Update decides
 * whether the cursor hovers this panel and claims Editor.SelectedPanel, then handles Tab focus
 * cycling and border resizing. UpdateComponents updates the children, handles title-bar dragging
 * and toggles minimization on a title-bar double-click. Panels coordinate only through shared
 * Editor state: SelectedPanel, SelectedDragAction, DragAction, DraggedPanel, DragOffset and
 * DragCenter. A panel continues a move or resize only while DraggedPanel still refers to it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
	public class Panel : IEditorPanel
	{
		public Microsoft.Xna.Framework.Color FrameColor;
		public Microsoft.Xna.Framework.Color BackgroundColor;
		public Microsoft.Xna.Framework.Color TitleBarBackgroundColor;
		public Microsoft.Xna.Framework.Color TitleBarTextColor;
		/// <summary>
		/// Offset of the drop shadow in pixels; zero or less draws no shadow.
		/// </summary>
		public int ShadowSize = 5;

		public Vector2 Position;
		public int Width;
		public int Height;
		public int TitleBarHeight;
		public string TitleText;
		public bool IsEnabled = true;
		/// <summary>
		/// Like IsEnabled being false, this skips input, updates and drawing; ToggleEnabled flips
		/// only IsEnabled, not this flag.
		/// </summary>
		public bool IsOff;
		/// <summary>
		/// When set, UpdateComponents skips title-bar dragging; resizing depends on IsSizeable
		/// alone.
		/// </summary>
		public bool IsDocked;
		public bool IsSizeable;
		public bool IsMinimized;
		/// <summary>
		/// Recomputed by every Update: reset to false first, then set only when this panel claims
		/// the hover and the cursor lies within the top TitleBarHeight pixels.
		/// </summary>
		public bool IsCursorOnTitleBar;
		public static Microsoft.Xna.Framework.Color ShadowColor = new Microsoft.Xna.Framework.Color(0, 0, 0, 75);

		/// <summary>
		/// Lower bounds applied at the end of every UpdateResize call and inside the top and left
		/// resize arithmetic.
		/// </summary>
		public int MinWidth = 100;
		public int MinHeight = 20;

		public Editor Editor;
		/// <summary>
		/// The title bar fill stops this many pixels short of the right edge, leaving room for the
		/// two right-hand bevel lines at Width - 1 and Width - 2.
		/// </summary>
		private const float _borderWidth = 2;
		protected bool _cursorOver;
		/// <summary>
		/// Kept in insertion order, which is the update order, the draw order and the Tab order
		/// among focusable children.
		/// </summary>
		protected List<PanelComponent> _componentList;

		public Panel(Editor editor, int x, int y, int width, int height)
		{
			Editor = editor;

			Position = new Vector2(x, y);

			Width = width;
			Height = height;

			_componentList = new List<PanelComponent>();
		}

		/// <summary>
		/// Empty here; overrides build their child components.
		/// </summary>
		public virtual void Init()
		{
		}

		/// <summary>
		/// Moves focus by direction among this panel's focusable components and wraps at both ends.
		/// It does nothing unless the focused component is one of them. Example with three
		/// focusable children: focus at index 2 with +1 gives 3, which is out of range, so focus
		/// goes to 0; index 0 with -1 gives -1, so focus goes to 2. Any step past an end lands on
		/// the first or last component rather than wrapping by modulo.
		/// </summary>
		public void ChangeTab(int direction)
		{
			var focusableComponents = _componentList.FindAll(o => o.IsFocusable);
			if (focusableComponents.Contains(Editor.FocusComponent))
			{
				var oldIndex = focusableComponents.IndexOf(Editor.FocusComponent);
				var newIndex = oldIndex + direction;
				if (newIndex < 0 || newIndex >= focusableComponents.Count)
				{
					if (direction > 0)
						newIndex = 0;
					else
						newIndex = focusableComponents.Count - 1;
				}

				focusableComponents[newIndex].SetFocus(true);
			}
		}

		public virtual void ParseInput()
		{
			if (IsEnabled == false || IsOff)
				return;

			// Tab and Shift+Tab cycle focus only while some component already has focus.
			if (Editor.FocusComponent != null)
			{
				if (GameInput.SystemKeyPressed(Microsoft.Xna.Framework.Input.Keys.Tab))
				{
					if (GameInput.ShiftDown)
						ChangeTab(-1);
					else
						ChangeTab(1);
				}
			}
		}

		public void ToggleEnabled()
		{
			IsEnabled = !IsEnabled;
		}

		/// <summary>
		/// Per-frame child update plus window moving and minimizing. A minimized panel skips its
		/// children but can still be dragged and restored.
		/// </summary>
		public void UpdateComponents(float elapsedTime)
		{
			if (IsEnabled == false || IsOff)
				return;

			if (IsMinimized == false)
			{
				// Every child's UpdateTop runs before any child's Update, so each pass sees the
				// whole list already handled by the previous one.
				foreach (PanelComponent component in _componentList)
				{
					component.UpdateTop(elapsedTime);
				}

				foreach (PanelComponent component in _componentList)
				{
					component.Update(elapsedTime);
				}
			}

			if (IsDocked == false)
			{
				UpdateDragMove(elapsedTime);
			}

			// Relies on IsCursorOnTitleBar as set by the latest Update; a double-click on the
			// title bar toggles minimization.
			if (IsCursorOnTitleBar && GameInput.MousePressed(GameInput.MouseButton.Left) && GameInput.DoubleClick)
			{
				IsMinimized = !IsMinimized;
			}
		}

		public virtual void Update(float elapsedTime)
		{
			// Cleared before the enabled check, so a disabled panel never reports a hovered title
			// bar.
			IsCursorOnTitleBar = false;
			if (IsEnabled == false || IsOff)
				return;

			// The hit height matches what Draw renders: a minimized panel is only its title bar
			// plus 3 pixels, e.g. TitleBarHeight 18 gives 21. The height is never below 10.
			var height = Math.Max(10, IsMinimized ? TitleBarHeight + 3 : Height);
			// Hover is evaluated only when no component is selected or the selected one belongs to
			// this panel.
			if (Editor.SelectedComponent == null || Editor.SelectedComponent.Panel == this)
			{
				// While SelectedDragAction is None and no panel is selected, the first panel that
				// finds the cursor inside claims SelectedPanel and sets OnPanel. Any panel checked
				// after that sees the state taken and stays un-hovered.
				if (Editor.SelectedDragAction == DragAction.None && Editor.SelectedPanel == null && Editor.Cursor.IsInRect(Position, Width, height))
				{
					_cursorOver = true;
					Editor.SelectedDragAction = DragAction.OnPanel;
					if (Editor.SelectedPanel == null)
						Editor.SelectedPanel = this;
					if (Editor.Cursor.IsInRect(Position, Width, TitleBarHeight))
					{
						IsCursorOnTitleBar = true;
					}
				}
				else
				{
					_cursorOver = false;
				}
			}
			else
			{
				_cursorOver = false;
			}

			if (IsMinimized == false)
				ParseInput();

			if (IsSizeable && !IsMinimized)
			{
				UpdateResize(elapsedTime);
			}

			// The dragged panel keeps SelectedPanel even when the cursor runs ahead of its edges.
			if (Editor.DraggedPanel == this)
				Editor.SelectedPanel = this;
		}

		/// <summary>
		/// Works in two phases. While no drag is active, hovering within 4 pixels of an edge of the
		/// selected panel shows a resize cursor, and a left press starts the resize. After that,
		/// while this panel is DraggedPanel, the matching edge follows the cursor. Top and left
		/// resizes move Position so the opposite edge stays fixed at DragCenter; bottom and right
		/// resizes change only Height or Width.
		/// </summary>
		public void UpdateResize(float elapsedTime)
		{
			if (Editor.DragAction == DragAction.None)
			{
				if (Editor.SelectedDragAction == DragAction.None || Editor.SelectedDragAction == DragAction.OnPanel)
				{
					if (Editor.SelectedPanel == this)
					{
						// An 8-pixel band centred on the top edge. A top or bottom hit still lets
						// the left and right checks below run, so at a corner the horizontal
						// action is set last and wins.
						if (Editor.Cursor.IsInRect(Position.X, Position.Y - 4, Width, 8))
						{
							// Top border
							Editor.SelectedDragAction = DragAction.PanelResizeTop;
							Editor.Cursor.SetType(CursorType.ResizeVertical);
							Editor.Cursor.Text = "Resize panel";
							Editor.SelectedPanel = this;

							if (GameInput.MousePressed(GameInput.MouseButton.Left))
							{
								Editor.DraggedPanel = this;
								Editor.SetFocusComponent(null);
								Editor.DragAction = DragAction.PanelResizeTop;
								// DragOffset is the grab point relative to the top-left corner;
								// DragCenter is the bottom edge, which stays put.
								Editor.DragOffset = Editor.Cursor.Position - Position;
								Editor.DragCenter = Position + new Vector2(0, Height);
							}
						}
						else if (Editor.Cursor.IsInRect(Position.X, Position.Y - 4 + Height, Width, 8))
						{
							// Bottom border
							Editor.SelectedDragAction = DragAction.PanelResizeTop;
							Editor.Cursor.SetType(CursorType.ResizeVertical);
							Editor.Cursor.Text = "Resize panel";
							Editor.SelectedPanel = this;

							if (GameInput.MousePressed(GameInput.MouseButton.Left))
							{
								Editor.DraggedPanel = this;
								Editor.SetFocusComponent(null);
								Editor.DragAction = DragAction.PanelResizeBottom;
								// The offset is measured from the bottom edge, so Height follows
								// the cursor without jumping to the grab point.
								Editor.DragOffset = Editor.Cursor.Position - Position - new Vector2(0, Height);
							}
						}

						if (Editor.Cursor.IsInRect(Position.X - 4, Position.Y, 8, Height))
						{
							// Left border
							Editor.SelectedDragAction = DragAction.PanelResizeLeft;
							Editor.Cursor.SetType(CursorType.ResizeVertical);
							// Rotating the vertical resize cursor by a quarter turn makes it
							// horizontal.
							Editor.Cursor.Rotation += MathHelper.PiOver2;
							Editor.Cursor.Text = "Resize panel";
							Editor.SelectedPanel = this;

							if (GameInput.MousePressed(GameInput.MouseButton.Left))
							{
								Editor.DraggedPanel = this;
								Editor.SetFocusComponent(null);
								Editor.DragAction = DragAction.PanelResizeLeft;
								Editor.DragOffset = Editor.Cursor.Position - Position;
								// Anchors the right edge for a left-edge resize.
								Editor.DragCenter = Position + new Vector2(Width, Height);
							}
						}
						else if (Editor.Cursor.IsInRect(Position.X + Width - 4, Position.Y, 8, Height))
						{
							// Right border
							Editor.SelectedDragAction = DragAction.PanelResizeRight;
							Editor.Cursor.Rotation += MathHelper.PiOver2;
							Editor.Cursor.SetType(CursorType.ResizeVertical);
							Editor.Cursor.Text = "Resize panel";
							Editor.SelectedPanel = this;

							if (GameInput.MousePressed(GameInput.MouseButton.Left))
							{
								Editor.DraggedPanel = this;
								Editor.SetFocusComponent(null);
								Editor.DragAction = DragAction.PanelResizeRight;
								Editor.DragOffset = Editor.Cursor.Position - Position - new Vector2(Width, Height);
							}
						}
					}
				}
			}

			if (Editor.DraggedPanel == this)
			{
				if (Editor.DragAction == DragAction.PanelResizeLeft ||
					Editor.DragAction == DragAction.PanelResizeRight ||
					Editor.DragAction == DragAction.PanelResizeTop ||
					Editor.DragAction == DragAction.PanelResizeBottom)
				{
					Editor.Cursor.Text = "Resize panel";

					if (Editor.DragAction == DragAction.PanelResizeTop)
					{
						Editor.Cursor.SetType(CursorType.ResizeVertical);
						// At MinHeight, the top edge moves only once the cursor would pull it
						// above the current top, so dragging down past the limit neither shrinks
						// nor shifts the panel. Example: top 100, height 200, grabbed at Y 102
						// (offset 2, DragCenter.Y 300). With the cursor at 82, Height becomes 300
						// - 82 - 2 = 216 and the new top is 84.
						if (Height > MinHeight || Editor.Cursor.Position.Y - Editor.DragOffset.Y < Position.Y)
						{
							Height = Math.Max(MinHeight, (int)(Editor.DragCenter.Y - Editor.Cursor.Position.Y - Editor.DragOffset.Y));
							Position.Y = Editor.DragCenter.Y - Height;

							CheckOutOfScreen();
						}
					}
					else if (Editor.DragAction == DragAction.PanelResizeBottom)
					{
						Editor.Cursor.SetType(CursorType.ResizeVertical);
						Height = (int)(Editor.Cursor.Position.Y - Position.Y - Editor.DragOffset.Y);
					}
					else if (Editor.DragAction == DragAction.PanelResizeLeft)
					{
						Editor.Cursor.SetType(CursorType.ResizeVertical);
						Editor.Cursor.Rotation = MathHelper.PiOver2;
						// Same scheme horizontally, with DragCenter.X as the fixed right edge.
						if (Width > MinWidth || Editor.Cursor.Position.X - Editor.DragOffset.X < Position.X)
						{
							Width = Math.Max(MinWidth, (int)(Editor.DragCenter.X - Editor.Cursor.Position.X - Editor.DragOffset.X));
							Position.X = Editor.DragCenter.X - Width;

							CheckOutOfScreen();
						}
					}
					else if (Editor.DragAction == DragAction.PanelResizeRight)
					{
						Editor.Cursor.SetType(CursorType.ResizeVertical);
						Editor.Cursor.Rotation = MathHelper.PiOver2;
						Width = (int)(Editor.Cursor.Position.X - Position.X - Editor.DragOffset.X);
					}
				}
			}

			// Bottom and right resizes can drive these below the minimum, even negative; this
			// clamp restores the lower bounds on every call.
			Width = Math.Max(MinWidth, Width);
			Height = Math.Max(MinHeight, Height);
		}

		/// <summary>
		/// Starts a move when this is the selected panel, no component is selected and no drag is
		/// active, then keeps the panel under the cursor.
		/// </summary>
		public void UpdateDragMove(float elapsedTime)
		{
			if (Editor.SelectedPanel == this && Editor.SelectedComponent == null && Editor.DragAction == DragAction.None)
			{
				if (Editor.IsDragAvailable || Editor.SelectedDragAction == DragAction.OnPanel)
				{
					if (Editor.DragAction != DragAction.OnPanelComponent)
					{

						Editor.Cursor.Text = "Move panel";
						Editor.SelectedDragAction = DragAction.MovePanel;

						if (GameInput.MousePressed(GameInput.MouseButton.Left))
						{
							// The offset is panel minus cursor, the opposite sign to the resize
							// offsets, so adding it back to the cursor keeps the grab point fixed.
							// Example: panel at (300,200) grabbed at (310,205) gives (-10,-5); a
							// cursor at (400,250) then places the panel at (390,245).
							Editor.DragOffset = Position - Editor.Cursor.Position;
							Editor.DragAction = DragAction.MovePanel;
							Editor.DraggedPanel = this;
							Editor.SetFocusComponent(null);
						}
					}
				}
			}

			if (Editor.DraggedPanel == this && Editor.DragAction == DragAction.MovePanel)
			{
				Position = Editor.Cursor.Position + Editor.DragOffset;
				CheckOutOfScreen();
			}
		}

		/// <summary>
		/// Keeps at least 20 pixels of the panel inside the main viewport. Example: a 200-wide
		/// panel in a 1280-wide viewport keeps Position.X between -180 and 1260. Nothing is clamped
		/// until the viewport is initialized.
		/// </summary>
		public void CheckOutOfScreen()
		{
			if (GameCore.IsMainViewPortInitialized)
			{
				Position = Utils.Clamp(Position, new Vector2(20 - Width, 20 - Height), new Vector2(GameCore.MainViewPort.Width - 20, GameCore.MainViewPort.Height - 20));
			}
		}

		/// <summary>
		/// Opens the sprite, line and triangle batches; DrawEnd closes them in reverse order, so
		/// every call must be paired.
		/// </summary>
		public void DrawBegin()
		{
			Editor.SpriteDrawBegin();
			Editor.LineBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
			Editor.TriangleBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
		}

		public void DrawEnd()
		{
			Editor.TriangleBatch.End();
			Editor.LineBatch.End();
			Editor.SpriteDrawEnd();
		}

		public virtual void Draw()
		{
			if (IsEnabled == false || IsOff)
				return;

			DrawBegin();

			var height = Math.Max(10, IsMinimized ? TitleBarHeight + 3 : Height);

			// Draw shadow
			if (ShadowSize > 0)
			{
				// The shadow is two strips offset by ShadowSize: one down the right side, starting
				// ShadowSize below the top, and one along the bottom, starting ShadowSize right of
				// the left edge.
				Editor.TriangleBatch.DrawRect(new Vector2(Position.X + Width, Position.Y + ShadowSize), new Vector2(Position.X + Width + ShadowSize, Position.Y + height + ShadowSize), ShadowColor);
				Editor.TriangleBatch.DrawRect(new Vector2(Position.X + ShadowSize, Position.Y + height), new Vector2(Position.X + Width, Position.Y + height + ShadowSize), ShadowColor);
			}

			// Draw title bar
			if (TitleBarHeight > 0)
			{
				Editor.TriangleBatch.DrawRect(Position, new Vector2(Position.X + Width - _borderWidth, Position.Y + TitleBarHeight), TitleBarBackgroundColor);
				// Title text is inset 4 by 3 pixels and limited to a width of Width - 4.
				Editor.Font.Write(Editor.SpriteBatch, TitleText, Position.X + 4, Position.Y + 3, TitleBarTextColor, TextAlign.Left, Width - 4);
			}

			// The body fill starts below the title bar; when minimized it is only 3 pixels tall.
			Editor.TriangleBatch.DrawRect(new Vector2(Position.X, Position.Y + TitleBarHeight), new Vector2(Position.X + Width, Position.Y + height), BackgroundColor);

			// Draw border
			// Top line
			Editor.LineBatch.DrawLine(Position.X + 0, Position.Y + 0, Position.X + Width - 1, Position.Y, BackgroundColor * 1.5f);
			// This forms a two-pixel bevel: top and left lines use BackgroundColor scaled by 1.5
			// and 1.25, bottom and right lines by 0.5 and 0.75, so the frame looks raised.
			Editor.LineBatch.DrawLine(Position.X + 1, Position.Y + 1, Position.X + Width - 2, Position.Y + 1, BackgroundColor * 1.25f);
			// Left line
			Editor.LineBatch.DrawLine(Position.X + 0, Position.Y + 1, Position.X + 0, Position.Y + height - 1, BackgroundColor * 1.5f);
			Editor.LineBatch.DrawLine(Position.X + 1, Position.Y + 2, Position.X + 1, Position.Y + height - 2, BackgroundColor * 1.25f);
			// Bottom line
			Editor.LineBatch.DrawLine(Position.X + 0, Position.Y + height - 1, Position.X + Width - 1, Position.Y + height - 1, Utils.MultiplyColor(BackgroundColor, 0.5f));
			Editor.LineBatch.DrawLine(Position.X + 1, Position.Y + height - 2, Position.X + Width - 2, Position.Y + height - 2, Utils.MultiplyColor(BackgroundColor, 0.75f));
			// Right line
			Editor.LineBatch.DrawLine(Position.X + Width - 1, Position.Y + 0, Position.X + Width - 1, Position.Y + height - 0, Utils.MultiplyColor(BackgroundColor, 0.5f));
			Editor.LineBatch.DrawLine(Position.X + Width - 2, Position.Y + 1, Position.X + Width - 2, Position.Y + height - 1, Utils.MultiplyColor(BackgroundColor, 0.75f));

			if (IsMinimized == false)
			{
				// Every component's Draw runs before any DrawTop, so top layers overlay the base
				// drawing of all components.
				foreach (PanelComponent component in _componentList)
				{
					component.Draw();
				}
				foreach (PanelComponent component in _componentList)
				{
					component.DrawTop();
				}
			}

			DrawEnd();
		}

		public void AddComponent(PanelComponent component)
		{
			// Duplicates are not rejected; a component added twice is updated and drawn twice.
			_componentList.Add(component);
		}

		public void RemoveComponent(PanelComponent component)
		{
			// List.Remove drops only the first occurrence and ignores components that are not in
			// the list.
			_componentList.Remove(component);
		}

		public void RemoveAllComponents()
		{
			_componentList.Clear();
		}
	}
}
