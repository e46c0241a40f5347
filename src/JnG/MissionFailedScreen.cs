/*
 * Runs the mission-failed overlay: a white flash that fades the game's audio out, then a
 * separately loaded level with "mission failed" text, then a black fade, after which the game
 * either reloads the current level or leaves through the loading screen. SetState carries out the
 * side effects of entering a state, and Update moves the alpha values and calls SetState when a
 * fade reaches its target. The screen's own level is updated and drawn by pointing the static
 * GameCore.GameLevel at it and restoring the previous level right after, so anything that reads
 * that static during those calls sees this screen's level.
 */
namespace SyreVel.JnG
{
	public class MissionFailedScreen
	{
		private GameCore _gameCore;
		/// <summary>
		/// White overlay strength from 0 to 255. It rises to 255 during FlashToWhite and falls back
		/// to 0 during Showing.
		/// </summary>
		private float _flashAlpha;
		/// <summary>
		/// Opacity of the black overlay from 0 to 255. It rises only during Hidding.
		/// </summary>
		private float _fadeAlpha;
		/// <summary>
		/// Phase passed to Utils.Cos in Draw to pulse the prompt text. It keeps growing while the
		/// screen is Visible.
		/// </summary>
		private float _textAlphaFactor;
		/// <summary>
		/// Volume factors sampled when the flash starts. Both fades scale the audio down from these
		/// values.
		/// </summary>
		private float _startSoundVolumeFactor;
		private float _startMusicVolumeFactor;
		/// <summary>
		/// Set to false when input dismisses the screen. On entering Hidden it makes the current
		/// level reload instead of going through the loading screen.
		/// </summary>
		private bool _exitToShop;
		private SyreVel.Font.BMFont.BMFont _font;
		private Microsoft.Xna.Framework.Graphics.SpriteBatch _spriteBatch;
		public GameLevel Level;
		public MissionScreenStateEnum State { get; private set; }
		public MissionFailedScreen(GameCore gameCore)
		{
			_gameCore = gameCore;
			_font = GameCore.GetBMFont("shop_font", true);
			_spriteBatch = new Microsoft.Xna.Framework.Graphics.SpriteBatch(GameCore.GraphicsDeviceStatic);
			State = MissionScreenStateEnum.Hidden;
			Init();
		}
		/// <summary>
		/// Loads the screen's level with GameCore.GameLevel briefly pointing at it. If loading
		/// fails, Level becomes null, and Update and Draw then skip the level but still show the
		/// text and overlays.
		/// </summary>
		public void Init()
		{
			GameLevel previousLevel = GameCore.GameLevel;
			Level = new GameLevel();
			Level.Init();
			GameCore.GameLevel = Level;
			if (!Level.LoadFromFile("level/shop/mission_failed/level.txt", true))
			{
				GameCore.LogErr("Unable to load mission failed level", new object[0]);
				Level = null;
			}
			GameCore.GameLevel = previousLevel;
		}
		/// <summary>
		/// Runs the entry actions for the new state before storing it. Visible and Hidding have no
		/// case here, so entering them only changes State.
		/// </summary>
		public void SetState(MissionScreenStateEnum state)
		{
			switch (state)
			{
				case MissionScreenStateEnum.FlashToWhite:
					_flashAlpha = 0f;
					_fadeAlpha = 0f;
					GameJnG.CancelFinishLevel();
					// No volume is sampled for Hidding, so the closing fade also scales from these
					// values.
					_startSoundVolumeFactor = GameCore.SoundSystem.SoundVolumeFactor;
					_startMusicVolumeFactor = GameCore.SoundSystem.MusicVolumeFactor;
					break;
				case MissionScreenStateEnum.Showing:
				{
					// The game level is cleared and all sound stopped before the screen's level is
					// reloaded. Volumes return to full because the flash had faded them to zero.
					_gameCore.SetTimeFactor(1f);
					GameCore.GameLevel.Clear();
					GameCore.SoundSystem.StopAll();
					if (Level != null)
					{
						GameLevel previousLevel = GameCore.GameLevel;
						GameCore.GameLevel = Level;
						Level.Reload(null, false);
						Level.Camera.Position = Microsoft.Xna.Framework.Vector2.Zero;
						GameCore.GameLevel = previousLevel;
					}
					GameCore.SoundSystem.MusicVolumeFactor = 1f;
					GameCore.SoundSystem.SoundVolumeFactor = 1f;
					break;
				}
				case MissionScreenStateEnum.Hidden:
				{
					GameCore.SoundSystem.StopMusic();
					// A dismissal leads to the main menu on a first try and otherwise to the
					// loading screen. Without one, the current level is reloaded inside the
					// Loading phase.
					if (_exitToShop)
					{
						if (GameJnG.IsFirstLevelTry)
						{
							GameJnG.LoadingScreen.ShowToMainMenu();
						}
						else
						{
							GameJnG.LoadingScreen.Show(null, true);
						}
					}
					else
					{
						GameCore.SetGCPhase(GCPhase.Loading);
						GameCore.GameLevel.Reload(null, true);
						GameCore.SetGCPhase(GCPhase.Game);
					}
					GameCore.SoundSystem.SoundVolumeFactor = 1f;
					GameCore.SoundSystem.MusicVolumeFactor = 1f;
					break;
				}
			}
			State = state;
		}
		/// <summary>
		/// Sets State directly, without stopping music, reloading or restoring the volumes the way
		/// SetState(Hidden) does.
		/// </summary>
		public void SetHidden()
		{
			State = MissionScreenStateEnum.Hidden;
		}
		/// <summary>
		/// Each fade moves 400 alpha units per second, so going from 0 to 255 takes about 0.64 s.
		/// </summary>
		public void Update(float elapsedTime)
		{
			switch (State)
			{
				case MissionScreenStateEnum.FlashToWhite:
					if (Utils.ChangeValueToTarget(ref _flashAlpha, 255f, 400f * elapsedTime))
					{
						GameJnG.ClearLevelAchievedValues();
						SetState(MissionScreenStateEnum.Showing);
						break;
					}
					else
					{
						// At _flashAlpha 127.5 the factor is 0.5, so a starting sound factor of
						// 0.8 plays at 0.4.
						float volumeFactor = (255f - _flashAlpha) / 255f;
						GameCore.SoundSystem.SoundVolumeFactor = _startSoundVolumeFactor * volumeFactor;
						GameCore.SoundSystem.MusicVolumeFactor = _startMusicVolumeFactor * volumeFactor;
						break;
					}
				case MissionScreenStateEnum.Showing:
					if (Utils.ChangeValueToTarget(ref _flashAlpha, 0f, 400f * elapsedTime))
					{
						SetState(MissionScreenStateEnum.Visible);
					}
					break;
				case MissionScreenStateEnum.Hidding:
					if (Utils.ChangeValueToTarget(ref _fadeAlpha, 255f, 400f * elapsedTime))
					{
						SetState(MissionScreenStateEnum.Hidden);
					}
					else
					{
						float volumeFactor = (255f - _fadeAlpha) / 255f;
						GameCore.SoundSystem.SoundVolumeFactor = _startSoundVolumeFactor * volumeFactor;
						GameCore.SoundSystem.MusicVolumeFactor = _startMusicVolumeFactor * volumeFactor;
					}
					break;
				case MissionScreenStateEnum.Visible:
					// Both overlays stay cleared while the screen waits for input, and heroes are
					// kept from updating.
					_flashAlpha = 0f;
					_fadeAlpha = 0f;
					_textAlphaFactor += elapsedTime * 5f;
					GameCore.UpdateHeroes = false;
					// Input is ignored while the console is active, so typing there does not
					// dismiss the screen.
					if (!GameCore.Console.IsActive && (GameInput.AnySystemKeyPressed() || GameInput.AnyGamepadButtonPressedAll() || GameInput.AnyMouseButtonPressed()))
					{
						_exitToShop = false;
						SetState(MissionScreenStateEnum.Hidding);
					}
					break;
			}
			if (Level != null)
			{
				MissionScreenStateEnum state = State;
				// The screen's level runs only in Showing, Visible and Hidding. During the flash
				// the game level is still the one on screen.
				if (state != MissionScreenStateEnum.Hidden && state != MissionScreenStateEnum.FlashToWhite)
				{
					GameLevel previousLevel = GameCore.GameLevel;
					GameCore.GameLevel = Level;
					Level.Camera.SetViewPort(GameCore.MainViewPort);
					Level.Update(elapsedTime);
					GameCore.GameLevel = previousLevel;
				}
			}
		}
		public void Show()
		{
			SetState(MissionScreenStateEnum.FlashToWhite);
		}
		public void Hide()
		{
			SetState(MissionScreenStateEnum.Hidding);
		}
		public void Draw()
		{
			if (Level != null)
			{
				MissionScreenStateEnum state = State;
				if (state != MissionScreenStateEnum.Hidden && state != MissionScreenStateEnum.FlashToWhite)
				{
					GameLevel previousLevel = GameCore.GameLevel;
					GameCore.GameLevel = Level;
					// The level is drawn into the shared level render target before the text and
					// overlays are drawn on top.
					GameCore.GraphicsDeviceStatic.SetRenderTarget(GameCore.LevelRenderTarget);
					Level.Draw(true);
					GameCore.GameLevel = previousLevel;
				}
			}
			if (State != MissionScreenStateEnum.Hidden && State != MissionScreenStateEnum.FlashToWhite)
			{
				_spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend, null, null, null, null, new Microsoft.Xna.Framework.Matrix?(GameCore.ViewPortMatrix));
				// With a cosine between -1 and 1, the prompt's alpha swings between 0.2 and 1.0.
				float alpha = 0.6f - Utils.Cos(_textAlphaFactor) * 0.4f;
				// An x of 960 centres the text on the 1920-wide view space used by ViewPortMatrix.
				_font.Write(_spriteBatch, TextBundle.GetText("press_any_key_to_continue"), 960f, 985f, Microsoft.Xna.Framework.Vector2.One, new Microsoft.Xna.Framework.Color?(new Microsoft.Xna.Framework.Color(255, 255, 255)), TextAlign.Center, 0, alpha, -1f, BlendModeEnum.Normal);
				_font.Write(_spriteBatch, TextBundle.GetText("mission_failed"), 960f, 95f, new Microsoft.Xna.Framework.Vector2(2f), new Microsoft.Xna.Framework.Color?(new Microsoft.Xna.Framework.Color(255, 0, 0)), TextAlign.Center, 0, 1f, -1f, BlendModeEnum.Normal);
				_spriteBatch.End();
			}
			if (_flashAlpha > 0f)
			{
				GameCore.TriangleBatch.Begin(Microsoft.Xna.Framework.Graphics.BlendState.Additive, GameCore.ViewPortMatrix);
				// Additive blend with all channels set to _flashAlpha, so at 255 the whole view
				// turns white.
				GameCore.TriangleBatch.DrawRect(new Microsoft.Xna.Framework.Vector2(0f, 0f), new Microsoft.Xna.Framework.Vector2(1920f, 1080f), new Microsoft.Xna.Framework.Color((int)_flashAlpha, (int)_flashAlpha, (int)_flashAlpha, (int)_flashAlpha));
				GameCore.TriangleBatch.End();
			}
			if (_fadeAlpha > 0f)
			{
				GameCore.TriangleBatch.Begin(Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend, GameCore.ViewPortMatrix);
				// Alpha-blended black drawn last, so it covers the level and the text as it rises.
				GameCore.TriangleBatch.DrawRect(new Microsoft.Xna.Framework.Vector2(0f, 0f), new Microsoft.Xna.Framework.Vector2(1920f, 1080f), new Microsoft.Xna.Framework.Color(0, 0, 0, (int)_fadeAlpha));
				GameCore.TriangleBatch.End();
			}
		}
	}
}
