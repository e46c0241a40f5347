/*
 * Renders and drives the mission-select screen of the shop menu: a horizontally scrolling map with
 * one planet for each visible level of the stages unlocked so far, over a scrolling sky, a
 * mirrored grid, a sweeping grid light and a drifting star field. ActualizeCampaign builds the
 * level list and the scroll range that Show, Update and the draw methods all read, so it has to
 * run before them. Show and Hide start a fade that UpdateShowHide advances. Update runs each
 * frame: input, drag scrolling, planet hit-testing, eased scrolling, sky wrap, grid light and
 * stars. The single value _planetScrollX places every planet, moves the sky and star field with
 * parallax, and feeds the drag fling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using System;
using System.Collections.Generic;

using SyreVel.JnG;
using System.Linq;

namespace SyreVel.Menu
{
	public class ScreenMission : ShopMenuSection
	{
		/// <summary>
		/// Moves through Showing, Visible, Hiding and Hidden; input is read only while Visible, and
		/// Update stops right after the fade step while Hidden.
		/// </summary>
		public ShopMenuState State;
		/// <summary>
		/// Fade amount from 0 (hidden) to 1 (shown), moved at 3 per second, so a full fade takes
		/// about a third of a second; it scales every alpha here, the grid height, the frame slide
		/// and the star brightness.
		/// </summary>
		public float ShowHidePercentage;

		private ShopMenu _shopMenu;

		/// <summary>
		/// Screen Y that planet map positions are offset from in GetPlanetPosition and in the
		/// selector drawing.
		/// </summary>
		const int _mapCenterY = 380;

		private SpriteAtlas _atlasSky;
		private SpriteAtlas _atlasGrid;
		private SpriteAtlas _atlasPlanet;
		private SpriteAtlas _atlasFrame;
		private SpriteAtlas _atlasPlenetInfo;

		/// <summary>
		/// Sky offset, kept between -2048 and 0 by the wrap in Update so the two 1024-wide sky
		/// frames tile without a gap.
		/// </summary>
		private float _skyScrollX = 0;
		/// <summary>
		/// Planets are drawn at 960 - scroll + map X, so this value equals the map X of the planet
		/// centered on the 1920-wide screen.
		/// </summary>
		private float _planetScrollX = 0;
		/// <summary>
		/// Lowest and highest map X among visible planets, set in ActualizeCampaign; scrolling and
		/// flinging are clamped to it.
		/// </summary>
		private IntRange _planetScrollRange;
		private float _oldPlanetScrollX = 0;
		private float _targetPlanetScrollX = 0;
		/// <summary>
		/// Scroll change made in the last Update; ParseInput reads it one frame later because it is
		/// computed at the end of Update.
		/// </summary>
		private float _dragDeltaX = 0;
		/// <summary>
		/// Peak recent drag speed, kept while the drag continues in one direction and decayed
		/// otherwise; turned into a fling when the button is released.
		/// </summary>
		private float _maxDragDeltaX = 0;

		/// <summary>
		/// Level chosen on the map; the selector eases toward it and the info panel previews it.
		/// </summary>
		public LevelData CurrentLevelData = null;
		/// <summary>
		/// Level highlighted by mouse hover or by keyboard moves; Select acts on it.
		/// </summary>
		public LevelData MouseSelectedLevelData = null;
		private Vector2 _targetPlanetSelectorPosition;
		private Vector2 _planetSelectorPosition;
		private float _mouseSelectorTimer = 0;

		public bool IsDraggingPlanets
		{
			get;
			private set;
		}

		private bool _isCursorOnMap = false;
		/// <summary>
		/// X holds scroll plus cursor X at drag start, so scroll = X - cursor X keeps the grabbed
		/// point under the cursor.
		/// </summary>
		private Vector2 _dragOffset = new Vector2();

		private ShopObject _gridLightObject;
		private ShopObject _starFieldObject;

		private float _gridLightPosY;
		private float _targetGridLightPosY;
		private float _gridLightTimer;

		/// <summary>
		/// Holds the same particles as the star-field layer's front list; it is emptied and freed
		/// in ClearStarField.
		/// </summary>
		private List<Particle> _starFieldPartileList;

		/// <summary>
		/// Levels of all stages up to the current stage number, in campaign order; later entries
		/// are drawn last and win mouse hit tests.
		/// </summary>
		private List<LevelData> _levelDataList;

		public ScreenMission(ShopMenu shopMenu)
		{
			_shopMenu = shopMenu;
			Init();
		}

		/// <summary>
		/// Loads the atlases and creates the grid-light and star-field objects only when their part
		/// data exists; the star emitter is flagged IsEmitedByBehavior, and UpdateStarField fires
		/// it itself with an explicit Emit call.
		/// </summary>
		public void Init()
		{
			_atlasSky = GameCore.GetSpriteAtlas("mission_sky");
			_atlasGrid = GameCore.GetSpriteAtlas("map_grid");
			_atlasPlanet = GameCore.GetSpriteAtlas("map_planet");
			_atlasFrame = GameCore.GetSpriteAtlas("shop_mission_frame");
			_atlasPlenetInfo = GameCore.GetSpriteAtlas("shop_mission_planet_info");

			PartData partData = GameCore.GetPartData("shop_grid_light");
			if (partData != null)
			{
				_gridLightObject = new ShopObject(_shopMenu, _shopMenu.LayerMissionLight, GameObject.CreateByPartDataSimple(partData));
			}

			partData = GameCore.GetPartData("shop_star_field");
			if (partData != null)
			{
				_starFieldObject = new ShopObject(_shopMenu, _shopMenu.LayerMissionStarfield, GameObject.CreateByPartDataSimple(partData));
				if (_starFieldObject != null && _starFieldObject.MyObject.Emitter != null)
				{
					_starFieldObject.MyObject.Emitter.IsEmitedByBehavior = true;
				}
			}
		}

		/// <summary>
		/// Rebuilds the level list and scroll range, then swaps CurrentLevelData for the campaign's
		/// object with the same Id so later reference comparisons and IndexOf calls match.
		/// </summary>
		public void ActualizeCampaign()
		{
			_planetScrollRange = new IntRange();
			_levelDataList = new List<LevelData>();

			for (int stageIndex = 0; stageIndex < GameJnG.Campaign.StageDataList.Count; stageIndex++)
			{
				StageData stageData = GameJnG.Campaign.StageDataList[stageIndex];

				// Stops at the first stage numbered above the current one, so the stages are read
				// as ordered by Number; with StageNumber 2 and stages 1, 2 and 3, only the levels
				// of stages 1 and 2 are kept.
				if (stageData.Number > GameJnG.StageNumber)
				{
					break;
				}

				foreach (LevelData levelData in stageData.LevelDataList)
				{
					_levelDataList.Add(levelData);
				}
			}

			foreach (LevelData levelData in _levelDataList)
			{
				if (levelData.IsVisible)
				{
					// The cast drops the fractional part of X, so a planet at 120.7 widens the
					// range only to 120.
					if (_planetScrollRange.From > levelData.PlanetMapPosition.X)
					{
						_planetScrollRange.From = (int)levelData.PlanetMapPosition.X;
					}
					if (_planetScrollRange.To < levelData.PlanetMapPosition.X)
					{
						_planetScrollRange.To = (int)levelData.PlanetMapPosition.X;
					}
				}
			}

			if (CurrentLevelData != null)
			{
				CurrentLevelData = GameJnG.Campaign.GetLevelData(CurrentLevelData.Id);
			}
		}

		/// <summary>
		/// Picks the first visible level of the stage that has no stats or no campaign finish; when
		/// every visible level has one, it falls back to the stage's last level whether visible or
		/// not. It does nothing for an unknown or empty stage.
		/// </summary>
		public void SelectUnfinishedStageLevel(int stageNumber)
		{
			StageData stageData = GameJnG.Campaign.GetStageData(stageNumber);

			if (stageData == null || stageData.LevelDataList.IsNullOrEmpty())
			{
				return;
			}

			LevelStats levelStats;

			foreach (LevelData levelData in stageData.LevelDataList)
			{
				if (GameJnG.TryGetLevelStats(levelData, out levelStats) == false || levelStats.FinishCountInCampaign == 0)
				{
					if (levelData.IsVisible)
					{
						CurrentLevelData = levelData;
						return;
					}
				}
			}

			CurrentLevelData = stageData.LevelDataList[stageData.LevelDataList.Count - 1];
		}

		/// <summary>
		/// Orders the visible levels by map X and returns the one to the right, wrapping to the
		/// leftmost; with planets at X 0, 400 and 900 and the current one at 900, it returns the
		/// one at 0. A null or hidden current level gives IndexOf -1, which also returns the
		/// leftmost. At least one visible level is expected.
		/// </summary>
		public LevelData GetNextLevelData(LevelData currLevelData)
		{
			List<LevelData> levelDataList = new List<LevelData>(
				this._levelDataList.Where(ld => ld.IsVisible).OrderBy(ld => ld.PlanetMapPosition.X));
			int levelIndex = levelDataList.IndexOf(currLevelData);

			if (levelIndex < levelDataList.Count - 1)
			{
				return levelDataList[levelIndex + 1];
			}

			return levelDataList[0];
		}

		/// <summary>
		/// Mirror of GetNextLevelData: the left neighbour, wrapping to the rightmost; an index of 0
		/// or -1 (not found) both return the last one.
		/// </summary>
		public LevelData GetPreviousLevelData(LevelData currLevelData)
		{
			List<LevelData> levelDataList = new List<LevelData>(
				this._levelDataList.Where(ld => ld.IsVisible).OrderBy(ld => ld.PlanetMapPosition.X));
			int levelIndex = levelDataList.IndexOf(currLevelData);

			if (levelIndex > 0)
			{
				return levelDataList[levelIndex - 1];
			}

			return levelDataList[levelDataList.Count - 1];
		}

		/// <summary>
		/// Starts the fade-in on the last unfinished stage and resets the grid light to wait 1 to 5
		/// seconds below the screen at Y 1180.
		/// </summary>
		public void Show()
		{
			GameJnG.SetStage(GameJnG.GetLastUnFinishedStage().Number);

			if (this.State != ShopMenuState.Visible)
			{
				this.State = ShopMenuState.Showing;
			}

			// Scroll starts far left of the target, so the planets slide in while Update eases
			// toward the target.
			_planetScrollX = -1000;
			if (CurrentLevelData != null)
			{
				_targetPlanetScrollX = CurrentLevelData.PlanetMapPosition.X;
			}
			else
			{
				_targetPlanetScrollX = 0;
			}
			_shopMenu.PanelInfo.IsStartButtonSelected = false;
			_shopMenu.PanelTopButtons.SelectButton(0, true);

			_gridLightTimer = Utils.GetRandom(1f, 5f);
			_gridLightPosY = 1180;
			_targetGridLightPosY = -100;

			// With no chosen level, the cursor goes to the level after GameCore.GameLevel's level
			// in map order; SetCursorLevelData sets CurrentLevelData, so the next check normally
			// snaps the selector straight onto it.
			if (CurrentLevelData == null)
			{
				this.SetCursorLevelData(this.GetNextLevelData(GameCore.GameLevel.LevelData));
			}
			else
			{
				this.SetCursorLevelData(this.CurrentLevelData);
			}

			if (CurrentLevelData != null)
			{
				_planetSelectorPosition = CurrentLevelData.PlanetMapPosition;
			}
			else
			{
				_planetSelectorPosition = new Vector2(-1000, 0);
			}
		}

		/// <summary>
		/// Starts the fade-out unless already hidden and clears the preview; the star field is
		/// freed only once the fade reaches Hidden.
		/// </summary>
		public void Hide()
		{
			if (this.State != ShopMenuState.Hidden)
			{
				this.State = ShopMenuState.Hiding;
			}

			_shopMenu.PanelInfo.SetPreviewLevel(null);
		}

		public void SetTexts()
		{
		}

		/// <summary>
		/// The sound plays only when the highlight changes to a level, not when it is cleared;
		/// focus moves to this section on every call, including with null.
		/// </summary>
		public void SetMouseSelectedLevelData(LevelData levelData)
		{
			if (this.MouseSelectedLevelData != levelData)
			{
				if (levelData != null)
				{
					GameCore.PlaySound("menu_item_select", 100, 0f, false);
				}
				this.MouseSelectedLevelData = levelData;
			}

			_shopMenu.ChangeFocus(this);
		}

		/// <summary>
		/// A null level is ignored, so the current choice, preview and scroll target stay as they
		/// were.
		/// </summary>
		public void SetCursorLevelData(LevelData levelData)
		{
			if (levelData != null)
			{
				CurrentLevelData = levelData;
				_shopMenu.PanelInfo.SetPreviewLevel(levelData);
				_targetPlanetScrollX = CurrentLevelData.PlanetMapPosition.X;
			}
		}

		/// <summary>
		/// Reads map input: left/right moves the cursor between planets, up/down moves between the
		/// map, the top buttons and the start button, Select confirms, and the mouse drags the map
		/// with a fling on release. It clears the highlight and returns while the screen is not
		/// Visible or any popup is open.
		/// </summary>
		protected void ParseInput(float elapsedTime)
		{
			if (this.State != ShopMenuState.Visible)
			{
				MouseSelectedLevelData = null;
				return;
			}

			if (GameJnG.PopupMenuOptions.State != ShopMenuState.Hidden)
			{
				MouseSelectedLevelData = null;
				return;
			}

			if (_shopMenu.IsAnyPopupMenuVisible)
			{
				MouseSelectedLevelData = null;
				return;
			}

			if (_shopMenu.FocusSection == this)
			{
				if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft))
				{
					this.SetCursorLevelData(GetPreviousLevelData(CurrentLevelData));
					MouseSelectedLevelData = this.CurrentLevelData;
					_shopMenu.PanelInfo.IsStartButtonSelected = false;
				}
				else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight))
				{
					this.SetCursorLevelData(GetNextLevelData(CurrentLevelData));
					MouseSelectedLevelData = this.CurrentLevelData;
					_shopMenu.PanelInfo.IsStartButtonSelected = false;
				}
			}

			// With no top button selected, Up from the start button returns to the map with the
			// current planet highlighted; otherwise it moves to the first top button and drops the
			// highlight.
			if (_shopMenu.PanelTopButtons.SelectedButtonIndex < 0 && _shopMenu.KeyPressed(ShopMenuKeys.MoveUp))
			{
				if (_shopMenu.PanelInfo.IsStartButtonSelected)
				{
					SetMouseSelectedLevelData(this.CurrentLevelData);
					_shopMenu.PanelInfo.IsStartButtonSelected = false;
				}
				else
				{
					_shopMenu.PanelTopButtons.SelectButton(0, true);
					SetMouseSelectedLevelData(null);
				}
			}
			else if (_shopMenu.PanelTopButtons.SelectedButtonIndex < 0 && _shopMenu.PanelInfo.IsStartButtonSelected == false &&
					 _shopMenu.KeyPressed(ShopMenuKeys.MoveDown))
			{
				_shopMenu.PanelTopButtons.SelectButton(-1, true);
				_shopMenu.PanelInfo.IsStartButtonSelected = true;
				_shopMenu.ChangeFocus(_shopMenu.PanelInfo);
				SetMouseSelectedLevelData(null);
			}

			if (MouseSelectedLevelData != null)
			{
				if (_shopMenu.KeyPressed(ShopMenuKeys.Select))
				{
					SetCursorLevelData(MouseSelectedLevelData);
					// With a keyboard or gamepad, Select moves focus to the start button; with a
					// mouse, a single click only chooses the planet, and a double click chooses it
					// and starts the level.
					if (_shopMenu.CurrentController != GameInput.ControllerTypeEnum.Mouse)
					{
						_shopMenu.ChangeFocus(_shopMenu.PanelInfo);
						if (MouseSelectedLevelData != null)
						{
							SetMouseSelectedLevelData(null);
						}
						_shopMenu.PanelInfo.IsStartButtonSelected = true;
					}
					else if (GameInput.DoubleClick == true)
					{
						_shopMenu.ChangeFocus(_shopMenu.PanelInfo);
						if (MouseSelectedLevelData != null)
						{
							SetMouseSelectedLevelData(null);
						}
						_shopMenu.PanelInfo.DoOnButtonStartLevelClick(null);
					}
				}
			}
			else if (_isCursorOnMap && MouseSelectedLevelData == null &&
					GameInput.MousePressed(GameInput.MouseButton.Left) &&
					this.State == ShopMenuState.Visible)
			{
				IsDraggingPlanets = true;
				// Scroll 200 and cursor X 800 give offset 1000; moving the cursor to 700 then
				// makes Update set scroll 300.
				_dragOffset = new Vector2(_planetScrollX + _shopMenu.Cursor.Position.X, _shopMenu.Cursor.Position.Y);
			}

			if (GameInput.MouseDown(GameInput.MouseButton.Left) == false)
			{
				if (IsDraggingPlanets == true)
				{
					// The fling applies only when released inside the range, not in the
					// overscroll; a peak of 20 adds 300 to the target, capped at ±1000, and the
					// target is then clamped to the range.
					if ((_planetScrollX > _planetScrollRange.From && _planetScrollX < _planetScrollRange.To))
					{
						_targetPlanetScrollX += Utils.Clamp(_maxDragDeltaX * 15f, -1000, 1000);
						_targetPlanetScrollX = Utils.Clamp(_targetPlanetScrollX, _planetScrollRange.From, _planetScrollRange.To);
					}

					_maxDragDeltaX = 0;
					IsDraggingPlanets = false;
				}
			}
			else
			{
				// The peak takes the new delta when it is larger in the same direction or when the
				// direction flips; otherwise it decays toward zero at 200 units per second, so a
				// pause before release weakens the fling.
				if (_maxDragDeltaX >= 0 && _dragDeltaX > 0 && _dragDeltaX > _maxDragDeltaX ||
					_maxDragDeltaX <= 0 && _dragDeltaX < 0 && _dragDeltaX < _maxDragDeltaX ||
					_maxDragDeltaX <= 0 && _dragDeltaX > 0 ||
					_maxDragDeltaX >= 0 && _dragDeltaX < 0)
				{
					_maxDragDeltaX = _dragDeltaX;
				}
				else
				{
					Utils.ChangeValueToTarget(ref _maxDragDeltaX, 0, 200 * elapsedTime);
				}
			}
		}

		/// <summary>
		/// Priority is hover, then dragging, then on-map; off the map or while a popup is shown,
		/// the cursor type is left as it is.
		/// </summary>
		private void UpdateCursorType()
		{
			if (_shopMenu.IsAnyPopupMenuVisible)
			{
				return;
			}

			if (MouseSelectedLevelData != null)
			{
				_shopMenu.CursorType = CursorTypeEnum.Select;
			}
			else if (this.IsDraggingPlanets)
			{
				_shopMenu.CursorType = CursorTypeEnum.DragHorizontalyPressed;
			}
			else if (_isCursorOnMap == true)
			{
				_shopMenu.CursorType = CursorTypeEnum.DragHorizontalyHover;
			}
		}

		public override void CancelCursorSelection()
		{
			base.CancelCursorSelection();
		}

		/// <summary>
		/// Destroys the star particles, replaces the layer's owning front list with a fresh one,
		/// then frees the aliasing list; setting it to null makes UpdateStarField emit and scatter
		/// again the next time it runs.
		/// </summary>
		private void ClearStarField()
		{
			if (this._starFieldPartileList != null)
			{
				foreach (Particle particle in this._starFieldPartileList)
				{
					particle.Destroy();
				}

				GameCore.Allocator.DeleteOwningParticleList(_shopMenu.LayerMissionStarfield.ParticleListFront);
				_shopMenu.LayerMissionStarfield.ParticleListFront = GameCore.Allocator.GetParticleList();

				GameCore.Allocator.DeleteAliasingParticleList(_starFieldPartileList);
				_starFieldPartileList = null;
			}
		}

		/// <summary>
		/// ChangeValueToTarget returns true on reaching the target, which ends the Showing or
		/// Hiding phase; reaching Hidden also frees the stars.
		/// </summary>
		public void UpdateShowHide(float elapsedTime)
		{
			switch (this.State)
			{
				case ShopMenuState.Showing:
					if (Utils.ChangeValueToTarget(ref this.ShowHidePercentage, 1, 3f * elapsedTime))
					{
						this.State = ShopMenuState.Visible;
					}
					break;

				case ShopMenuState.Hiding:
					if (Utils.ChangeValueToTarget(ref this.ShowHidePercentage, 0, 3f * elapsedTime))
					{
						this.State = ShopMenuState.Hidden;
						ClearStarField();
					}
					break;
			}
		}

		/// <summary>
		/// Per-frame update; the fade step runs first, so a Hidden screen still finishes its
		/// fade-out before the early return.
		/// </summary>
		public void Update(float elapsedTime)
		{
			this.UpdateShowHide(elapsedTime);

			if (this.State == ShopMenuState.Hidden)
			{
				return;
			}

			this.ParseInput(elapsedTime);

			// The cursor counts as on the map only inside a fixed screen rectangle and only while
			// no top button is selected.
			if (_shopMenu.PanelTopButtons.SelectedButtonIndex < 0 && Utils.IsPointInFixedRect(_shopMenu.Cursor.Position, new Vector2(960, 355), 1880, 710))
			{
				_isCursorOnMap = true;
			}
			else
			{
				_isCursorOnMap = false;
			}

			if (IsDraggingPlanets)
			{
				// While dragging, the scroll may overshoot the range by up to 500; the target is
				// held at the range edge, so after release the map eases back. With range 0..3000,
				// dragging to -300 sets the target to 0.
				_planetScrollX = _dragOffset.X - _shopMenu.Cursor.Position.X;
				_planetScrollX = Utils.Clamp(_planetScrollX, _planetScrollRange.From - 500, _planetScrollRange.To + 500);

				if (_planetScrollX < _planetScrollRange.From)
				{
					_targetPlanetScrollX = _planetScrollRange.From;
				}
				else if (_planetScrollX > _planetScrollRange.To)
				{
					_targetPlanetScrollX = _planetScrollRange.To;
				}
				else
				{
					_targetPlanetScrollX = _planetScrollX;
				}
			}

			bool wasSelected = false;

			if (_shopMenu.IsAnyPopupMenuVisible == false && this.State != ShopMenuState.Hiding)
			{
				// Walks backwards so that, where planets overlap, the one drawn last in
				// DrawPlanets is the one picked.
				for (int levelDataIndex = _levelDataList.Count - 1; levelDataIndex >= 0; levelDataIndex--)
				{
					LevelData levelData = _levelDataList[levelDataIndex];

					if (levelData.IsVisible)
					{
						Vector2 levelPlanetPosition = this.GetPlanetPosition(levelData);

						if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse
							&& _isCursorOnMap
							&& Utils.GetDistance(_shopMenu.Cursor.Position, levelPlanetPosition) <= this.GetPlanetRadius(levelData))
						{
							this.SetMouseSelectedLevelData(levelData);
							wasSelected = true;
							break;
						}
					}
				}
			}

			// With a mouse, the highlight clears once no planet is under the cursor; with keys it
			// persists.
			if (wasSelected == false && _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
			{
				MouseSelectedLevelData = null;
			}

			if (!IsDraggingPlanets)
			{
				// The step is proportional to the remaining distance, clamped to 50..2000, times 5
				// per second: 1000 units away moves 5000 per second, while 10 away still moves 250
				// per second, so the approach does not stall.
				Utils.ChangeValueToTarget(ref _planetScrollX, _targetPlanetScrollX, Utils.Clamp(Math.Abs((_planetScrollX - _targetPlanetScrollX)), 50, 2000) * 5 * elapsedTime);
			}
			// The sky drifts left at 10 per second plus a quarter of this frame's planet scroll
			// for parallax; the wrap shifts by 2048, the width of two sky frames.
			_skyScrollX -= 10 * elapsedTime + ((_planetScrollX - _oldPlanetScrollX) / 4);
			if (_skyScrollX <= -1024 * 2)
			{
				_skyScrollX += 1024 * 2;
			}
			else if (_skyScrollX >= 0)
			{
				_skyScrollX -= 1024 * 2;
			}

			if (CurrentLevelData != null)
			{
				_targetPlanetSelectorPosition = CurrentLevelData.PlanetMapPosition;
				Utils.ChangeValueToTarget(ref _planetSelectorPosition, _targetPlanetSelectorPosition, 2000 * elapsedTime);
			}

			UpdateCursorType();

			_mouseSelectorTimer += elapsedTime;
			// Computed after the scroll has moved, so the next frame's ParseInput sees this
			// frame's drag speed.
			_dragDeltaX = _planetScrollX - _oldPlanetScrollX;
			_oldPlanetScrollX = _planetScrollX;

			// While lights are on, the grid light waits out its timer, then sweeps from Y 1180 to
			// -100 at 800 per second (about 1.6 s) and restarts with a 2 to 6 second wait.
			if (Options.IsLightsOn)
			{
				_gridLightTimer -= elapsedTime;
				if (_gridLightTimer <= 0)
				{
					if (Utils.ChangeValueToTarget(ref _gridLightPosY, _targetGridLightPosY, 800f * elapsedTime))
					{
						_gridLightPosY = 1180;
						_gridLightTimer = Utils.GetRandom(2, 6, false);
					}
					_gridLightObject.MyObject.Position = new Vector2(960, _gridLightPosY);
					_gridLightObject.Update(elapsedTime);
				}
			}

			UpdateStarField(elapsedTime);
		}

		/// <summary>
		/// The field spans the planet range plus one screen width: with To at 3000 it is 4920 wide,
		/// from -2460 to 2460.
		/// </summary>
		private void UpdateStarField(float elapsedTime)
		{
			float panelWidth = this._planetScrollRange.To + 1920;

			// An empty list counts as unseeded, so emission is retried on the next frame if no
			// particles came out.
			if (this._starFieldPartileList == null || this._starFieldPartileList.Count == 0)
			{
				this._starFieldObject.MyObject.Emitter.Emit(true); // Emmit particles only once

				this._starFieldPartileList = GameCore.Allocator.GetParticleList();
				this._starFieldPartileList.AddRange(this._shopMenu.LayerMissionStarfield.ParticleListFront);

				foreach (Particle particle in this._starFieldPartileList)
				{
					// Scatters the stars over the field; smaller stars move slower, so depth shows
					// through speed.
					particle.Position = Utils.GetRandomVector2(-panelWidth / 2, 0, panelWidth / 2, 700);
					particle.Scale = new Vector2(Utils.GetRandom(.5f, 1f));
					particle.StartupScale = particle.Scale;
					particle.Velocity = new Vector2(-50 * particle.Scale.X, 0);
					particle.StartupVelocity = particle.Velocity;
				}
			}
			else
			{
				// The field moves at a quarter of the planet scroll speed, another parallax layer.
				this._starFieldObject.SetPosition(new Vector2(this._planetScrollRange.To / 2 - this._planetScrollX / 4, 0));

				foreach (Particle particle in this._starFieldPartileList)
				{
					// Stars leaving past the left edge wrap 150 beyond the right edge at a new
					// random height.
					if (particle.Position.X < -panelWidth / 2 - 20)
					{
						particle.Position = new Vector2(panelWidth / 2 + 150, Utils.GetRandom(0, 700, false));
					}

					// Brightness is scale times fade, so half-size stars stay half as bright and
					// all stars fade with the screen.
					particle.SpriteColor = new Color(220, 240, 255, (int)(255 * Utils.Clamp((particle.Scale.X * this.ShowHidePercentage), 0, 1)));
					particle.StartupColor = particle.SpriteColor;
					particle.Color = particle.SpriteColor;
				}
			}
		}

		/// <summary>
		/// Scroll 500 and map position (500, -100) give screen position (960, 280), the horizontal
		/// centre.
		/// </summary>
		private Vector2 GetPlanetPosition(LevelData levelData)
		{
			return new Vector2(960 - _planetScrollX, _mapCenterY) + levelData.PlanetMapPosition;
		}

		/// <summary>
		/// Half the sprite frame width; Update uses it as the hit circle radius around the planet
		/// position.
		/// </summary>
		private float GetPlanetRadius(LevelData levelData)
		{
			return _atlasPlanet.GetFrameRectangle(levelData.PlanetNumber).Width / 2;
		}

		/// <summary>
		/// Draws each visible planet with its name and, where DebriefingMode is non-zero, an info
		/// panel with completion, finish count, secrets and a hitchhiker mark; a second batch draws
		/// the selection marker and the hover marker on top.
		/// </summary>
		public void DrawPlanets()
		{
			_shopMenu.SpriteBatchBegin(false);

			float alpha = ShowHidePercentage * _shopMenu.ShowHidePercentage;
			Color color = new Color(1, 1, 1, this.ShowHidePercentage * _shopMenu.ShowHidePercentage);
			Color brightNameColor = new Color(255, 255, 255);
			Color accessNameColor = new Color(255, 255, 20);
			Color alphaNumberColor = new Color(50, 255, 255);
			Vector2 fontScale = ShopMenu.FONT_SCALE_LABEL_SMALL;
			Transformation tf;

			foreach (LevelData levelData in this._levelDataList)
			{
				if (levelData.IsVisible)
				{
					tf = Transformation.CreateByPosition(this.GetPlanetPosition(levelData));

					_atlasPlanet.DrawFrame(_shopMenu.SpriteBatchNoLight, levelData.PlanetNumber, color, tf, BlendModeEnum.Normal);

					tf.Position.Y += levelData.PlanetInfoOffset;

					if (levelData.DebriefingMode != 0)
					{
						_atlasPlenetInfo.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, tf, BlendModeEnum.Additive);
					}
					tf.Position.Y += 10f;
					// The text key uses TextId, or the Id when TextId is null.
					string levelName = levelData.TextId == null ? levelData.Id : levelData.TextId;

					LevelStats levelStats;
					Color levelNameColor;

					if (levelData.IsHidden)
					{
						levelNameColor = accessNameColor;
					}
					else
					{
						levelNameColor = brightNameColor;
					}
					// The out call comes first in the condition, so levelStats is assigned before
					// it is checked for null further down.
					if (GameJnG.TryGetLevelStats(levelData, out levelStats) && levelStats.FinishCountInCampaign > 0 && levelData.DebriefingMode != 0)
					{
						_shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText(string.Format("level_name_{0}", levelName)).ToUpper(), tf.Position.X + 10f, tf.Position.Y, fontScale, levelNameColor, TextAlign.Left, 0, alpha, -1f, BlendModeEnum.Additive);
						tf.Position.Y += 18f;
						_shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, string.Format("{0}", TextBundle.GetText("shop_planet_completed")),
							tf.Position.X + 9f, tf.Position.Y + 8 - 13.5f * fontScale.Y, fontScale, new Color(20, 255, 10), TextAlign.Left, 0, alpha, -1f, BlendModeEnum.Additive);
						_atlasPlenetInfo.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, color, tf, BlendModeEnum.Additive);
						tf.Position.Y += 19f;
					}
					else
					{
						_shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText(string.Format("level_name_{0}", levelName)).ToUpper(), tf.Position.X + 10f, tf.Position.Y, fontScale, levelNameColor, TextAlign.Left, 0, alpha, -1f, BlendModeEnum.Additive);
						tf.Position.Y += 35f;
					}

					if (levelData.DebriefingMode != 0)
					{
						if (levelStats != null)
						{
							_shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, string.Format("{0}: {1}", TextBundle.GetText("shop_planet_finish_count"), levelStats.FinishCountInCampaign), tf.Position.X + 10f, tf.Position.Y, fontScale, alphaNumberColor, TextAlign.Left, 0, alpha, -1f, BlendModeEnum.Additive);
						}
						else
						{
							// Without stats, a fixed text is written where the finish count would
							// go.
							_shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, string.Format("{0}: \\90", TextBundle.GetText("shop_planet_finish_count")), tf.Position.X + 10f, tf.Position.Y, fontScale, alphaNumberColor, TextAlign.Left, 0, alpha, -1f, BlendModeEnum.Additive);
						}
						tf.Position.Y += 18f;

						int foundCount = 0;
						int maxFoundCount = 0;
						HashSet<int> foundNumbers = null;
						string secretFoundText;

						if (levelData.AvailableFindDictionary.ContainsKey("secret"))
						{
							foundNumbers = levelData.AvailableFindDictionary["secret"];
							// The maximum is the number of secrets the level offers; only found
							// numbers also in that set are counted, so with offered {1, 2, 3} and
							// found {2, 5} it shows 1 / 3.
							maxFoundCount = foundNumbers.Count;
						}
						if (levelStats != null)
						{
							if (levelStats.FindDictionary != null && levelStats.FindDictionary.ContainsKey("secret"))
							{
								foreach (int foundNumber in levelStats.FindDictionary["secret"])
								{
									if (foundNumbers != null && foundNumbers.Contains(foundNumber))
									{
										foundCount++;
									}
								}
							}
						}
						// Unfinished secret totals get an extra formatting prefix in the text.
						if (foundCount < maxFoundCount)
						{
							secretFoundText = string.Format("{0}: \\9{1} / {2}", TextBundle.GetText("shop_planet_secrets"), foundCount, maxFoundCount);
						}
						else
						{
							secretFoundText = string.Format("{0}: {1} / {2}", TextBundle.GetText("shop_planet_secrets"), foundCount, maxFoundCount);
						}
						_shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, secretFoundText, tf.Position.X + 10f, tf.Position.Y, fontScale, alphaNumberColor, TextAlign.Left, 0, alpha, -1f, BlendModeEnum.Additive);

						// hitchhiker
						int hhFoundCount = 0;
						Color hhColor = Color.Red;
						HashSet<int> hhFoundNumbers = null;

						// hhFoundCount holds the number of hitchhiker entries the level offers; a
						// mark is drawn only when there is at least one, red until any offered
						// number appears in the stats.
						if (levelData.AvailableFindDictionary.ContainsKey("hitchhiker"))
						{
							hhFoundNumbers = levelData.AvailableFindDictionary["hitchhiker"];
							hhFoundCount = hhFoundNumbers.Count;
						}
						if (levelStats != null)
						{
							if (levelStats.FindDictionary != null && levelStats.FindDictionary.ContainsKey("hitchhiker"))
							{
								foreach (int foundNumber in levelStats.FindDictionary["hitchhiker"])
								{
									if (hhFoundNumbers != null && hhFoundNumbers.Contains(foundNumber))
									{
										hhColor = alphaNumberColor;
										break;
									}
								}
							}
						}

						if (hhFoundCount > 0)
						{
							// The mark is placed right after the secrets text, using its measured
							// width scaled by the font scale.
							float xOff = _shopMenu.FontNoBorder.MeasureFont(secretFoundText, 0, -1).X * fontScale.X;
							_shopMenu.FontNoBorder.Write(_shopMenu.SpriteBatchNoLight, "  ✓", tf.Position.X + 10f + xOff, tf.Position.Y - 21f * fontScale.Y, fontScale * 1.75f, hhColor, TextAlign.Left, 0, alpha, -1f, BlendModeEnum.Additive);
						}
					}
				}
			}

			_shopMenu.SpriteBatchEnd(false);

			_shopMenu.SpriteBatchBegin(false);
			// The current marker is drawn at the eased _planetSelectorPosition, so it glides
			// between planets rather than jumping.
			if (CurrentLevelData != null)
			{
				tf = Transformation.CreateByPosition(this.GetPlanetPosition(CurrentLevelData));
				Vector2 selectorPos = new Vector2(960 - _planetScrollX, _mapCenterY) + _planetSelectorPosition;

				_shopMenu.AtlasSymbol.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, Transformation.CreateByPosition(selectorPos), BlendModeEnum.Additive);
			}

			// The hover marker turns at one radian per second and pulses its size by ±10 percent.
			if (MouseSelectedLevelData != null)
			{
				tf = Transformation.CreateByPosition(this.GetPlanetPosition(MouseSelectedLevelData));
				tf.Rotation = _mouseSelectorTimer;
				tf.Scale = new Vector2(1 + (float)Math.Sin(_mouseSelectorTimer * 5) * .1f);

				_shopMenu.AtlasSymbol.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, color, tf, BlendModeEnum.Additive);
			}

			_shopMenu.SpriteBatchEnd(false);
		}

		/// <summary>
		/// Draws the left frame from pieces 0 to 2 stacked downward and the right frame from pieces
		/// 3 to 5; both slide in from off-screen as the fade rises, the left one from 80 units left
		/// (at fade 0.5 it sits at X -41).
		/// </summary>
		public void DrawFrame()
		{
			_shopMenu.SpriteBatchBegin(true);
			Color color = new Color(1, 1, 1, this.ShowHidePercentage * _shopMenu.ShowHidePercentage);
			float frameWidth = 80;
			Transformation tf = Transformation.CreateByPosition(-(1 - this.ShowHidePercentage) * frameWidth - 1, 0);
			_atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 0, color, tf, BlendModeEnum.Default);

			tf.Position.Y += _atlasFrame.GetFrameRectangle(0).Height;
			_atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 1, color, tf, BlendModeEnum.Default);

			tf.Position.Y += _atlasFrame.GetFrameRectangle(1).Height;
			_atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 2, color, tf, BlendModeEnum.Default);

			frameWidth = 69;
			tf.Position = new Vector2(1920 - frameWidth + (1 - this.ShowHidePercentage) * frameWidth + 1, 0);
			_atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 3, color, tf, BlendModeEnum.Default);

			tf.Position.Y += _atlasFrame.GetFrameRectangle(3).Height;
			_atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 4, color, tf, BlendModeEnum.Default);

			tf.Position.Y += _atlasFrame.GetFrameRectangle(4).Height;
			_atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 5, color, tf, BlendModeEnum.Default);
			_shopMenu.SpriteBatchEnd(true);
		}

		/// <summary>
		/// Draw order sets the layering: sky, grid, star-field layer, planets with their markers,
		/// then the difficulty label on top.
		/// </summary>
		public void Draw()
		{
			_shopMenu.SpriteBatchBegin(false);

			int alpha = (byte)(255 * ShowHidePercentage * _shopMenu.ShowHidePercentage);
			Color color = new Color(alpha, alpha, alpha, alpha);
			Transformation tf = Transformation.CreateByPosition(_skyScrollX, 0);

			// Four 1024-wide tiles alternate sky frames 0 and 1 from the wrapped offset; tiles
			// wholly off-screen are skipped.
			if (tf.Position.X >= -1024 * 2)
			{
				_atlasSky.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, tf, BlendModeEnum.Normal);
			}
			tf.Position.X += 1024;

			if (tf.Position.X >= -1024)
			{
				_atlasSky.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, color, tf, BlendModeEnum.Normal);
			}
			tf.Position.X += 1024;

			if (tf.Position.X < 1024 * 2)
			{
				_atlasSky.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, tf, BlendModeEnum.Normal);
			}
			tf.Position.X += 1024;

			if (tf.Position.X < 1024 * 2)
			{
				_atlasSky.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, color, tf, BlendModeEnum.Normal);
			}

			_shopMenu.SpriteBatchEnd(false);

			GameCore.EffectLight.LayerBeginDraw(_shopMenu.LayerShop);
			GameCore.EffectLightBasic.LayerBeginDraw(_shopMenu.LayerShop);

			_shopMenu.SpriteBatchBegin(true);
			// The light factor is switched for the grid and set back afterward.
			GameCore.EffectLight.SetLightFactor(0, 0, 1f);
			color = new Color(255, 255, 255, (int)(.5f * alpha));
			tf = Transformation.CreateByPosition(480, 361);
			tf.Scale.Y = ShowHidePercentage;
			// The grid is one half drawn at 480 and a copy mirrored with Scale.X -1 at 1437; its
			// vertical scale follows the fade, so it opens from the middle.
			_atlasGrid.DrawFrame(_shopMenu.SpriteBatchLight, 0, color, tf, BlendModeEnum.Normal);

			tf.Position.X += 957;
			tf.Scale.X = -1;
			_atlasGrid.DrawFrame(_shopMenu.SpriteBatchLight, 0, color, tf, BlendModeEnum.Normal);
			_shopMenu.SpriteBatchEnd(true);
			GameCore.EffectLight.SetLightFactor(0, 1f, 0);

			_shopMenu.LayerMissionStarfield.Draw();
			this.DrawPlanets();

			_shopMenu.SpriteBatchBegin(false);

			// The backslash codes inside the text are formatting codes read by the font writer.
			string diffLabel = string.Format("\\3{0}: \\1{1} - {2} ",
				TextBundle.GetDifficultyLabel(GameJnG.GameMode),
				GameJnG.Difficulty,
				TextBundle.GetDifficultyName(GameJnG.Difficulty));

			_shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, diffLabel, 960, 670, ShopMenu.FONT_SCALE_LABEL, null, TextAlign.Center, 0, alpha / 255.0f, -1f, BlendModeEnum.Normal);

			_shopMenu.SpriteBatchEnd(false);
		}
	}
}
