/*
 * Shows a centred message that waits StartDelay, grows from a flat wide scale of (10, 0.005) to
 * normal size, stays for 3 seconds, then shrinks back and marks itself destroyed. The owner must
 * check IsDestroyed. The static Init loads the shared font and reports whether it loaded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.Font.BMFont;

namespace SyreVel.JnG
{
	public class WarningText
	{
		public bool IsDestroyed;
		public Vector2 Offset;
		public float StartDelay;
		private WarningTextStateEnum _state;
		private string _text;
		private static BMFont _font;
		private SpriteBatch _spriteBatch;
		private Vector2 _scale;
		private Vector2 _targetScale;
		private Vector2 _initScale;
		private Color _color;
		private float _showDelay;
		public static bool Init()
		{
			_font = GameCore.GetBMFont("level_font", true);
			return _font != null;
		}
		public WarningText(string text, Color color)
		{
			_spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
			_initScale = new Vector2(10f, 0.005f);
			_scale = _initScale;
			_targetScale = Vector2.One;
			_color = color;
			_text = text;
			_state = WarningTextStateEnum.Showing;
		}
		public void Destroy()
		{
			IsDestroyed = true;
		}
		public void Update(float elapsedTime)
		{
			WarningTextStateEnum state = _state;
			switch (state)
			{
				case WarningTextStateEnum.Showing:
					// StartDelay counts down only while it is at least zero. Draw also shows
					// nothing until it reaches zero.
					if (this.StartDelay >= 0f)
					{
						this.StartDelay -= elapsedTime;
					}
					if (this.StartDelay <= 0f && Utils.ChangeValueToTarget(ref this._scale, this._targetScale, 50f * elapsedTime))
					{
						this._showDelay = 3f;
						this.SetState(WarningTextStateEnum.Visible);
						return;
					}
					break;
				case WarningTextStateEnum.Visible:
					if (Utils.ChangeValueToTarget(ref this._showDelay, 0f, elapsedTime))
					{
						this.SetState(WarningTextStateEnum.Hiding);
						return;
					}
					break;
				case WarningTextStateEnum.Hiding:
					if (Utils.ChangeValueToTarget(ref this._scale, this._initScale, 50f * elapsedTime))
					{
						this.Destroy();
					}
					break;
			}
		}
		public void SetState(WarningTextStateEnum state)
		{
			this._state = state;
		}
		public void Draw()
		{
			if (StartDelay <= 0f)
			{
				_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, new Matrix?(GameCore.ViewPortMatrix));
				// Starts at the centre of the 1920x1080 view, raised by 20 times the vertical
				// scale, then moved by Offset.
				Vector2 textPos = new Vector2(960f, 540f - 20f * _scale.Y) + Offset;
				// Alpha follows the X scale: 0 at the initial 10 and 1 at the target 1, so an X of
				// 5.5 gives 0.5. The 0.1 floor keeps the divisor from reaching zero.
				float alpha = (_initScale.X - _scale.X) / MathHelper.Max(0.1f, _initScale.X - _targetScale.X);
				_font.Write(_spriteBatch, _text, textPos.X, textPos.Y, _scale, new Color?(_color), TextAlign.Center, 0, alpha, -1f, BlendModeEnum.Normal);
				_spriteBatch.End();
			}
		}
	}
}
