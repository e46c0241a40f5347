/*
 * Places and draws a hero's aim cursor. When the hero's controller option is Mouse, the cursor
 * sits at an offset from the hero's object built up from mouse motion and limited to 300 units.
 * Otherwise the right stick sets a direction and length, or mouse motion switches the cursor to
 * follow the screen pointer. In every case the final position is clamped to the camera's 1920x1080
 * view.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.JnG
{
	public class MouseGun : Transformation
	{
		public bool IsActive;
		public bool IsGunTriggerPressed;
		private SpriteAtlas _atlas;
		private SpriteBatch _spriteBatch;
		private Hero _myHero;
		private Vector2 _oldMousePos;
		private Vector2 _scrrenPos;
		private Vector2 _stickMove;
		private bool _isMovedByMouse;
		public MouseGun(Hero hero)
		{
			_atlas = GameCore.GetSpriteAtlas("mouse_gun", false);
			_spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
			_myHero = hero;
		}
		public void Update(float elapsedTime)
		{
			// Reset every frame. It is set only while the right stick is past its deadzone.
			IsGunTriggerPressed = false;
			if (!GameCore.IsPaused)
			{
				GameObject myObject;
				// Aims from the jetpack object while the jetpack is active.
				if (_myHero.IsJetPackActive)
				{
					myObject = _myHero.JetPackObject;
				}
				else
				{
					myObject = _myHero.MyObject;
				}
				Vector2 mousePos = new Vector2((float)GameInput.MouseX, (float)GameInput.MouseY);
				if (Options.PlayerController[_myHero.PlayerNumber] == GameInput.PlayerControllerEnum.Mouse)
				{
					Vector2 mouseDelta;
					// While FireGuns is held, mouse motion is ignored, so the cursor keeps its
					// offset.
					if (_myHero.KeyDown(GameInput.KeyTypeEnum.FireGuns))
					{
						mouseDelta = Vector2.Zero;
					}
					else
					{
						mouseDelta = GameInput.MouseMoveDelta;
					}
					Vector2 targetPos = myObject.WorldPosition + this._stickMove;
					targetPos = Utils.Clamp(targetPos, myObject.MyCamera.Position, myObject.MyCamera.Position + new Vector2(1920f, 1080f));
					// Pulls the offset back so that the object plus the offset lies inside the
					// view. If it is 50 units past the right edge, the offset shrinks by 50.
					this._stickMove -= myObject.WorldPosition + this._stickMove - targetPos;
					this._stickMove += mouseDelta;
					// Clamped per axis to ±300, then scaled to length 300. For example, (300, 300)
					// has length 424.3 and becomes about (212, 212).
					this._stickMove = Utils.Clamp(this._stickMove, new Vector2(-300f, -300f), new Vector2(300f, 300f));
					float length = this._stickMove.Length();
					if (length > 300f)
					{
						this._stickMove /= length / 300f;
					}
					IsActive = true;
					Position = myObject.WorldPosition + _stickMove;
					Alpha = 255;
				}
				else
				{
					this._scrrenPos = mousePos;
					Vector2 rightStickPos = GameInput.GetRightStickPos(_myHero.PlayerNumber);
					// A deadzone of 0.2. Y is negated to turn the stick's upward axis into
					// screen-down coordinates.
					if (rightStickPos.Length() > 0.2f)
					{
						_stickMove = rightStickPos * new Vector2(1f, -1f);
						IsGunTriggerPressed = true;
						_isMovedByMouse = false;
					}
					else if (mousePos - this._oldMousePos != Vector2.Zero)
					{
						this._oldMousePos = mousePos;
						Alpha = 255;
						IsActive = true;
						_isMovedByMouse = true;
					}
					else
					{
						// With the stick at rest and the mouse still, the stick offset decays
						// toward zero at 5 units per second.
						Utils.ChangeValueToTarget(ref this._stickMove, Vector2.Zero, 5f * elapsedTime);
					}
					if (_isMovedByMouse)
					{
						Position = myObject.MyCamera.ScreenPosToMainLayer(this._scrrenPos) - myObject.MyCamera.QuakeOffset;
					}
					else
					{
						// A stick length of 1 puts the cursor 300 units from the object, and one
						// frame of layer scroll is added. Alpha follows the stick length, so a
						// length of 0.5 gives about 127, and the cursor goes inactive at an alpha
						// of 10 or less.
						Position = Utils.GetVelocityVector2(300f * _stickMove.Length(), Utils.GetRotationFromZero(_stickMove)) + myObject.Position + myObject.MyLayer.ScrollSpeed * elapsedTime;
						Alpha = (byte)(255f * Utils.Clamp(_stickMove.Length(), 0f, 1f));
						IsActive = (Alpha > 10);
					}
				}
				Position = Utils.Clamp(Position, myObject.MyCamera.Position, myObject.MyCamera.Position + new Vector2(1920f, 1080f));
			}
		}
		/// <summary>
		/// Skipped when the hero has no object or the level is in a cutscene. The cursor is drawn
		/// in main-layer world space.
		/// </summary>
		public void Draw()
		{
			if (_myHero.MyObject != null)
			{
				if (_myHero.MyObject.MyLevel.CutsceneMode == 0)
				{
					_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, new Matrix?(_myHero.MyObject.MyLevel.Camera.WorldMatrixMainLayer));
					_atlas.DrawFrame(_spriteBatch, 0, Color, this, BlendModeEnum.Normal);
					_spriteBatch.End();
				}
			}
		}
	}
}
