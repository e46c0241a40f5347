/*
 * Full-screen loading image that fades in over a level change and turns game audio down as it
 * does. The screen moves through Showing, Visible, Hidding and Hidden. It fades in after Show.
 * Once it is fully opaque, the next Update stops all sound and loads the requested level, or the
 * shop level when there is none or loading fails. Then it fades out, restores full volume and may
 * open the main menu or the shop. Callers drive it by calling Update and then Draw each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.JnG {
	public class LoadingScreen {

		public MissionScreenStateEnum State;
		public bool IsFadeToShop {
			get { return _fadeToShop; }
		}		

		private GameCore _gameCore;
		private SpriteBatch _spriteBatch;
		private SpriteRenderer _spriteRenderer;
		private SpriteAtlas _defaultAtlas;

		private LevelData _levelData;
		private float _fadePercentage;
		private float _targetFadePercentage;
		private float _startSoundVolumeFactor;
		private float _startMusicVolumeFactor;
		private bool _fadeToShop;
		private bool _fadeToMainMenu;
		/// <summary>
		/// Set right after a load so that the next Update returns at once and the fade-out begins
		/// one frame later.
		/// </summary>
		private bool _ignoreFrame;

		public LoadingScreen(GameCore gameCore) {
			_gameCore = gameCore;
			_defaultAtlas = GameCore.GetSpriteAtlas("loading_screen_00", false);
			_spriteBatch = new SpriteBatch(_gameCore.GraphicsDevice);
			_spriteRenderer = GameCore.Allocator.GetSpriteRenderer(null, null);
		}

		public void Show(LevelData levelData, bool fadeToShop) {
			_levelData = levelData;
			GameJnG.IsTestRangeEnabled = false;
			State = MissionScreenStateEnum.Showing;
			_fadePercentage = 0;
			_targetFadePercentage = 1;
			_fadeToMainMenu = false;
			_fadeToShop = fadeToShop;
			// The default atlas is used when there is no level data, no atlas id, or the lookup
			// leaves the renderer without an atlas.
			if (levelData == null || levelData.LoadingAtlasId == null) {
				_spriteRenderer.SetAtlas(_defaultAtlas, null);
			} else {
				_spriteRenderer.SetAtlas(GameCore.GetSpriteAtlas(levelData.LoadingAtlasId, false), null);
				if (_spriteRenderer.Atlas == null) {
					_spriteRenderer.SetAtlas(_defaultAtlas, null);
				}
			}

			// Captured at show time so the fade can scale the volume down from these values.
			_startSoundVolumeFactor = GameCore.SoundSystem.SoundVolumeFactor;
			_startMusicVolumeFactor = GameCore.SoundSystem.MusicVolumeFactor;
		}

		public void ShowToMainMenu() {
			// Show clears _fadeToMainMenu, so the flag has to be set after calling it.
			Show(null, false);
			_fadeToMainMenu = true;
		}

		public void Hide() {
			// The guard keeps repeated calls from restarting a fade-out that is already running or
			// finished.
			if (State != MissionScreenStateEnum.Hidding && State != MissionScreenStateEnum.Hidden) {
				_targetFadePercentage = 0;
				State = MissionScreenStateEnum.Hidding;
				GameCore.SoundSystem.SoundVolumeFactor = 1;
				GameCore.SoundSystem.MusicVolumeFactor = 1;
			}
		}

		public void Update(float elapsedTime) {
			if (_ignoreFrame) {
				_ignoreFrame = false;
				return;
			}
			if (State == MissionScreenStateEnum.Showing) {
				// A factor of 1 at no fade falls to 1 minus the starting factor at full fade. For
				// example, a start of 0.8 at half fade gives 1 − 0.4 = 0.6.
				GameCore.SoundSystem.SoundVolumeFactor = 1 - (_startSoundVolumeFactor * _fadePercentage);
				GameCore.SoundSystem.MusicVolumeFactor = 1 - (_startMusicVolumeFactor * _fadePercentage);
			}
			// The state advances only when this call reports that the fade has reached its target.
			if (Utils.ChangeValueToTarget(ref _fadePercentage, _targetFadePercentage, 2*elapsedTime)) {
				switch (State) {
					case MissionScreenStateEnum.Hidding:
						State = MissionScreenStateEnum.Hidden;
						// The main menu takes priority over the shop. Going back to it also clears
						// the loaded level.
						if (_fadeToMainMenu) {
							GameCore.GameLevel.ClearAll();
							GameJnG.MainMenu.Show();
						} else if (_fadeToShop) {
							GameJnG.ShopMenu.Show();
						}
						return;
					case MissionScreenStateEnum.Showing:
						State = MissionScreenStateEnum.Visible;
						return;
					// Reached on a later Update while the fade stays at 1, so at least one fully
					// opaque frame is drawn before the blocking load.
					case MissionScreenStateEnum.Visible:
						GameCore.SoundSystem.StopAll();
						_gameCore.SetTimeFactor(1);
						// A failed level load falls back to the shop path below.
						if (_levelData != null && !GameCore.LoadGameLevel(_levelData, false)) {
							_fadeToShop = true;
						}
						if (!_fadeToMainMenu) {
							// Also covers Show(null, false). Setting _fadeToShop makes the Hidden
							// transition open the shop menu.
							if (_levelData == null || _fadeToShop) {
								GameCore.LoadGameLevel(GameJnG.Campaign.GetShopLevelFileName(GameJnG.StageNumber), null, true);
								GameCore.Editor.SetLevel(GameCore.GameLevel);
								_fadeToShop = true;
							}
						}
						_ignoreFrame = true;
						Hide();
						return;
					default:
						return;
				}
			}
		}		

		public void Draw() {
			_gameCore.GraphicsDevice.SetRenderTarget(GameCore.ScreenRenderTarget);
			// Alpha follows the fade, so 0.5 gives 127.
			Color color = new Color(255, 255, 255, (int)(255f * _fadePercentage));
			_spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, null, GameCore.ViewPortMatrix);
			Transformation transf = Transformation.CreateByPosition(GameCore.VIRTUAL_SCREEN_WIDTH/2, GameCore.VIRTUAL_SCREEN_HEIGHT/2);
			_spriteRenderer.Frame = 0;
			_spriteRenderer.Color = color;
			_spriteRenderer.Draw(transf, _spriteBatch, BlendModeEnum.Normal);
			_spriteBatch.End();
		}		
	}
}
