/*
 * Tracks the editor mouse cursor as a transformation whose position is copied from the mouse in
 * each Update. It draws the cursor sprite with an optional tooltip and answers hit tests. The
 * rectangle and circle tests use screen coordinates, while the layer helpers convert the screen
 * position through the current level's camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Editor
{
    public class Cursor : Transformation
    {
		/// <summary>
		/// Tooltip drawn next to the cursor when it is not null; components such as buttons set it
		/// while they are hovered.
		/// </summary>
		public string Text;
		public Color TextColor;

		SpriteRenderer _spriteRenderer;
        public Editor Editor;

        public Cursor(Editor editor)
            : base()
		{
			SpriteAtlas atlas = GameCore.GetSpriteAtlas("editor_cursor", false);
            _spriteRenderer = new SpriteRenderer(atlas, null);

            Editor = editor;
            Position = new Vector2(0, 0);
			TextColor = Color.White;
		}

		/// <summary>
		/// Picks the atlas frame for the cursor shape; a type not listed leaves the current frame
		/// unchanged.
		/// </summary>
		public void SetType(CursorType type)
		{
			switch (type)
			{
				case CursorType.Arrow:
					_spriteRenderer.Frame = 0;
					break;
				
				case CursorType.ResizeVertical:
					_spriteRenderer.Frame = 1;
					break;
                 
                case CursorType.Hand:
                    _spriteRenderer.Frame = 2;
                    break;
			}
		}

        /// <summary>
        /// Hit tests read Position, so they follow the mouse only after this has run in the frame.
        /// </summary>
        public void Update(float elapsedTime)
        {
            Position.X = GameInput.MouseX;
            Position.Y = GameInput.MouseY;

            _spriteRenderer.Update(elapsedTime);
        }

		public void Draw()
        {
			if (Text != null)
			{
                int posY;
                // The tooltip goes 30 pixels below the cursor, or 20 above it when the cursor is
                // within 50 pixels of the viewport bottom.
                if (Position.Y < GameCore.GraphicsDeviceStatic.Viewport.Height - 50)
                {
				    posY = (int)Position.Y + 30;
                }
                else
                {
                    posY = (int)Position.Y - 20;
                }
                
                int posX = (int)Position.X + 20;
                int width = Editor.Font.GetTextWidth(Text);

                // If the text would run past the main viewport's right edge, it is right-aligned
                // against that edge instead of starting 20 pixels right of the cursor; in both
                // cases a translucent box 20 pixels tall, with 3 pixels of padding on the left,
                // goes behind it.
                if (Editor.Font.GetTextWidth(Text) + posX > GameCore.MainViewPort.Bounds.Right)
                {
                    Editor.TriangleBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
                    Editor.TriangleBatch.DrawRect(GameCore.MainViewPort.Bounds.Right - width - 3, posY-1, width + 4, 20, new Color(0, 0, 0, 120));
                    Editor.TriangleBatch.End();
                    Editor.Font.Write(Editor.SpriteBatch, Text, GameCore.MainViewPort.Bounds.Right, posY, TextColor, TextAlign.Right, 0);
                }
                else
                {
                    Editor.TriangleBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
                    Editor.TriangleBatch.DrawRect(posX - 3, posY-1, width + 4, 20, new Color(0, 0, 0, 100));
                    Editor.TriangleBatch.End();
                    Editor.Font.Write(Editor.SpriteBatch, Text, posX, posY, TextColor, TextAlign.Left, 0);
                }  
			}

            // The sprite takes the tint from the transformation's own Color.
            _spriteRenderer.Color = Color;
            _spriteRenderer.Draw(this, Editor.SpriteBatch, BlendModeEnum.Default);
        }

        public bool IsInCircle(Vector2 pos, int radius)
        {
            return Vector2.Distance(Position, pos) <= radius;
        }

		public bool IsInRect(Rectangle rect)
		{
			return IsInRect(rect.X, rect.Y, rect.Width, rect.Height);
		}
		
		public bool IsInRect(Vector2 position, int width, int height)
        {
            return IsInRect(position.X, position.Y, width, height);
        }
		
		/// <summary>
		/// Half-open test: the left and top edges are inside and the right and bottom are not, so a
		/// 100 pixel wide rectangle at x = 0 covers x from 0 up to but not including 100.
		/// </summary>
		public bool IsInRect(float x, float y, int width, int height)
		{
            return Position.X >= x && Position.X < x + width && Position.Y >= y && Position.Y < y + height;
		}

		/// <summary>
		/// The same half-open test, applied to the cursor after it is mapped into the current
		/// layer's coordinates.
		/// </summary>
		public bool IsInCurrentLayerRect(int x, int y, int width, int height)
		{
			Vector2 pos = GetCurrentLayerPosition();

            return pos.X >= x && pos.X < x + width && pos.Y >= y && pos.Y < y + height;
		}

		public Vector2 GetCurrentLayerPosition()
		{
			return GameCore.CurrentLevel.Camera.ScreenPosToCurrentLayer(Position);
		}
		
		public Vector2 GetMainLayerPosition()
		{
			return GameCore.CurrentLevel.Camera.ScreenPosToMainLayer(Position);
		}
		
		public Vector2 GetLayerPosition(Layer layer)
		{
			return GameCore.CurrentLevel.Camera.ScreenPosToLayer(Position, layer);
		}
	}
}
