/*
 * Serves as the base for a Panel's child elements. Position is relative to the panel's top-left
 * corner, so ScreenPosition, ScreenX and ScreenY add Panel.Position, and Editor and the focus
 * helpers go through Panel. The constructor registers the component with its panel and Destroy
 * removes it. An optional SpriteRenderer, created only when an atlas is given, supplies the
 * default Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
	public class PanelComponent
	{
		public Vector2 Position;
		public int Width;
		public int Height;
		public Microsoft.Xna.Framework.Color BackgroundColor;
		public Microsoft.Xna.Framework.Color ForegroundColor;
		public object UserData;
		public bool Enabled;
		public bool IsFocusable;
		public string Tooltip;
		/// <summary>
		/// Cached by Update only while no drag is active, so IsMoved becomes true while a panel
		/// move or resize carries the component along.
		/// </summary>
		public Vector2 _oldScreenPosition;

		public Panel Panel;

		protected SpriteRenderer _spriteRenderer;

		public Vector2 ScreenPosition
		{
			get
			{
				return Panel.Position + Position;
			}
		}

		public Editor Editor
		{
			get
			{
				return Panel.Editor;
			}
		}

		public int AtlasFrameNumber
		{
			get
			{
				// Without an atlas the frame reads as 0 and writes are ignored.
				if (_spriteRenderer == null)
					return 0;

				return _spriteRenderer.Frame;
			}
			set 
			{
				if (_spriteRenderer != null)
				{
					_spriteRenderer.Frame = value;
				}
			}
		}

		public int ScreenX
		{
			get
			{
				// The cast truncates toward zero rather than rounding.
				return (int)(Panel.Position.X + Position.X);
			}
		}

		public int ScreenY
		{
			get
			{
				return (int)(Panel.Position.Y + Position.Y);
			}
		}

		public bool IsMoved
		{
			get
			{
				return _oldScreenPosition != ScreenPosition;
			}
		}

		public PanelComponent(SpriteAtlas atlas, Panel panel)
		{
			Panel = panel;
			// A null panel skips registration; ScreenPosition, Editor, focus and Draw all need
			// Panel assigned before use.
			if (Panel != null)
				Panel.AddComponent(this);

			if (atlas != null)
			{
				_spriteRenderer = new SpriteRenderer(atlas, null);
			}

			Position = new Vector2();
			Enabled = true;
			BackgroundColor = Microsoft.Xna.Framework.Color.White;
			ForegroundColor = Microsoft.Xna.Framework.Color.Black;
		}

		public void Destroy()
		{
			if (Panel != null)
			{
				Panel.RemoveComponent(this);
			}
		}

		public virtual void Update(float elapsedTime)
		{
			if (Editor.DragAction == DragAction.None)
				_oldScreenPosition = ScreenPosition;
		}

		public virtual void UpdateTop(float elapsedTime)
		{
		}

		public virtual void Draw()
		{
			if (_spriteRenderer != null)
			{
				// The translation places the sprite at ScreenPosition.
				Matrix matrix = Matrix.CreateTranslation(Panel.Position.X + Position.X, Panel.Position.Y + Position.Y, 0);
				_spriteRenderer.Draw(matrix, Panel.Editor.SpriteBatch, 1.0f, BlendModeEnum.Default);
			}
		}

		public virtual void DrawTop()
		{
		}

		public bool HasFocus
		{
			get
			{
				return Editor.FocusComponent == this;
			}
		}

		public virtual void SetFocus(bool bIgnoreFirstInput)
		{
			Editor.SetFocusComponent(this);
			Editor.SetPanelFocus(Panel);
		}

		public virtual void CancelFocus()
		{
		}
	}
}
