/*
 * Tracks the mouse in the shop's virtual 1920 by 1080 space and draws the pointer with a look
 * chosen by the menu. SetCursorType maps each cursor type to a sprite animation and a symbol.
 * Update refreshes the position, the symbol phase and a light object that is parented to the
 * cursor and so follows it. Draw and DrawSymbol render the pointer and its animated symbol, and
 * the IsIn helpers test the converted position against circles and rectangles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;

namespace SyreVel.Menu
{
	public class Cursor : Transformation
	{
		public CursorTypeEnum CursorType { get; private set; }
		public ShopObject LightObject { get; private set; }
		public bool IsPositionChanged;

		public Cursor(ShopMenu menu)
		{
			var myAtlas = GameCore.GetSpriteAtlas("cursor");
			_atlasSymbol = GameCore.GetSpriteAtlas("cursor_symbol");
			_spriteRenderer = GameCore.Allocator.GetSpriteRenderer(myAtlas);
			_shopMenu = menu;
			Position = new Vector2();

			var partData = GameCore.GetPartData("shop_cursor_light");
			// Without the light part data, LightObject stays null.
			if (partData != null)
			{
				LightObject = new ShopObject(
					_shopMenu,
					_shopMenu.LayerShop, 
					GameObject.CreateByPartDataSimple(partData)
				);
				LightObject.MyObject.Activate();
				LightObject.MyObject.ParentTransformation = this;
				LightObject.MyObject.CreateTime = -1;
			}
		}

		public void SetCursorType(CursorTypeEnum type)
		{
			// Acting only on a change keeps animations from restarting when the menu sets the same
			// type every frame.
			if (CursorType != type)
			{
				CursorType = type;
				switch (CursorType)
				{
					default: break;
					case CursorTypeEnum.NoAction: _spriteRenderer.ChangeAnim("hover_none"); _symbol = CursorSymbolEnum.None; break;
					case CursorTypeEnum.Select: _spriteRenderer.ChangeAnim("hover_active", .5f); _symbol = CursorSymbolEnum.None; break;
					case CursorTypeEnum.Unselect: _spriteRenderer.ChangeAnim("selected"); _symbol = CursorSymbolEnum.Unselect; break;
					case CursorTypeEnum.Selected: _spriteRenderer.ChangeAnim("selected"); _symbol = CursorSymbolEnum.None; break;
					case CursorTypeEnum.Swap: _spriteRenderer.ChangeAnim("selected"); _symbol = CursorSymbolEnum.Swap; break;
					case CursorTypeEnum.Place: _spriteRenderer.ChangeAnim("selected"); _symbol = CursorSymbolEnum.Place; break;
					case CursorTypeEnum.Buy: _spriteRenderer.ChangeAnim("selected"); _symbol = CursorSymbolEnum.Buy; break;
					case CursorTypeEnum.TooExpensive: _spriteRenderer.ChangeAnim("denied"); _symbol = CursorSymbolEnum.TooExpensive; break;
					case CursorTypeEnum.Denied: _spriteRenderer.ChangeAnim("denied"); _symbol = CursorSymbolEnum.Denied; break;
					case CursorTypeEnum.Install: _spriteRenderer.ChangeAnim("hover_active", .5f); _symbol = CursorSymbolEnum.Install; break;
					case CursorTypeEnum.NoRoom: _spriteRenderer.ChangeAnim("denied", .5f); _symbol = CursorSymbolEnum.NoRoom; break;
					// The drag types change only the animation and keep the previous symbol.
					case CursorTypeEnum.DragHorizontalyHover: _spriteRenderer.ChangeAnim("drag_h_hover"); break;
					case CursorTypeEnum.DragHorizontalyPressed: _spriteRenderer.ChangeAnim("drag_h_pressed"); break;
				}
			}
		}

		public void UpdatePosition()
		{
			ResetPrecalculations();

			Position.X = GameInput.MouseX;
			Position.Y = GameInput.MouseY;

			// Removes the window's letterbox and scale. E.g. a 1280 by 720 viewport with ratio 0.5
			// gives a 960 by 540 canvas, so a mouse at (800, 450) becomes (640, 360), then (1280,
			// 720).
			var canvasSize = new Vector2(1920, 1080) * GameCore.VirtualAspectRatio;
			var difference = new Vector2(GameCore.GraphicsDeviceStatic.Viewport.Width, GameCore.GraphicsDeviceStatic.Viewport.Height) - canvasSize;
			Position -= difference / 2f;
			Position /= GameCore.VirtualAspectRatio;

			// IsPositionChanged is true only on frames where the converted position moved.
			if (_oldPosition != Position)
			{
				IsPositionChanged = true;
				_oldPosition = Position;
			}
			else
			{
				IsPositionChanged = false;
			}
		}

		private SpriteRenderer _spriteRenderer;
		private SpriteAtlas _atlasSymbol;
		private ShopMenu _shopMenu;
		private Vector2 _oldPosition;
		private float _symbolAngle;
		private CursorSymbolEnum _symbol;

		public void Update(float elapsedTime)
		{
			// While the application is inactive, the position, symbol phase and light all freeze.
			if (!GameCore.IsApplicationActive) return;

			UpdatePosition();

			// The symbol phase grows by 10 radians per second, or 15 for Buy, and DrawSymbol uses
			// its sine for bobbing, rocking or pulsing.
			if (_symbol == CursorSymbolEnum.Buy)
			{
				_symbolAngle += 15 * elapsedTime;
			}
			else
			{
				_symbolAngle += 10 * elapsedTime;
			}

			_spriteRenderer.Update(elapsedTime);
			// The light object's camera gets the main viewport and the object's own layer every
			// frame before the light updates.
			LightObject.MyObject.MyCamera.SetViewPort(GameCore.MainViewPort);
			LightObject.MyObject.MyCamera.SetLayer(LightObject.MyObject.MyLayer);
			LightObject.Update(elapsedTime);
		}

		public void Draw()
		{
			_shopMenu.SpriteBatchBegin(false);
			
			// The pointer fades out with the menu only while hiding; in every other state it is
			// fully opaque.
			if (_shopMenu.State == ShopMenuState.Hiding)
			{
				_spriteRenderer.Color = new Color(255, 255, 255, (int)(255 * _shopMenu.ShowHidePercentage));
			}
			else
			{
				_spriteRenderer.Color = Color.White;
			}
			
			_spriteRenderer.Draw(this, _shopMenu.SpriteBatchNoLight);
			_shopMenu.SpriteBatchEnd(false);
		}

		public void DrawSymbol(Vector2 position)
		{
			var t = Transformation.CreateByPosition(position);
			_shopMenu.SpriteBatchBegin(false);

			// Each symbol has its own atlas frame; None and any value without a case draw nothing.
			switch (_symbol)
			{
				case CursorSymbolEnum.Place:
					t.Position.Y += (float)Math.Sin(_symbolAngle) * 5;
					_atlasSymbol.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, Color.White, t);
					break;
				case CursorSymbolEnum.Swap:
					t.Rotation += (float)Math.Sin(_symbolAngle) * 0.75f;
					_atlasSymbol.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, Color.White, t);
					break;
				case CursorSymbolEnum.Buy:
					t.Rotation += (float)Math.Sin(_symbolAngle) * 0.35f;
					_atlasSymbol.DrawFrame(_shopMenu.SpriteBatchNoLight, 2, Color.White, t);
					break;
				case CursorSymbolEnum.TooExpensive:
					t.Scale.X += (float)Math.Sin(_symbolAngle) * 0.15f;
					t.Scale.Y = t.Scale.X;
					_atlasSymbol.DrawFrame(_shopMenu.SpriteBatchNoLight, 3, Color.White, t);
					break;
				case CursorSymbolEnum.Denied:
					t.Scale.X += (float)Math.Sin(_symbolAngle) * 0.15f;
					t.Scale.Y = t.Scale.X;
					_atlasSymbol.DrawFrame(_shopMenu.SpriteBatchNoLight, 4, Color.White, t);
					break;
				case CursorSymbolEnum.Install:
					t.Rotation += (float)Math.Sin(_symbolAngle) * 0.35f;
					_atlasSymbol.DrawFrame(_shopMenu.SpriteBatchNoLight, 6, Color.White, t);
					break;
				case CursorSymbolEnum.NoRoom:
					t.Rotation += (float)Math.Sin(_symbolAngle) * 0.35f;
					_atlasSymbol.DrawFrame(_shopMenu.SpriteBatchNoLight, 7, Color.White, t);
					break;
				case CursorSymbolEnum.Unselect:
					t.Scale.X += (float)Math.Sin(_symbolAngle) * 0.15f;
					t.Scale.Y = t.Scale.X;
					_atlasSymbol.DrawFrame(_shopMenu.SpriteBatchNoLight, 5, Color.White, t);
					break;
			}
			_shopMenu.SpriteBatchEnd(false);
		}

		public bool IsInCircle(Vector2 pos, int radius)
		{
			// A point exactly on the radius counts as inside.
			return Vector2.Distance(Position, pos) <= radius;
		}

		public bool IsInRect(ref Rectangle rect)
		{
			return IsInRect(rect.X, rect.Y, rect.Width, rect.Height);
		}

		public bool IsInRect(Vector2 position, int width, int height)
		{
			return IsInRect(position.X, position.Y, width, height);
		}

		public bool IsInRect(float x, float y, int width, int height)
		{
			// The left and top edges count as inside; the right and bottom edges do not.
			return Position.X >= x && Position.X < x + width && Position.Y >= y && Position.Y < y + height;
		}
	}
}
