using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace SyreVel.JnG {

	public class LocationText {

		public Vector2 Position;

		private List<string> _lineList;
		private SyreVel.Font.BMFont.BMFont _font;
		private int _currLine;
		private int _currChar;
		private float _charTimer;

		private float _fadeStartTimer;

		private Vector2 _fontScale;
		private SpriteBatch _spriteBatch;
		private const int _lineHeight = 25;

		private float _alpha;
		private bool _updateCursor;

		public LocationText() {
			_lineList = new List<string>();
			_font = GameCore.GetBMFont("level_font", true);
			_spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
			_fontScale = new Vector2(0.6f, 0.7f);
			Position = new Vector2(48, 980);
			// Called with null, this starts with an empty list and nothing is drawn.
			Reset(null);
		}

		public void SetLevel(GameLevel level) {
			_lineList.Clear();

			if (level != null) {
				foreach (string str in level.LocationTextList) {
					_lineList.Add(str);
				}
			}
		}

		public void Reset(GameLevel level) {
			_currLine = 0;
			_currChar = 0;
			_charTimer = 0;
			_alpha = 1;
			_fadeStartTimer = 3;
			_updateCursor = true;
			SetLevel(level);
		}

		public void Update(float elapsedTime) {
			// The fade countdown only runs while the last line is current.
			if (_currLine == _lineList.Count - 1) {
				_fadeStartTimer -= elapsedTime;
				if (_fadeStartTimer <= 0) {
					Utils.ChangeValueToTarget(ref _alpha, 0, elapsedTime);
				}
			}

			if (_updateCursor) {
				_charTimer -= elapsedTime;
				if (_charTimer <= 0) {
					// The first tick of each line is silent, because _currChar is still 0 at that
					// point.
					if (_currChar > 0) {
						GameCore.PlaySound("loc_char", 100, 0, false);
					}
					// Adding to the leftover negative timer keeps the average pace at one
					// character per 0.04 s, as long as frames are shorter than that.
					_charTimer = _charTimer + 0.04f;
					_currChar++;
				}
				if (_currLine < _lineList.Count) {
					if (_currChar >= _lineList[_currLine].Length) {
						// Empty lines advance without the line sound.
						if (_lineList[_currLine].Length > 0) {
							GameCore.PlaySound("loc_line", 100, 0, false);
						}
						_currLine++;
						_currChar = 0;
					}
				}
				// Past the end, the index is held on the last line and reveal stops, which also
				// stops the cursor glyph.
				if (_currLine >= _lineList.Count) {
					_currLine = _lineList.Count - 1;
					_updateCursor = false;
				}
			}
		}

		public void Draw() {
			if (_alpha <= 0) {
				return;
			}
			if (Utils.IsNullOrEmpty(_lineList)) {
				return;
			}
			// Typewriter-style location caption for the current level. It reveals its lines one
			// character at a time with a cursor glyph and plays a sound per character and per
			// finished line. Each new line pushes the earlier ones upward. After the last line
			// appears, it waits three seconds and then fades out. Reset or SetLevel supplies the
			// lines; Update and Draw run each frame.
			_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, GameCore.ViewPortMatrix);
			Color color = new Color(255, 255, 255, (int)(255f*_alpha));
			// Starts the first line _currLine × 25 above Position so that the current line sits at
			// Position.Y. With _currLine 2, the lines fall at 930, 955 and 980.
			float y = this.Position.Y - (float)this._currLine * (float)_lineHeight; 
			for (int i = 0; i <= this._currLine; i++) {
				// Only the line being typed shows the partial text and the cursor.
				if (this._updateCursor && this._currLine == i && this._currChar < this._lineList[i].Length) {
					this._font.Write(this._spriteBatch, this._lineList[i].Substring(0, this._currChar) + "✦", this.Position.X, y, this._fontScale, new Color?(color), TextAlign.Left, 0, 1f, -1f, BlendModeEnum.Normal);
				} else {
					this._font.Write(this._spriteBatch, this._lineList[i], this.Position.X, y, this._fontScale, new Color?(color), TextAlign.Left, 0, 1f, -1f, BlendModeEnum.Normal);
				}
				y += (float)_lineHeight;
			}
			this._spriteBatch.End();
		}
	}
}
