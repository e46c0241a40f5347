/*
 * On-screen score counter centered at the top. It counts toward the level score with a brief pop
 * effect while rising and fades when a hero's object is near it or a boss meter is present. If the
 * level has been finished in the campaign before, a second line shows how far the score is below
 * or above the top score. Clear loads the level's stats and SetTexts loads the title text; both
 * are needed before Draw shows full text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.Font.BMFont;

namespace SyreVel.JnG {

	public class ScoreHUD {
		private double _score;
		private float _scoreTimer;
		private float _hideAlphaFactor;
		private BMFont _font;
		private SpriteBatch _spriteBatch;
		private string _strScoreTitle;
		private LevelStats _levelStats;

		public ScoreHUD() {
			_font = GameCore.GetBMFont("shop_font", true);
			_spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
		}
		public void SetTexts() {
			_strScoreTitle = TextBundle.GetText("hud_score");
		}

		public void Clear() {
			_levelStats = GameJnG.GetLevelStatsForLevel(GameCore.GameLevel);
		}

		public void Update(float elapsedTime) {
			if (GameJnG.LevelScore >= _score) {
				if (Options.ScreenShotModeEnabled) { //usar esse modo em prints para o score ser exibido num s; com maior, sem animação estranha de trás pra frente
					_score = GameJnG.LevelScore;
					_scoreTimer = 0;
				} else {
					// The step is the remaining gap, at least 100, times 50 per second. A gap of
					// 1000 at 0.016 s moves 800, while a gap of 10 closes in one frame.
					Utils.ChangeValueToTarget(ref _score, GameJnG.LevelScore, (Utils.Clamp((GameJnG.LevelScore - _score), 100, long.MaxValue) * 50) * elapsedTime);
					// The pop stays at full strength while counting, then decays at 5 per second,
					// which is about 0.2 s.
					if (GameJnG.LevelScore > _score) {
						_scoreTimer = 1;
					} else {
						Utils.ChangeValueToTarget(ref _scoreTimer, 0, 5f * elapsedTime);
					}
				}
			} else {
				// A score below the shown one, such as after a reset, snaps down with no
				// animation.
				_score = GameJnG.LevelScore;
				_scoreTimer = 0;																		   
			}

			bool hideScore = false;
			foreach (Hero hero in GameJnG.HeroList) {
				GameObject gameObject = hero.GetControlledObject();
				// Any controlled object inside the fixed region set by (960, 50), 600 and 150 dims
				// the score to 0.3.
				if (gameObject != null && Utils.IsPointInFixedRect(gameObject.VirtualScreenPosition, new Vector2(960, 50), 600, 150)) {
					hideScore = true;
				}
			}
			// A boss meter fades the score out completely and takes priority over the hero check.
			if (GameJnG.BossMeterList.Count > 0) {
				Utils.ChangeValueToTarget(ref _hideAlphaFactor, 0, 3f *elapsedTime);
				return;
			}
			if (hideScore) {
				Utils.ChangeValueToTarget(ref _hideAlphaFactor, 0.3f, 3f *elapsedTime);
			} else {
				Utils.ChangeValueToTarget(ref _hideAlphaFactor, 1, 3f *elapsedTime);
			}
		}

		public void Draw() {
			var centerX = GameCore.VIRTUAL_SCREEN_WIDTH/2;
			float lineY = 30;
			_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, GameCore.ViewPortMatrix);
			string str = Utils.FormatMoney(((long)_score));
			if (_scoreTimer > 0) {
				// During the pop, the text rises by up to 4 units and grows to 1.1 by 1.3. The
				// blue channel falls with the timer, going from white at 1 to yellow at 0.
				_font.Write(_spriteBatch, string.Format("{0}: {1}", _strScoreTitle, str), centerX, lineY - (4f * _scoreTimer), new Vector2((1f + (0.1f * _scoreTimer)), (1f + (0.3f * _scoreTimer))), new Color?(new Color(1f, 1f, _scoreTimer)),TextAlign.Center, 0, _hideAlphaFactor, -1, BlendModeEnum.Normal);
			} else {
				_font.Write(_spriteBatch, string.Format("{0}: {1}", _strScoreTitle, str), centerX,  lineY, new Vector2(1f, 1f), new Color?(Color.Yellow),TextAlign.Center, 0, _hideAlphaFactor, -1, BlendModeEnum.Normal);
			}
			lineY += 35;
			// With _levelStats null, which is the case before Clear runs, only the score line is
			// drawn.
			if (_levelStats != null && _levelStats.FinishCountInCampaign > 0) {
				// Gold shows the amount still short of the record; blue shows the amount beyond
				// it, including a tie.
				if (_levelStats.TopScore > _score) {
					var remains = _levelStats.TopScore - _score;
					_font.Write(_spriteBatch, string.Format("{0}: {1}", TextBundle.GetText("hud_score_remains_to_record"), Utils.FormatMoney(((long)remains))), centerX, lineY, new Vector2(0.5f, 0.5f), new Color?(new Color(230, 190, 20)), TextAlign.Center, 0, _hideAlphaFactor, -1, BlendModeEnum.Normal);
				} else {
					var remains = _score - _levelStats.TopScore;
					_font.Write(_spriteBatch, string.Format("{0}: {1}", TextBundle.GetText("hud_score_over_record"), Utils.FormatMoney(((long)remains))), centerX, lineY, new Vector2(0.5f, 0.5f), new Color?(new Color(40, 200, 255)), TextAlign.Center, 0, _hideAlphaFactor, -1, BlendModeEnum.Normal);
				}				
			}
			_spriteBatch.End();
		}
	}
}
