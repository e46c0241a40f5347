/*
 * Shows a sliding strip of profile faces, seven at a time, from which the player picks one with
 * keys, gamepad or mouse. Show slides the panel from StartPos toward EndPos and highlights the
 * current face. Each Update reads arrow keys, scrolls the visible window so the highlighted face
 * stays in it, and tracks mouse hover and slider dragging. It then either confirms a face, raising
 * OnFaceChanged, or hides the panel. Hide raises OnHide and sends the panel back toward StartPos.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using SyreVel.JnG;

namespace SyreVel.Menu
{
	public class PanelFaceSelector: PanelWithSlider
	{
		#region Types
		public delegate void OnEventHandler(PanelFaceSelector panelFaceSelector);
		public delegate void OnFaceChangeHandler(int faceNumber);

		public int FaceNumber { get; private set; }
		/// <summary>
		/// Index of the highlighted face, or -1 when none is highlighted; Update sets it to -1
		/// whenever the mouse is the controller and is not over a face.
		/// </summary>
		public int CursorFaceIndex;

		public int FaceCount { get { return _atlasFaces.FrameCount; } }

		public event OnEventHandler OnHide;
		public event OnFaceChangeHandler OnFaceChanged;
		#endregion Types

		#region Variables
		public Vector2 StartPos;
		public Vector2 EndPos;

		const int SLIDER_AREA_WIDTH = 689;
		const int VISIBLE_FACE_COUNT = 7;

		SpriteAtlas _atlasFaces;
		int _firstVisibleFace;
		float _showPercentage;
		#endregion Variables

		#region Init
		public PanelFaceSelector(ShopMenu shopMenu):
			base(shopMenu)
		{
			Init();
		}
		public override void Init()
		{
			base.Init();
			_atlasFrame = GameCore.GetSpriteAtlas("face_selector");
			_atlasFaces = GameCore.GetSpriteAtlas("profile_face");
			StartPos = new Vector2(465, 210);
			EndPos = new Vector2(960, 210);

			// Detached from the panel's transformation so UpdateSlider can set its position in
			// world coordinates; the 270 degree rotation and negative X scale turn and mirror the
			// slider graphic.
			_sliderObject.MyObject.ParentTransformation = null;
			_sliderObject.MyObject.Rotation = Utils.DegToRad(270);
			_sliderObject.MyObject.Scale.X = -1;
		}
		#endregion Init
		#region Methods
		/// <summary>
		/// Show Panel
		/// </summary>
		public void Show(int faceNumber, float showDelay = 0f)
		{
			base.Show(showDelay);
			Position = StartPos;
			TargetPosition = EndPos;
			_shopMenu.FocusSection = this;
			// SelectFace does nothing if faceNumber is already the highlighted index, so in that
			// case no select sound plays on top of the show sound.
			SelectFace(faceNumber);
			GameCore.PlaySound("menu_yesno_show", 100);
		}
		/// <summary>
		/// Hide panel
		/// </summary>
		public override void Hide()
		{
			if (State != ShopMenuState.Hidden)
			{
				GameCore.PlaySound("menu_yesno_hide", 100);
				// OnHide is raised only on the transition out of a visible state, so calling Hide
				// on an already hidden panel raises nothing.
				OnHide?.Invoke(this);
			}
			base.Hide();
			TargetPosition = StartPos;
		}
		private void ParseInput()
		{
			if (_shopMenu.FocusSection == this)
			{
				if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight, false))
				{
					if (CursorFaceIndex < FaceCount - 1)
					{
						// With nothing highlighted (-1, for example after using the mouse), the
						// first arrow press jumps to the chosen FaceNumber instead of stepping.
						if (CursorFaceIndex >= 0)
						{
							SelectFace(CursorFaceIndex + 1);
						}
						else
						{
							SelectFace(FaceNumber);
						}
					}
				}
				else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, false))
				{
					if (CursorFaceIndex > 0)
					{
						SelectFace(CursorFaceIndex - 1);
					}
					else if (CursorFaceIndex < 0)
					{
						SelectFace(FaceNumber);
					}
				}
			}
		}
		/// <summary>
		/// Select new face
		/// </summary>
		/// <param name="index"></param>
		public void SelectFace(int index)
		{
			// Out-of-range indices and the already highlighted index are ignored, so the sound and
			// focus change do not repeat every frame while the mouse rests on a face.
			if (index >= 0 && index < FaceCount && CursorFaceIndex != index)
			{
				CursorFaceIndex = index;
				GameCore.PlaySound("menu_item_select", 100);
				_shopMenu.ChangeFocus(this);
			}
		}
		/// <summary>
		/// Update
		/// </summary>
		/// <param name="elapsedTime"></param>
		private void UpdateSlider(float elapsedTime)
		{
			Vector2 sliderPos = GetSliderPosition();
			// Handle hit box is 100 wide and 28 high, centred horizontally on the slider and
			// starting 7 pixels above it.
			if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse && _shopMenu.Cursor.IsInRect(sliderPos.X - 50, sliderPos.Y - 7, 100, 28))	//if under cursor
			{
				_isSliderUnderCursor = true;
				if (GameInput.MousePressed(GameInput.MouseButton.Left))  //if clicked
				{
					_isSliderDragged = true;
				}
			}
			else	//not under cursor
			{
				_isSliderUnderCursor = false;
			}

			//bar
			if (!_isSliderUnderCursor && _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse && _shopMenu.Cursor.IsInRect(Position.X - (SLIDER_AREA_WIDTH / 2) - 45, sliderPos.Y - 7, SLIDER_AREA_WIDTH + 100, 28))	//if under cursor
			{
				_isSliderBarUnderCursor = true;
			}
			else	//not under cursor
			{
				_isSliderBarUnderCursor = false;
			}

			//body moves if either one is under cursor
			if (GameInput.MouseDown(GameInput.MouseButton.Left) && (_isSliderDragged || _isSliderBarUnderCursor))
			{
				_isSliderDragged = true;//cannot drag else if _isSliderBarUnderCursor
				// Maps the cursor's X across the 689-pixel track to a first visible face. With 20
				// faces the range is 0 to 13; a cursor halfway along gives 0.5 * 13 = 6.5,
				// truncated to 6. Note that SLIDER_AREA_WIDTH / 2 is integer division, giving 344.
				_firstVisibleFace = (int)Utils.Clamp((((_shopMenu.Cursor.Position.X + 30) - (Position.X - (SLIDER_AREA_WIDTH / 2) - 0)) / SLIDER_AREA_WIDTH) * (float)(FaceCount - VISIBLE_FACE_COUNT), 0, FaceCount - VISIBLE_FACE_COUNT);
			}
			else
			{
				_isSliderDragged = false;
			}

			UpdateSliderLight(elapsedTime, false);
			// Scales the slider light by _showPercentage, which is 0 when the panel sits at
			// EndPos.
			_currSliderLightAlpha *= _showPercentage;

			_sliderObject.MyObject.Position = GetSliderPosition();
			_sliderObject.MyObject.Update(elapsedTime);
		}
		/// <summary>
		/// Update
		/// </summary>
		/// <param name="elapsedTime"></param>
		public override void Update(float elapsedTime)
		{
			if (State == ShopMenuState.Hidden)
			{
				return;
			}

			base.Update(elapsedTime);

			ParseInput();

			//first visible slot
			if (CursorFaceIndex >= 0 && CursorFaceIndex < _firstVisibleFace)
			{
				// Scrolls the seven-wide window just enough to keep the cursor visible. For
				// example, with first 2 and cursor 9 (past the last visible face, 8), first
				// becomes 3 and faces 3 to 9 show. The 6 is VISIBLE_FACE_COUNT - 1.
				_firstVisibleFace = CursorFaceIndex;
			}
			else if (CursorFaceIndex > _firstVisibleFace + VISIBLE_FACE_COUNT - 1)
			{
				_firstVisibleFace = CursorFaceIndex - 6;
			}

			//mouse only
			bool cursorIsOnFace = false;
			for (int faceIndex = _firstVisibleFace; faceIndex < _firstVisibleFace + VISIBLE_FACE_COUNT; faceIndex++)
			{
				Vector2 faceWorldPos = GetFacePosition(faceIndex);
				// Face hit box is 111 by 160, starting 55 left of and 80 above the face centre.
				// Hover is ignored while dragging, so a drag does not change the highlighted face.
				if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse && !_isSliderDragged && _shopMenu.Cursor.IsInRect(faceWorldPos - new Vector2(55, 80), 111, 160))		//if cursor is on_face
				{
					SelectFace(faceIndex);
					_shopMenu.ChangeFocus(this);
					cursorIsOnFace = true;
					break;
				}
			}

			if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse && !cursorIsOnFace)
			{
				CursorFaceIndex = -1;
			}

			// Because && binds tighter than ||, Select hides the panel only when nothing is
			// highlighted and the slider is not hovered. Either cancel key or gamepad B hides it
			// unconditionally.
			if (CursorFaceIndex < 0 && !_isSliderUnderCursor && !_isSliderBarUnderCursor && _shopMenu.KeyPressed(ShopMenuKeys.Select, true) ||
				_shopMenu.KeyPressed(ShopMenuKeys.CancelSelection, true) ||
				_shopMenu.KeyPressed(ShopMenuKeys.CancelAll, false) ||
				GameInput.SystemGPButtonPressedAll(Buttons.B))
			{
				Hide(); // escape quits from this menu as well.
			}
			else if (CursorFaceIndex >= 0 && _shopMenu.KeyPressed(ShopMenuKeys.Select, true))	//click on slot
			{
				if (GameCore.IsShopMenuEnabled)
				{
					// FaceNumber is stored only when the shop menu is enabled, but OnFaceChanged
					// receives CursorFaceIndex either way.
					FaceNumber = CursorFaceIndex;
				}
				GameCore.PlaySound("menu_item_tv_show", 100);
				OnFaceChanged?.Invoke(CursorFaceIndex);
				Hide();
				// With keys or gamepad, focus is handed to the hero stats face TV after closing;
				// the mouse needs no such hand-off.
				if (_shopMenu.CurrentController != GameInput.ControllerTypeEnum.Mouse)
				{
					_shopMenu.PanelHeroStats.SelectFaceTV(true);
				}
			}

			// Gives 0 at EndPos and 1 at StartPos. For example, Position.X 712.5 gives (960 -
			// 712.5) / 495 = 0.5.
			_showPercentage = Utils.Clamp((EndPos.X - Position.X) / (EndPos.X - StartPos.X), 0, 1);
			UpdateSlider(elapsedTime);
			if (_isSliderDragged)
			{
				_shopMenu.CursorType = CursorTypeEnum.Selected;
			}
			else if (_isSliderUnderCursor || _isSliderBarUnderCursor || CursorFaceIndex >= 0)
			{
				_shopMenu.CursorType = CursorTypeEnum.Select;
			}
		}
		/// <summary>
		/// Get position of face with given index
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		private Vector2 GetFacePosition(int index)
		{
			// The first visible face is centred 330 left of the panel centre, and each following
			// face is 111 further right, so the seventh lands at +336.
			return new Vector2(Position.X - 385 + 55 + ((index - _firstVisibleFace) * 111), Position.Y - 9);
		}
		/// <summary>
		/// Get slider position
		/// </summary>
		/// <returns></returns>
		private Vector2 GetSliderPosition()
		{
			// When there are seven faces or fewer, no scrolling is possible; the guard avoids
			// dividing by zero and pins the slider to the left end.
			float diff = FaceCount - VISIBLE_FACE_COUNT > 0 ? (float)_firstVisibleFace / (float)(FaceCount - VISIBLE_FACE_COUNT) : 0;
			return new Vector2(Position.X - (SLIDER_AREA_WIDTH / 2) + SLIDER_AREA_WIDTH * diff + 3, Position.Y + 78);
		}
		/// <summary>
		/// Draw
		/// </summary>
		public override void Draw()
		{
			if (State == ShopMenuState.Hidden)
			{
				return;
			}

			base.Draw();
			_shopMenu.SpriteBatchBegin(true);

			Transformation t;
			// Opaque when the panel is at EndPos and fully transparent at StartPos, the inverse of
			// _showPercentage.
			Color color = new Color(1f, 1f, 1f, 1f - _showPercentage);
			// boxes
			for (int faceIndex = _firstVisibleFace; faceIndex < _firstVisibleFace + VISIBLE_FACE_COUNT; faceIndex++)
			{
				t = Transformation.CreateByPosition(GetFacePosition(faceIndex));
				// The face index doubles as the frame number in the profile_face atlas.
				_atlasFaces.DrawFrame(_shopMenu.SpriteBatchLight, faceIndex, color, t, BlendModeEnum.Normal);//frame
				_atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 0, color, Transformation.CreateByPosition(t.Position.X, t.Position.Y - 87), BlendModeEnum.Normal);//top bar - light above
				_atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 1, color, Transformation.CreateByPosition(t.Position.X, t.Position.Y + 96), BlendModeEnum.Normal);//bottom bar-light below
				_atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 4, new Color(color, color.A / 255 * _currSliderBarLightAlpha / 255f), Transformation.CreateByPosition(t.Position.X, t.Position.Y + 96), BlendModeEnum.Normal);//bottom bar-light below
				if (faceIndex == CursorFaceIndex)
				{
					_shopMenu.AtlasSymbol.DrawFrame(_shopMenu.SpriteBatchLight, 5, color, t, BlendModeEnum.Additive);//cursor
				}
			}
			//side bars
			t = Transformation.CreateByPosition(Position.X - 385 - 15, Position.Y);
			_atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 2, color, t, BlendModeEnum.Normal);//left bar
			t = Transformation.CreateByPosition(Position.X + 385 + 20, Position.Y);
			_atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 3, color, t, BlendModeEnum.Normal);//right bar

			//slider
			_sliderObject.MyObject.Alpha = color.A;
			_sliderObject.Draw();

			_shopMenu.SpriteBatchEnd(true);
		}
		#endregion Methods
	}
}
