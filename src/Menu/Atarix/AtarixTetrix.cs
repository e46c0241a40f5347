/*
 * Runs a falling-block mini game inside the Atarix screen: a menu with a leaderboard, a grid-based
 * pit loaded from level files, falling bricks, per-brick combo key sequences that trigger special
 * pit effects, and an animated level change. Update dispatches on _tetrixState: the Game state
 * calls UpdateGamePit (input, gravity, row clearing), ComboEffect animates an overlay in
 * _effectPit before DoCombo rewrites _pit, and ChangingLevel wipes the pit before StartLevel loads
 * the next layout. The button handlers registered in RegisterEvents feed moves, rotations and
 * combo keys. _pit, the current and preview bricks and their position are shared by every update
 * and draw step. Draw renders the same state each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace SyreVel.Menu.Atarix
{
    public class AtarixTetrix : AtarixContent
    {
        /// <summary>
        /// Index of the level being played, starting at 0. It drives the fall speed in GetFallDelay
        /// and which brick types BuildBrickOfferByLevel offers. It is not wrapped, so it keeps
        /// growing past the number of defined layouts even though StartLevel wraps the dictionary
        /// key.
        /// </summary>
        public int CurrentLevelNumber;

        /// <summary>
        /// Pixel size of one pit cell on screen. Drawing code mixes SQUARE_W and SQUARE_H for both
        /// axes, which only works because the two are equal.
        /// </summary>
        private const int SQUARE_W = 14;
        private const int SQUARE_H = 14;
        /// <summary>
        /// The constructor sizes _pit and _effectPit from these values, while FlipPit, several
        /// combo effects and the level loader's row limit of 30 use them or their bounds directly.
        /// They must therefore match the arrays' dimensions for as long as the game runs.
        /// </summary>
        public static int PIT_HEIGHT = 31;
        public static int PIT_WIDTH = 12;

        /// <summary>
        /// Best score seen so far. SetState(Menu) raises it and uploads it when the finished run's
        /// score is at least this high.
        /// </summary>
        public int TopScore;
        /// <summary>
        /// While null, DrawLeaderBoard shows the "downloading" text instead of the table. When the
        /// list is set, the first seven entries are shown and missing slots are padded with
        /// placeholder rows.
        /// </summary>
        public List<JnG.LeaderboardEntry> LeaderBoardEntryList;
        public JnG.LeaderboardEntry LeaderBoardEntryMyUser;

        /// <summary>
        /// Screen modes. Update and Draw both switch on these, and only Game runs gravity, input
        /// parsing and row checks. GamePaused is entered and left only through the P key toggle in
        /// Update.
        /// </summary>
        public enum TetrixStateEnum
        {
            Menu = 0,
            Game,
            GamePaused,
            GameOver,
            ChangingLevel,
            ComboEffect
        }

        private TetrixStateEnum _tetrixState = TetrixStateEnum.Menu;
        private SpriteAtlas _atlas;
        private Vector2 _pitTopLeft;
        private TetrixBrick _currentBrick;
        private TetrixBrick _previewBrick;
        /// <summary>
        /// Pit cell of the top-left corner of the current brick's shape matrix, given as a column
        /// and a row. A new brick always spawns at column 4, row 0.
        /// </summary>
        private int _brickPosX, _brickPosY;
        /// <summary>
        /// _fallTimer counts down to the next one-row drop, and _fallDelay is the value it is reset
        /// to. _fallDelay becomes 0.025 s while the action button is held, and otherwise follows
        /// GetFallDelay.
        /// </summary>
        private float _fallTimer, _fallDelay;
        /// <summary>
        /// While this is above zero, UpdateGamePit skips input and gravity so the pit can shake
        /// after a combo. SetBrickPause only ever lengthens it.
        /// </summary>
        private float _brickPauseTimer;
        /// <summary>
        /// Shake offset added to the pit's drawing origin, and the per-axis countdowns that drive
        /// it. StartNewBrick resets both to zero.
        /// </summary>
        private Vector2 _pitQuakeOffset;
        private Vector2 _pitQuakeTimer;
        /// <summary>
        /// Brick types that CreatePreviewBrick picks from at random. It is rebuilt on every
        /// StartLevel.
        /// </summary>
        private List<TetrixBrick.TetrixBrickTypeEnum> _brickOffer;
        /// <summary>
        /// Seconds left before the partly typed combo sequence is discarded. Each PressComboKey
        /// resets it to 2 s, and Update clears _comboKeyList when it runs out.
        /// </summary>
        private float _comboKeyTimer;
        private int _score;
        /// <summary>
        /// Set false for each new brick and true once the action button is seen released. It keeps
        /// a hold carried over from the previous brick from fast-dropping the new one.
        /// </summary>
        private bool _wasActionKeyReleased;
        /// <summary>
        /// Auto-repeat countdowns for held left and right buttons. A click sets 0.15 s before the
        /// first repeat, and ParseInput then repeats every 0.05 s.
        /// </summary>
        private float _repeatLeftTimer, _repeatRightTimer;


        /// <summary>
        /// Colour for each pit or brick square value 0 to 15, looked up by GetSquareColor. Value 99
        /// marks placed bricks, which are drawn separately and never index this table.
        /// </summary>
        private static Color[] _colorArray = {
            new Color(255, 255, 0), new Color(0, 255, 0), new Color(0, 255, 255),
            new Color(82, 94, 254), new Color(255, 0, 255), new Color(255, 0, 0),
            new Color(255, 255, 255), new Color(86, 86, 86), new Color(192, 87, 0),
            new Color(0, 163, 0), new Color(0, 186, 255), new Color(0, 0, 255),
            new Color(182, 24, 173), new Color(184, 17, 0), new Color(170, 170, 170),
            new Color(40, 40, 40)
        };

        /// <summary>
        /// Cell grid indexed as [row, column] with row 0 at the top. A value of -1 means empty, 99
        /// is a square from a placed brick, and 0 to 98 is a square from the level layout or one
        /// created by a combo. CheckRows finishes the level once no value from 0 to 98 is left, so
        /// only layout-style squares count toward level completion.
        /// </summary>
        private int[,] _pit;
        /// <summary>
        /// Per-cell overlay colours for the current combo animation. PrepareCombo clears it to
        /// Transparent and then paints it, and several DoCombo branches treat any non-transparent
        /// cell as a target.
        /// </summary>
        private Color[,] _effectPit;
        /// <summary>
        /// Parallel per-row arrays: a 0.5 s blink countdown for full rows, and a flag that a row is
        /// already queued for removal. RemovePitRow shifts them together with the pit rows so they
        /// stay aligned.
        /// </summary>
        private float[] _rowBlinkTimerArray;
        private bool[] _rowToRemoveArray;

        /// <summary>
        /// Combo keys pressed so far for the current brick, coded 0 = up, 1 = right, 2 = down and 3
        /// = left, as sent by the button handlers.
        /// </summary>
        private List<int> _comboKeyList = new List<int>();

        /// <summary>
        /// Level layouts keyed by the number given in the level file. The keys need not be
        /// contiguous, but StartLevel picks a key by modulo over the count.
        /// </summary>
        private Dictionary<int, AtarixLevel> _levelDictionary;

        /// <summary>
        /// Level-change wipe: the phase (1 growing, 2 shrinking, 0 idle), how many rows from the
        /// top are covered, and the step timer, which advances one row every 0.02 s.
        /// </summary>
        private int _changingLevelPhase;
        private int _changingLevelRow;
        private float _changingLevelTimer;

        /// <summary>
        /// State of the running combo animation. _comboEffectBeginRow and _comboEffectEndRow bound
        /// the overlay rows being drawn, and _comboEffectTargetEndRow is where the animation stops.
        /// _comboEffectRemoveRow is a row that DoCombo must delete, or -1 for none.
        /// </summary>
        private TetrixBrick.TetrixBrickTypeEnum _comboEffectBrickType;
        private float _comboEffectTimer;
        private bool _isComboDone;
        private bool _wasComboUsed;
        private int _comboEffectBeginRow;
        private int _comboEffectEndRow;
        private int _comboEffectBeginCol;
        private int _comboEffectRemoveRow;
        private int _comboEffectTargetEndRow;
        /// <summary>
        /// Animation style chosen by PrepareCombo. 1 grows the drawn window downward and then
        /// shrinks it, 10 sweeps a single row downward, and any other value just waits for the
        /// timer.
        /// </summary>
        private int _comboEffectMode;
        /// <summary>
        /// Cell value that DoCombo writes for the sub_zero, kung_lao and cyrax combos. Values below
        /// 99 count as layout squares for level completion, while 99 counts as a placed brick.
        /// </summary>
        private int _comboEffectReplaceBrick;
        private BlendModeEnum _comboEffectBlendMode;
        private int _levelBrickCount; // количество сыгранных кирпичей на этом уровне
        /// <summary>
        /// Looping drop sound started while the action button is held. _fallSoundTimer keeps it
        /// playing for 0.2 s after release before StopFallSound ends it.
        /// </summary>
        private Sound.ISound2D _fallSound;

        private float _fallSoundTimer;

        /// <summary>
        /// Loads the sprite atlas, creates two placeholder menu entries that SetTexts later
        /// replaces with localized text, allocates both grids from PIT_HEIGHT and PIT_WIDTH, and
        /// reads the level file.
        /// </summary>
        public AtarixTetrix(Atarix atarix, ShopMenu shopMenu) : base(atarix, shopMenu)
        {
            _atlas = GameCore.GetSpriteAtlas("atarix_mortal_tetrix", false);
            _menuItemList = new List<string>();

            for (var i = 0; i < 2; i++)
            {
                _menuItemList.Add("---");
            }

            _pit = new int[PIT_HEIGHT, PIT_WIDTH];
            _effectPit = new Color[PIT_HEIGHT, PIT_WIDTH];

            _menuOffsetY = 130;
			
            LoadLevels();
        }

        /// <summary>
        /// Parses the content file into _levelDictionary. A main section keyed atarix_level with a
        /// non-negative number starts a new level, and a duplicate number replaces the earlier one
        /// after logging. Any other main section stops row collection until the next level section.
        /// If the file cannot be opened, the dictionary stays empty.
        /// </summary>
        public void LoadLevels()
        {
            AtarixLevel currentLevel = null;
            int currentRowNumber = 0;

            _levelDictionary = new Dictionary<int, AtarixLevel>();

            using (var iniFile = IniFile.OpenFromContent("ui/tetrix_level.txt"))
            {
                if (iniFile == null)
                {
                    return;
                }

                do
                {
                    if (iniFile.ValueType == IniFileValueType.MainSection)
                    {
                        if (iniFile.KeyEquals("atarix_level"))
                        {
                            // новый уровень

                            var level = iniFile.GetIntValue(-1);
                            if (level < 0)
                            {
                                iniFile.LogErr($"Wrong atarix level number [atarix_level = {iniFile.Value}]");
                            }
                            else
                            {
                                if (_levelDictionary.ContainsKey(level))
                                {
                                    iniFile.LogErr($"[atarix_level = {level}] already defined - replace previous values");
                                }
                                currentLevel = new AtarixLevel();
                                _levelDictionary[level] = currentLevel;
                            }
                        }
                        else
                        {
                            currentLevel = null;
                        }
                    }
                    else if (currentLevel != null)
                    {
                        // A row key with an id sets the row number directly. One without an id
                        // takes the previous number plus one. The counter is not reset when a new
                        // level section begins. For example, with no numbered row seen yet, the
                        // first unnumbered row gets 0 + 1 = 1, and "row[5]" followed by an
                        // unnumbered row gives rows 5 and 6.
                        if (iniFile.KeyEquals("row"))
                        {
                            // находка - строка в пропасти

                            if (iniFile.Id == null)
                            {
                                currentRowNumber++;
                            }
                            else
                            {
                                currentRowNumber = iniFile.GetIdIntValue(-1);
                            }

                            // Rows must lie in 0 to 30, which is PIT_HEIGHT - 1 for a 31-row pit.
                            // Out-of-range rows are logged and skipped.
                            if (currentRowNumber < 0 || currentRowNumber > 30)
                            {
                                iniFile.LogErr($"Wrong atarix row number ({currentRowNumber}')");
                            }
                            else
                            {
                                currentLevel.SetRowByStr(currentRowNumber, iniFile.Value);
                            }
                        }
                    }
                } while (iniFile.NextLine(true));
            }
        }

        /// <summary>
        /// Starts with seven base types and adds one more per level from level 1 to level 8. Level
        /// 0 therefore offers 7 types, level 3 offers 10, and level 8 or higher offers all 15. goro
        /// is never in this list; CreatePreviewBrick adds it separately.
        /// </summary>
        private void BuildBrickOfferByLevel()
        {
            _brickOffer = new List<TetrixBrick.TetrixBrickTypeEnum>();

            _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.raiden);
            _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.sub_zero);
            _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.scorpion);
            _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.sonya);
            _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.johny_cage);
            _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.liu_kang);
            _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.kano);

            if (CurrentLevelNumber > 0)
            {
                _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.sheeva);
            }
            if (CurrentLevelNumber > 1)
            {
                _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.baraka);
            }
            if (CurrentLevelNumber > 2)
            {
                _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.kung_lao);
            }
            if (CurrentLevelNumber > 3)
            {
                _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.mileena);
            }
            if (CurrentLevelNumber > 4)
            {
                _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.sindel);
            }
            if (CurrentLevelNumber > 5)
            {
                _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.drax);
            }
            if (CurrentLevelNumber > 6)
            {
                _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.cyrax);
            }
            if (CurrentLevelNumber > 7)
            {
                _brickOffer.Add(TetrixBrick.TetrixBrickTypeEnum.sektor);
            }
        }

        /// <summary>
        /// Loads a layout into _pit and resets the per-level state. The dictionary key is
        /// levelNumber modulo the number of layouts, so with layouts 0, 1 and 2, level 4 uses
        /// layout 1. If the layouts are not numbered 0 to count - 1, the computed key can be
        /// missing, and the method logs and returns without changing anything.
        /// </summary>
        public void StartLevel(int levelNumber)
        {
            var key = levelNumber % _levelDictionary.Count;
            if (!_levelDictionary.ContainsKey(key))
            {
                GameCore.LogErr($"Atarix level {key} is not defined");
                return;
            }

            var level = _levelDictionary[key];

            // Copies every cell of the chosen layout into the existing _pit array through
            // level.GetBrick, so the pit's size, not the layout's, sets the copy range.
            var pitHeight = _pit.GetUpperBound(0) + 1;
            var pitWidth = _pit.GetUpperBound(1) + 1;

            for (var y = 0; y < pitHeight; y++)
            {
                for (var x = 0; x < pitWidth; x++)
                {
                    _pit[y, x] = level.GetBrick(y, x);
                }
            }

            // The offer list and the fall delay both depend on CurrentLevelNumber, so it must be
            // set before BuildBrickOfferByLevel and GetFallDelay run.
            CurrentLevelNumber = levelNumber;

            BuildBrickOfferByLevel();

            _fallDelay = GetFallDelay();
            _fallTimer = _fallDelay;

            _levelBrickCount = 0;

            // Fresh arrays clear any blink or pending removal left from the previous level.
            _rowBlinkTimerArray = new float[_pit.GetLength(0)];
            _rowToRemoveArray = new bool[_pit.GetLength(0)];

            // Nulling the preview makes StartNewBrick create both a new current brick and a new
            // preview, so no brick from the previous level carries over.
            _previewBrick = null;
            StartNewBrick();

            _tetrixState = TetrixStateEnum.Game;

            GameCore.PlaySound("tetrix_start_level");
        }

        /// <summary>
        /// Subscribes the button handlers to the Atarix device events. Move, rotate and combo input
        /// arrive through these callbacks, while held-button repeats and fast drop are polled in
        /// ParseInput.
        /// </summary>
        public override void RegisterEvents()
        {
            _atarix.OnUpButtonClick += OnUpButtonClick;
            _atarix.OnDownButtonClick += OnDownButtonClick;
            _atarix.OnLeftButtonClick += OnLeftButtonClick;
            _atarix.OnRightButtonClick += OnRightButtonClick;
            _atarix.OnActionButtonClick += OnActionButtonClick;
            _atarix.OnOffButtonClick += OnOffButtonClick;
        }

        /// <summary>
        /// Seconds per one-row drop: 0.6 - 0.03 × level, never below 0.033. Level 0 gives 0.6 s,
        /// level 10 gives 0.3 s, and level 18 gives 0.06 s. From level 19 on, 0.6 - 0.57 = 0.03 is
        /// raised to the 0.033 floor.
        /// </summary>
        private float GetFallDelay()
        {
            return Math.Max(0.033f, 0.6f - CurrentLevelNumber * 0.03f);
        }

        /// <summary>
        /// In the menu, Up moves the selection and wraps from the first item to the last. In play,
        /// it rotates clockwise and also counts as combo key 0, so typing a combo moves the brick
        /// as a side effect.
        /// </summary>
        private void OnUpButtonClick()
        {
            if (_tetrixState == TetrixStateEnum.Menu)
            {
                if (_selectedMenuItemIndex > 0)
                {
                    _selectedMenuItemIndex--;
                }
                else
                {
                    _selectedMenuItemIndex = _menuItemList.Count - 1;
                }
                GameCore.PlaySound("atarix_menu");
            }
            else if (_tetrixState == TetrixStateEnum.Game)
            {
                TryRotateBrick(false);
                PressComboKey(0);
            }
        }

        private void OnDownButtonClick()
        {
            if (_tetrixState == TetrixStateEnum.Menu)
            {
                if (_selectedMenuItemIndex < _menuItemList.Count - 1)
                {
                    _selectedMenuItemIndex++;
                }
                else
                {
                    _selectedMenuItemIndex = 0;
                }
                GameCore.PlaySound("atarix_menu");
            }
            else if (_tetrixState == TetrixStateEnum.Game)
            {
                TryRotateBrick(true);
                PressComboKey(2);
            }
        }

        /// <summary>
        /// The click moves the brick one column at once and arms the repeat timer with a longer
        /// first delay of 0.15 s. ParseInput then keeps moving it every 0.05 s while the button
        /// stays down. Left is combo key 3.
        /// </summary>
        private void OnLeftButtonClick()
        {
            if (_tetrixState == TetrixStateEnum.Game)
            {
                _repeatLeftTimer = 0.15f;
                TryMoveBrick(-1, 0);
                PressComboKey(3);
            }
        }

        private void OnRightButtonClick()
        {
            if (_tetrixState == TetrixStateEnum.Game)
            {
                _repeatRightTimer = 0.15f;
                TryMoveBrick(1, 0);
                PressComboKey(1);
            }
        }

        /// <summary>
        /// Item 0 starts a new run through SetState(Game), which resets the score and loads level
        /// 0. Any other item returns to the Atarix main menu.
        /// </summary>
        protected override void OnMenuItemClick(int menuItem)
        {
            base.OnMenuItemClick(menuItem);
            if (menuItem == 0)
            {
                SetState(TetrixStateEnum.Game);
            }
            else
            {
                _atarix.SetContent(_atarix.ContentMainMenu);
            }
        }

        /// <summary>
        /// The action button picks the selected menu item, or leaves the game-over screen for the
        /// menu. During play it is not handled here; ParseInput polls it as a held fast-drop
        /// button.
        /// </summary>
        private void OnActionButtonClick()
        {
            if (_tetrixState == TetrixStateEnum.Menu)
            {
                OnMenuItemClick(_selectedMenuItemIndex);
            }
            else if (_tetrixState == TetrixStateEnum.GameOver)
            {
                SetState(TetrixStateEnum.Menu);
            }
        }

        /// <summary>
        /// Outside the menu, Off goes back to the menu, which through SetState records the score
        /// and may upload it. Inside the menu, Off leaves to the main menu.
        /// </summary>
        private void OnOffButtonClick()
        {
            if (_tetrixState == TetrixStateEnum.Menu)
            {
                _atarix.SetContent(_atarix.ContentMainMenu);
            }
            else
            {
                SetState(TetrixStateEnum.Menu);
            }
        }

        public override void SetTexts()
        {
            for (int i = 0; i < _menuItemList.Count; i++)
            {
                _menuItemList[i] = TextBundle.GetText($"tetrix_menu_item_{i}");
            }
        }

        /// <summary>
        /// Stores the new state first and then runs its entry actions. StartLevel, reached from
        /// Game, sets the state to Game again itself.
        /// </summary>
        private void SetState(TetrixStateEnum tetrixState)
        {
            _tetrixState = tetrixState;
            switch (tetrixState)
            {
                case TetrixStateEnum.Game:
                    _score = 0;
                    StartLevel(0);
                    break;
                case TetrixStateEnum.GameOver:
                    GameCore.PlaySound("tetrix_game_over");
                    break;
                // Phase 1 begins with zero rows covered. The wipe timer is not reset here, so the
                // first step happens as soon as any time left over from earlier has run down.
                case TetrixStateEnum.ChangingLevel:
                    _changingLevelPhase = 1;
                    _changingLevelRow = 0;
                    break;
                // Runs whenever a run ends or the menu is shown. The comparison is <=, so an equal
                // score is uploaded again, including 0 when both values are 0. The leaderboard is
                // downloaded again each time.
                case TetrixStateEnum.Menu:
                {
                    GameCore.PlaySound("tetrix_menu");
                    if (TopScore <= _score)
                    {
                        TopScore = _score;
                        GameCore.SteamManager.UploadTetrixLeaderboards(TopScore, CurrentLevelNumber);
                    }

                    GameCore.SteamManager.DownloadTetrixLeaderboard();
                }
                    break;
                default:
                    break;
            }
        }

        public override void Show()
        {
            base.Show();
            _selectedMenuItemIndex = 0;
            SetState(TetrixStateEnum.Menu);
        }

        /// <summary>
        /// Builds a rotated copy of the shape, then picks a position that keeps the brick's pivot
        /// cell in place. It applies a per-pivot-type nudge that depends on the direction and
        /// current rotation, and clamps the shape's bounding box inside the pit. The rotation is
        /// committed only if CheckBrickAtPosition accepts it. There is no second attempt, so a
        /// blocked rotation does nothing.
        /// </summary>
        private void TryRotateBrick(bool ccw)
        {
            var newBrick = new TetrixBrick();
            if (ccw)
            {
                newBrick.ShapeArray = Utils.RotateMatrixCounterClockwise(_currentBrick.ShapeArray);
            }
            else
            {
                newBrick.ShapeArray = Utils.RotateMatrixClockwise(_currentBrick.ShapeArray);
            }

            newBrick.GetPivot(out var pivotX, out var pivotY, out var pivotType);
            newBrick.PivotType = pivotType;

            // Moves the origin by the change in pivot offset so the pivot stays on the same pit
            // cell. For example, at column 4 with the old pivot in shape column 1 and the new one
            // in column 2, tryPosX = 4 + 1 - 2 = 3.
            var tryPosX = _brickPosX + _currentBrick.PivotX - pivotX;
            var tryPosY = _brickPosY + _currentBrick.PivotY - pivotY;

            // Extra one-cell shifts per pivot type and rotation state 0 to 3. Pivot types with no
            // case here get no shift.
            switch (newBrick.PivotType)
            {
                case 3:
                    if (ccw)
                    {
                        switch (_currentBrick.Rotation)
                        {
                            case 0:
                                tryPosY++;
                                break;
                            case 1:
                                tryPosX--;
                                break;
                            case 2:
                                tryPosY--;
                                break;
                            case 3:
                                tryPosX++;
                                break;
                        }
                    }
                    else
                    {
                        switch (_currentBrick.Rotation)
                        {
                            case 0:
                                tryPosX++;
                                break;
                            case 1:
                                tryPosY++;
                                break;
                            case 2:
                                tryPosX--;
                                break;
                            case 3:
                                tryPosY--;
                                break;
                        }
                    }
                    break;
                case 4:
                    if (ccw)
                    {
                        switch (_currentBrick.Rotation)
                        {
                            case 0:
                                tryPosX++;
                                break;
                            case 2:
                                tryPosY++;
                                break;
                            case 3:
                                tryPosX--;
                                break;
                        }
                    }
                    else
                    {
                        switch (_currentBrick.Rotation)
                        {
                            case 2:
                                tryPosX++;
                                break;
                            case 3:
                                tryPosX--;
                                tryPosY++;
                                break;
                        }
                    }
                    break;
                case 5:
                    if (ccw)
                    {
                        switch (_currentBrick.Rotation)
                        {
                            case 2:
                                tryPosX--;
                                break;
                            case 3:
                                tryPosX++;
                                break;
                        }
                    }
                    else
                    {
                        switch (_currentBrick.Rotation)
                        {
                            case 1:
                                tryPosX++;
                                break;
                            case 2:
                                tryPosX--;
                                break;
                        }
                    }
                    break;
                case 6:
                    if (ccw)
                    {
                        switch (_currentBrick.Rotation)
                        {
                            case 0:
                                tryPosX--;
                                break;
                            case 1:
                                tryPosX--;
                                break;
                            case 2:
                                tryPosX++;
                                break;
                            case 3:
                                tryPosX++;
                                break;
                        }
                    }
                    else
                    {
                        switch (_currentBrick.Rotation)
                        {
                            case 0:
                                tryPosX++;
                                break;
                            case 1:
                                tryPosX--;
                                break;
                            case 2:
                                tryPosX--;
                                break;
                            case 3:
                                tryPosX++;
                                break;
                        }
                    }
                    break;
            }

            // Clamps the origin so the whole bounding box fits, because CheckBrickAtPosition
            // rejects any cell outside the pit, even an empty one. With a 12-wide pit and a 3-wide
            // shape, tryPosX is limited to 0 to 9.
            tryPosX = Math.Min(Math.Max(0, tryPosX), _pit.GetLength(1) - newBrick.ShapeArray.GetLength(1));
            tryPosY = Math.Min(Math.Max(0, tryPosY), _pit.GetLength(0) - newBrick.ShapeArray.GetLength(0));

            if (CheckBrickAtPosition(newBrick, tryPosX, tryPosY))
            {
                _currentBrick.PivotX = pivotX;
                _currentBrick.PivotY = pivotY;
                _currentBrick.ShapeArray = newBrick.ShapeArray;
                _brickPosX = tryPosX;
                _brickPosY = tryPosY;

                // Rotation index wraps within 0 to 3: clockwise from 3 goes to 0, and
                // counter-clockwise from 0 goes to 3. The kick table above and the liu_kang and
                // kung_lao combos read this index.
                _currentBrick.Rotation += (ccw ? -1 : 1);
                if (_currentBrick.Rotation < 0)
                {
                    _currentBrick.Rotation = 3;
                }
                else if (_currentBrick.Rotation > 3)
                {
                    _currentBrick.Rotation = 0;
                }

                GameCore.PlaySound("tetrix_rotate_0");
            }
        }

        /// <summary>
        /// Moves the brick only when the whole shape fits at the new offset, otherwise leaves it
        /// unchanged. Gravity uses its own check instead of this method, so a failed move never
        /// places the brick.
        /// </summary>
        public void TryMoveBrick(int deltaX, int deltaY)
        {
            if (CheckBrickAtPosition(_currentBrick, _brickPosX + deltaX, (_brickPosY + deltaY)))
            {
                _brickPosX += deltaX;
                _brickPosY += deltaY;

                GameCore.PlaySound("tetrix_move_0");
            }
        }

        /// <summary>
        /// Scores one point per filled cell in the row, then shifts every row above it down by one,
        /// together with its blink timer and removal flag, and empties row 0. Removing a full
        /// 12-cell row adds 12.
        /// </summary>
        private void RemovePitRow(int rowNumber)
        {
            var squareCount = 0;
            for (var x = 0; x < _pit.GetLength(1); x++)
            {
                if (_pit[rowNumber, x] >= 0)
                {
                    squareCount++;
                }
            }
            AddScore(squareCount);

            // Works from the removed row upward so each row is copied before it is overwritten.
            // Row 0 has nothing above it and is cleared.
            for (var y = rowNumber; y >= 0; y--)
            {
                if (y == 0)
                {
                    _rowBlinkTimerArray[y] = 0;
                    _rowToRemoveArray[y] = false;
                }
                else
                {
                    _rowBlinkTimerArray[y] = _rowBlinkTimerArray[y - 1];
                    _rowToRemoveArray[y] = _rowToRemoveArray[y - 1];
                }

                for (var x = 0; x < _pit.GetLength(1); x++)
                {
                    if (y == 0)
                    {
                        _pit[y, x] = -1;
                    }
                    else
                    {
                        _pit[y, x] = _pit[y - 1, x];
                    }
                }
            }
        }

        /// <summary>
        /// Empties one cell and scores 1, but only if it was filled. Combo branches can therefore
        /// call it over whole overlay areas without scoring empty cells.
        /// </summary>
        private void RemoveSquare(int row, int col)
        {
            if (_pit[row, col] >= 0)
            {
                _pit[row, col] = -1;
                AddScore(1);
            }
        }

        /// <summary>
        /// Adds to the running score and unlocks the score achievement on every call once the total
        /// reaches 10000.
        /// </summary>
        private void AddScore(int deltaScore)
        {
            _score += deltaScore;
            if (_score >= 10000)
            {
                JnG.GameJnG.UnlockAchievement(JnG.GameAchievementEnum.ACH_TETRIX_SCORE);
            }
        }

        /// <summary>
        /// Marks newly full rows, counts the layout squares left, may start the level change, and
        /// then removes rows whose blink has finished. Called every frame in Game from
        /// UpdateGamePit.
        /// </summary>
        private void CheckRows(float elapsedTime)
        {
            var rowCount = 0;
            var numOfSquaresOnPit = 0;

            for (var row = 0; row < _pit.GetLength(0); row++)
            {
                var rowOk = true;
                for (var col = 0; col < _pit.GetLength(1); col++)
                {
                    if (_pit[row, col] < 0)
                    {
                        rowOk = false;
                    }
                    // Only values 0 to 98 are counted, so placed bricks (99) do not keep the level
                    // going. When the last layout square disappears, the level is finished.
                    if (_pit[row, col] >= 0 && _pit[row, col] < 99)
                    {
                        numOfSquaresOnPit++;
                    }
                }

                // A full row is marked once and given a 0.5 s blink. The flag stops it from being
                // counted and re-armed on the following frames while it blinks.
                if (rowOk && !_rowToRemoveArray[row])
                {
                    _rowBlinkTimerArray[row] = 0.5f;
                    _rowToRemoveArray[row] = true;
                    rowCount++;
                }
            }

            if (rowCount > 0)
            {
                GameCore.PlaySound("tetrix_row");
            }

            if (numOfSquaresOnPit <= 0)
            {
                SetState(TetrixStateEnum.ChangingLevel);
            }

            // Bonus only for several rows completed in the same frame: rowCount² × 8, which gives
            // 32 for two rows, 72 for three and 128 for four. This is added on top of the per-cell
            // points from RemovePitRow.
            if (rowCount > 1)
            {
                AddScore(rowCount * rowCount * 8);
            }

            // Scans from the bottom up, removing each flagged row whose blink countdown has
            // reached zero this frame.
            for (var row = _pit.GetLength(0) - 1; row >= 0; row--)
            {
                if (_rowToRemoveArray[row] && Utils.ChangeValueToTarget(ref _rowBlinkTimerArray[row], 0, elapsedTime))
                {
                    RemovePitRow(row);
                }
            }
        }

        /// <summary>
        /// Stops the drop sound if one is playing and forgets it, so a later press can start a new
        /// one.
        /// </summary>
        private void StopFallSound()
        {
            if (_fallSound != null)
            {
                _fallSound.Stop();
                _fallSound = null;
            }
        }

        /// <summary>
        /// Polls the held buttons. Action gives fast drop with its sound, and left and right give
        /// auto-repeat moves. Called from UpdateGamePit only when no brick pause is active.
        /// </summary>
        private void ParseInput(float elapsedTime)
        {
            if (_atarix.ButtonAction.IsPressed)
            {
                // Fast drop applies only after the button has been released once during this
                // brick. The fall timer is cut to 0.025 s right away so the speed-up takes effect
                // on the next frame rather than after the slow delay finishes.
                if (_wasActionKeyReleased)
                {
                    _fallDelay = 0.025f;
                    if (_fallTimer > _fallDelay)
                    {
                        _fallTimer = _fallDelay;
                    }

                    if (_fallSound == null)
                    {
                        _fallSound = GameCore.PlaySound("tetrix_fall");
                        _fallSoundTimer = 0.2f;
                    }
                }
            }
            else
            {
                // After release the sound runs on until its 0.2 s timer reaches zero. Each frame
                // the button is up also restores the level's normal fall delay.
                Utils.ChangeValueToTarget(ref _fallSoundTimer, 0f, elapsedTime);
                if (_fallSoundTimer == 0f)
                {
                    StopFallSound();
                }

                _wasActionKeyReleased = true;
                _fallDelay = GetFallDelay();
            }

            // The repeat timer counts down only while the button is held. Each time it runs out,
            // the brick moves one column and the timer is re-armed at 0.05 s.
            if (_atarix.ButtonLeft.IsPressed)
            {
                if (Utils.ChangeValueToTarget(ref _repeatLeftTimer, 0, elapsedTime))
                {
                    _repeatLeftTimer = 0.05f;
                    TryMoveBrick(-1, 0);
                }
            }

            if (_atarix.ButtonRight.IsPressed)
            {
                if (Utils.ChangeValueToTarget(ref _repeatRightTimer, 0, elapsedTime))
                {
                    _repeatRightTimer = 0.05f;
                    TryMoveBrick(1, 0);
                }
            }
        }

        /// <summary>
        /// Writes 99 into every pit cell where the shape has a positive value, at the current
        /// offset, then spawns the next brick. The cells are written without a bounds or overlap
        /// check, so callers must have a position inside the pit.
        /// </summary>
        private void PlaceBrick()
        {
            for (var y = 0; y < _currentBrick.ShapeArray.GetLength(0); y++)
            {
                for (var x = 0; x < _currentBrick.ShapeArray.GetLength(1); x++)
                {
                    if (_currentBrick.ShapeArray[y, x] > 0)
                    {
                        _pit[_brickPosY + y, _brickPosX + x] = 99;
                    }
                }
            }

            GameCore.PlaySound("tetrix_place_0");

            StartNewBrick();
        }

        /// <summary>
        /// One frame of play. It updates the shake offsets, computes the pit origin, runs input and
        /// gravity unless a brick pause is active, and always runs the row checks, so full rows
        /// keep blinking and clearing during a pause.
        /// </summary>
        public void UpdateGamePit(float elapsedTime)
        {
            base.Update(elapsedTime);

            // While its timer runs, each axis wobbles with a sine whose amplitude is 20 × timer
            // pixels: 10 px at 0.5 s, fading to zero. Once the timer reaches zero the last offset
            // is kept, and StartNewBrick resets it.
            if (!Utils.ChangeValueToTarget(ref _pitQuakeTimer.X, 0, elapsedTime))
            {
                _pitQuakeOffset.X = Utils.Sin((_pitQuakeTimer.X * 100)) * 20 * _pitQuakeTimer.X;
            }

            if (!Utils.ChangeValueToTarget(ref _pitQuakeTimer.Y, 0, elapsedTime))
            {
                _pitQuakeOffset.Y = Utils.Sin((_pitQuakeTimer.Y * 100)) * 20 * _pitQuakeTimer.Y;
            }

            // The pit's top-left screen position is a fixed offset from the Atarix device plus the
            // shake. The drawing methods and combo overlays all read this value.
            _pitTopLeft = _atarix.Position + new Vector2(-178 + _pitQuakeOffset.X, -236 + _pitQuakeOffset.Y);

            if (Utils.ChangeValueToTarget(ref _brickPauseTimer, 0, elapsedTime))
            {
                ParseInput(elapsedTime);

                if (_currentBrick != null)
                {
                    // Each time the fall timer expires, the brick drops one row. If it cannot, it
                    // is placed and StartNewBrick replaces _currentBrick.
                    if (Utils.ChangeValueToTarget(ref _fallTimer, 0, elapsedTime))
                    {
                        _fallTimer = _fallDelay;
                        if (CheckBrickAtPosition(_currentBrick, _brickPosX, _brickPosY + 1))
                        {
                            _brickPosY++;
                        }
                        else
                        {
                            PlaceBrick();
                        }
                    }
                }
            }

            CheckRows(elapsedTime);
        }

        private int GetPitHeight()
        {
            return _pit.GetLength(0);
        }

        private int GetPitWidth()
        {
            return _pit.GetLength(1);
        }

        /// <summary>
        /// Extends the input and gravity freeze to at least the given duration and never shortens a
        /// longer one. Combos pass their 0.5 s shake time so the brick waits for the shake to
        /// finish.
        /// </summary>
        private void SetBrickPause(float timer)
        {
            if (_brickPauseTimer < timer)
            {
                _brickPauseTimer = timer;
            }
        }

        /// <summary>
        /// Records a key for combo detection, restarts the 2 s typing window, and returns whether
        /// the sequence just completed and started a combo effect.
        /// </summary>
        private bool PressComboKey(int key)
        {
            _comboKeyList.Add(key);
            _comboKeyTimer = 2f;

            return CheckCombo();
        }

        /// <summary>
        /// Compares the typed keys with the start of the current brick's ComboKeyArray. On a
        /// mismatch the list is cleared, but the last key is kept if it equals the first combo key,
        /// so a fresh attempt can begin with the press that broke the old one. For combo [0,0,2],
        /// pressing 0,0,0 leaves [0]. A full-length match calls PrepareCombo.
        /// </summary>
        private bool CheckCombo()
        {
            if (_currentBrick.ComboKeyArray != null || _wasComboUsed)
            {
                var isComboKeyOk = true;

                for (var i = 0; i < _comboKeyList.Count; i++)
                {
                    if (i >= _currentBrick.ComboKeyArray.Length)
                    {
                        break;
                    }

                    if (_comboKeyList[i] != _currentBrick.ComboKeyArray[i])
                    {
                        isComboKeyOk = false;
                        break;
                    }
                }

                if (!isComboKeyOk)
                {
                    var lastKey = _comboKeyList[_comboKeyList.Count - 1];
                    _comboKeyList.Clear();
                    if (lastKey == _currentBrick.ComboKeyArray[0])
                    {
                        _comboKeyList.Add(lastKey);
                    }
                }
                else if (_comboKeyList.Count >= _currentBrick.ComboKeyArray.Length)
                {
                    PrepareCombo(_currentBrick.Type);
                    return true;
                }
            }
            else
            {
                _comboKeyList.Clear();
            }

            return false;
        }

        /// <summary>
        /// Sets up the combo animation for a brick type. It runs at most once per brick, because
        /// _wasComboUsed is reset only in StartNewBrick. It awards 10 points, clears the overlay,
        /// switches to ComboEffect, and then each type paints _effectPit and sets the row window,
        /// target row, mode and blend.
        /// </summary>
        private void PrepareCombo(TetrixBrick.TetrixBrickTypeEnum comboEffectBrickType)
        {
            if (_wasComboUsed)
            {
                return;
            }

            GameCore.PlaySound("tetrix_combo_0");

            _wasComboUsed = true;
            AddScore(10);

            int x;
            for (var y = 0; y < _effectPit.GetLength(0); y++)
            {
                for (x = 0; x < _effectPit.GetLength(1); x++)
                {
                    _effectPit[y, x] = Color.Transparent;
                }
            }

            _comboEffectBrickType = comboEffectBrickType;
            _tetrixState = TetrixStateEnum.ComboEffect;

            // Default step of 0.018 s per animated row. Types that only wait use 0.5 s instead.
            // The target defaults to the bottom row and the remove row to none.
            _comboEffectTimer = 0.018f;

            _comboEffectBlendMode = BlendModeEnum.Normal;

            _comboEffectTargetEndRow = PIT_HEIGHT - 1;

            _comboEffectBeginCol = 0;
            _comboEffectRemoveRow = -1;

            switch (_comboEffectBrickType)
            {
                // Traces the column just right of the brick's origin downward from the row below
                // it. Empty cells turn red until the first filled cell, and the row directly above
                // that cell is painted fully red and recorded for DoCombo to delete. If the column
                // is empty to the bottom, no row is marked.
                case TetrixBrick.TetrixBrickTypeEnum.baraka:
                    // замыкание всего на один квадратик

                    x = Math.Min(_pit.GetLength(1) - 1, _brickPosX + 1);

                    _comboEffectBeginRow = Math.Min(_brickPosY + 1, _pit.GetLength(0) - 1);
                    _comboEffectEndRow = _comboEffectBeginRow;

                    for (var y = _brickPosY + 1; y < _pit.GetLength(0); y++)
                    {
                        if (_pit[y, x] >= 0)
                        {
                            for (var j = 0; j < _effectPit.GetLength(1); j++)
                            {
                                _comboEffectRemoveRow = (y > 0 ? y - 1 : 0);
                                _effectPit[_comboEffectRemoveRow, j] = new Color(255, 0, 0);
                            }
                            break;
                        }
                        else
                        {
                            _effectPit[y, x] = new Color(255, 0, 0);
                        }
                    }

                    _comboEffectMode = 1;
                    break;

                // Covers three columns starting at the brick's column, shifted left if needed so
                // all three fit. Below the brick, cells are dark blue down to the first filled
                // cell in each column and cyan from there to the bottom. DoCombo fills only the
                // cyan empty cells with value 2, which plugs holes underneath existing stacks.
                case TetrixBrick.TetrixBrickTypeEnum.sub_zero:
                    x = Math.Min(_pit.GetLength(1) - 3, _brickPosX);

                    _comboEffectBeginRow = Math.Min(_brickPosY, _pit.GetLength(0) - 1);
                    _comboEffectEndRow = _comboEffectBeginRow;

                    for (var i = x; i < x + 3; i++)
                    {
                        var hasSolidBelow = false;
                        for (var j = _brickPosY + 1; j < _pit.GetLength(0); j++)
                        {
                            if (_pit[j, i] >= 0)
                            {
                                hasSolidBelow = true;
                            }

                            if (hasSolidBelow)
                            {
                                _effectPit[j, i] = Color.Cyan;
                            }
                            else
                            {
                                _effectPit[j, i] = new Color(0, 100, 200);
                            }
                        }
                    }
                    _comboEffectMode = 1;
                    _comboEffectReplaceBrick = 2;
                    _comboEffectBlendMode = BlendModeEnum.Additive;
                    break;

                // Highlights the brick's row and the row below it across the full width. After a
                // 0.5 s wait, DoCombo deletes both rows.
                case TetrixBrick.TetrixBrickTypeEnum.drax:
                    _comboEffectBeginRow = _brickPosY;
                    _comboEffectEndRow = _comboEffectBeginRow + 1;

                    for (var y = _comboEffectBeginRow; y <= _comboEffectEndRow; y++)
                    {
                        for (x = 0; x < _effectPit.GetLength(1); x++)
                        {
                            _effectPit[y, x] = new Color(0, 255, 255);
                        }
                    }

                    _comboEffectTimer = 0.5f;
                    _comboEffectBlendMode = BlendModeEnum.Additive;
                    break;

                // Highlights, in three columns from the brick's clamped column, the empty run
                // below the brick down to the first filled cell. The target row is the filled row
                // found last in column order. DoCombo then compacts those columns downward.
                case TetrixBrick.TetrixBrickTypeEnum.johny_cage:
                    _comboEffectBeginCol = _brickPosX;
                    _comboEffectBeginCol = Utils.Clamp(_comboEffectBeginCol, 0, _pit.GetLength(1) - 3);

                    _comboEffectBeginRow = Math.Min(_brickPosY + 1, _pit.GetLength(0) - 1);
                    _comboEffectEndRow = _comboEffectBeginRow;

                    for (var i = _comboEffectBeginCol; i < _comboEffectBeginCol + 3; i++)
                    {
                        for (var j = _brickPosY + 1; j < _pit.GetLength(0); j++)
                        {
                            if (_pit[j, i] >= 0)
                            {
                                _comboEffectTargetEndRow = j;
                                break;
                            }
                            else
                            {
                                _effectPit[j, i] = new Color(100, 100, 100);
                            }
                        }
                    }
                    _comboEffectMode = 1;
                    _comboEffectBlendMode = BlendModeEnum.Normal;
                    break;

                // Picks one column inside the brick: the origin column in rotations 1 and 3,
                // otherwise the one to its right. It traces it red down to the cell above the
                // first filled cell. DoCombo then clears the column beneath that target row.
                case TetrixBrick.TetrixBrickTypeEnum.liu_kang:
                    if (_currentBrick.Rotation == 1 || _currentBrick.Rotation == 3)
                    {
                        x = _brickPosX;
                    }
                    else
                    {
                        x = _brickPosX + 1;
                    }

                    _comboEffectBeginRow = _brickPosY + 1;
                    _comboEffectEndRow = _comboEffectBeginRow;

                    for (var y = _brickPosY + 1; y < _pit.GetLength(0); y++)
                    {
                        if (_pit[y, x] >= 0)
                        {
                            _comboEffectTargetEndRow = y - 1;
                            break;
                        }
                        else
                        {
                            _effectPit[y, x] = new Color(255, 0, 0);
                        }
                    }

                    _comboEffectMode = 10;
                    _comboEffectBlendMode = BlendModeEnum.Additive;
                    break;

                // Paints a diamond of half-widths 1, 2, 3, 3, 3, 2, 1 across rows brickPosY - 2 to
                // brickPosY + 4, centred on the brick's origin column and clipped to the pit.
                // DoCombo removes every square inside it and discards the current brick.
                case TetrixBrick.TetrixBrickTypeEnum.sektor:
                    for (var h = 0; h < 7; h++)
                    {
                        var y = _brickPosY - 2 + h;
                        int w;

                        if (h == 0 || h == 6)
                        {
                            w = 1;
                        }
                        else if (h == 1 || h == 5)
                        {
                            w = 2;
                        }
                        else
                        {
                            w = 3;
                        }

                        if (y >= 0 && y < PIT_HEIGHT)
                        {
                            for (x = _brickPosX - w; x <= _brickPosX + w; x++)
                            {
                                if (x >= 0 && x < PIT_WIDTH)
                                {
                                    _effectPit[y, x] = new Color(255, 255, 0);
                                }
                            }
                        }
                    }

                    _comboEffectBeginRow = _brickPosY - 2;
                    _comboEffectEndRow = _brickPosY + 4;

                    _comboEffectTimer = 0.5f;
                    _comboEffectBlendMode = BlendModeEnum.Additive;
                    break;

                // Covers up to three columns from the brick's column, cut at the right edge, from
                // the brick's row to the bottom. DoCombo removes only placed-brick squares (99)
                // there and leaves layout squares alone.
                case TetrixBrick.TetrixBrickTypeEnum.mileena:
                    var endX = _brickPosX + 3;
                    endX = Math.Min(endX, PIT_WIDTH);

                    _comboEffectBeginRow = Math.Min(_brickPosY, _pit.GetLength(0) - 1);
                    _comboEffectEndRow = _comboEffectBeginRow;

                    for (var y = _comboEffectBeginRow; y < _pit.GetLength(0); y++)
                    {
                        for (x = _brickPosX; x < endX; x++)
                        {
                            _effectPit[y, x] = new Color(255, 255, 255);
                        }
                    }
                    _comboEffectMode = 1;
                    _comboEffectBlendMode = BlendModeEnum.Additive;
                    break;

                // Paints two columns, the brick's column and the next, from the brick's row to the
                // bottom, with the bottom two rows in the colour of square value 8. DoCombo turns
                // those bottom cells into value 8 squares, removes the rest of the strip, and
                // discards the current brick.
                case TetrixBrick.TetrixBrickTypeEnum.kano:
                    x = _brickPosX;

                    _comboEffectBeginRow = Math.Min(_brickPosY, _pit.GetLength(0) - 1);
                    _comboEffectEndRow = _comboEffectBeginRow;

                    for (var y = _comboEffectBeginRow; y < PIT_HEIGHT; y++)
                    {
                        if (y < PIT_HEIGHT - 2)
                        {
                            _effectPit[y, x] = new Color(160, 50, 0);
                        }
                        else
                        {
                            _effectPit[y, x] = new Color(192, 87, 0);
                        }

                        _effectPit[y, x + 1] = _effectPit[y, x];
                    }
                    _comboEffectMode = 1;
                    _comboEffectBlendMode = BlendModeEnum.Normal;
                    break;

                // Traces one column, the origin column or the next for rotations 1 and 2, down to
                // the cell above the first filled one. DoCombo writes a single 99 square at the
                // lowest traced cell, where the sweep ended.
                case TetrixBrick.TetrixBrickTypeEnum.kung_lao:
                    x = _brickPosX;
                    if (_currentBrick.Rotation == 1 || _currentBrick.Rotation == 2)
                    {
                        x++;
                    }

                    _comboEffectBeginRow = _brickPosY + 1;
                    _comboEffectEndRow = _comboEffectBeginRow;
                    _comboEffectTargetEndRow = PIT_HEIGHT - 1;

                    for (var y = _brickPosY + 1; y < _pit.GetLength(0); y++)
                    {
                        if (_pit[y, x] >= 0)
                        {
                            _comboEffectTargetEndRow = y - 1;
                            break;
                        }
                        else
                        {
                            _effectPit[y, x] = new Color(0, 186, 255);
                        }
                    }

                    _comboEffectMode = 10;
                    _comboEffectReplaceBrick = 99;
                    _comboEffectBlendMode = BlendModeEnum.Normal;
                    break;

                // For every column, traces red from the top down to the first filled cell and
                // marks that cell white. DoCombo removes the marked squares, so each column loses
                // its topmost square. The white cells stay drawn above the sweep in
                // DrawComboEffectPit.
                case TetrixBrick.TetrixBrickTypeEnum.sonya:
                    _comboEffectBeginRow = 0;
                    _comboEffectEndRow = 0;
                    _comboEffectTargetEndRow = PIT_HEIGHT - 1;

                    for (x = 0; x < _effectPit.GetLength(1); x++)
                    {
                        for (var y = 0; y < _pit.GetLength(0); y++)
                        {
                            if (_pit[y, x] >= 0)
                            {
                                _effectPit[y, x] = Color.White;
                                if (y < _comboEffectEndRow)
                                {
                                    _comboEffectTargetEndRow = y;
                                }
                                break;
                            }
                            else
                            {
                                _effectPit[y, x] = new Color(255, 0, 0);
                            }
                        }
                    }

                    _comboEffectMode = 10;
                    _comboEffectBlendMode = BlendModeEnum.Additive;
                    break;

                // Finds the first row from the top that has a cell sitting on the floor or on a
                // filled cell, and starts the animation there. From that cell in scan order
                // onward, every cell is painted green. DoCombo adds one layer of value 1 squares
                // on every empty cell that rests on something.
                case TetrixBrick.TetrixBrickTypeEnum.cyrax:
                    var hasBottomElement = false;
                    _comboEffectBeginRow = PIT_HEIGHT - 1;
                    for (var y = 0; y < PIT_HEIGHT; y++)
                    {
                        for (x = 0; x < PIT_WIDTH; x++)
                        {
                            if (y >= PIT_HEIGHT - 1 || _pit[y + 1, x] >= 0)
                            {
                                hasBottomElement = true;
                                if (_comboEffectBeginRow > y)
                                {
                                    _comboEffectBeginRow = y;
                                    _comboEffectEndRow = _comboEffectBeginRow;
                                }
                            }

                            if (hasBottomElement)
                            {
                                _effectPit[y, x] = new Color(0, 255, 0);
                            }
                        }
                    }

                    _comboEffectMode = 1;
                    _comboEffectReplaceBrick = 1;
                    break;
            }

            // Keeps the window and target inside the pit rows, since several branches compute them
            // from the brick position plus offsets, for example sektor's brickPosY - 2.
            _comboEffectBeginRow = Utils.Clamp(_comboEffectBeginRow, 0, _pit.GetLength(0) - 1);
            _comboEffectEndRow = Utils.Clamp(_comboEffectEndRow, 0, _pit.GetLength(0) - 1);
            _comboEffectTargetEndRow = Utils.Clamp(_comboEffectTargetEndRow, 0, _pit.GetLength(0) - 1);
        }

        /// <summary>
        /// Advances the combo animation each frame. Every path ends by calling DoCombo and
        /// returning to Game. drax only waits its timer. Mode 1 grows the drawn window to the
        /// target and then applies the effect while shrinking it away. Mode 10 sweeps one row down
        /// and applies the effect after passing the target. Other modes wait and then apply.
        /// </summary>
        private void UpdateComboEffect(float elapsedTime)
        {
            switch (_comboEffectBrickType)
            {
                case TetrixBrick.TetrixBrickTypeEnum.drax:
                    if (Utils.ChangeValueToTarget(ref _comboEffectTimer, 0, elapsedTime))
                    {
                        DoCombo();
                        _tetrixState = TetrixStateEnum.Game;
                    }
                    break;
                default:
                {
                    // Each 0.018 s the bottom of the window moves down one row. When it reaches
                    // the target, the effect is applied and mode 2 starts removing rows from the
                    // top of the window.
                    if (_comboEffectMode == 1)
                    {
                        if (Utils.ChangeValueToTarget(ref _comboEffectTimer, 0, elapsedTime))
                        {
                            _comboEffectTimer = 0.018f;
                            _comboEffectEndRow++;
                            if (_comboEffectEndRow >= _comboEffectTargetEndRow)
                            {
                                _comboEffectMode = 2;
                                DoCombo();
                            }
                        }
                    }
                    else if (_comboEffectMode == 2)
                    {
                        // The top of the window moves down each step. Once it passes the target,
                        // nothing is drawn any more and play resumes.
                        if (Utils.ChangeValueToTarget(ref _comboEffectTimer, 0, elapsedTime))
                        {
                            _comboEffectBeginRow++;
                            if (_comboEffectBeginRow > _comboEffectTargetEndRow)
                            {
                                _comboEffectMode = 0;
                                _tetrixState = TetrixStateEnum.Game;
                            }
                        }
                    }
                    else
                    {
                        // _isComboDone is reset by StartNewBrick, and DoCombo sets it. If the
                        // effect has already run for this brick, the state simply returns to Game.
                        if (!_isComboDone)
                        {
                            // After the sweep row reaches the target, the timer is set to 0.25 s
                            // so the last row lingers before the row moves past the target and the
                            // effect is applied.
                            if (_comboEffectMode == 10)
                            {
                                if (Utils.ChangeValueToTarget(ref _comboEffectTimer, 0, elapsedTime))
                                {
                                    if (_comboEffectEndRow == _comboEffectTargetEndRow)
                                    {
                                        _comboEffectTimer = 0.25f;
                                    }
                                    else
                                    {
                                        _comboEffectTimer = 0.018f;
                                    }

                                    _comboEffectBeginRow++;
                                    _comboEffectEndRow = _comboEffectBeginRow;
                                    if (_comboEffectEndRow > _comboEffectTargetEndRow)
                                    {
                                        DoCombo();
                                        _tetrixState = TetrixStateEnum.Game;
                                    }
                                }
                            }
                            else
                            {
                                if (Utils.ChangeValueToTarget(ref _comboEffectTimer, 0, elapsedTime))
                                {
                                    DoCombo();
                                    _tetrixState = TetrixStateEnum.Game;
                                }
                            }
                        }
                        else
                        {
                            _tetrixState = TetrixStateEnum.Game;
                        }
                    }

                    // Allows the window rows to equal the pit height, which is one past the last
                    // row. DrawComboEffectPit limits its loop to the array length, so such a value
                    // draws nothing further.
                    _comboEffectBeginRow = Utils.Clamp(_comboEffectBeginRow, 0, _effectPit.GetLength(0));
                    _comboEffectEndRow = Utils.Clamp(_comboEffectEndRow, 0, _effectPit.GetLength(0));
                }
                    break;
            }
        }

        /// <summary>
        /// Copies rows above fromRow unchanged and writes rows fromRow to the bottom in reverse
        /// order, so that block is turned upside down in place. With a 31-row pit and fromRow 20,
        /// row 20 moves to row 30 and row 30 moves to row 20. The pit array is replaced, not edited
        /// in place.
        /// </summary>
        private void FlipPit(int fromRow)
        {
            var newPit = new int[PIT_HEIGHT, PIT_WIDTH];
            var targetRow = PIT_HEIGHT - 1;

            for (var y = 0; y < PIT_HEIGHT; y++)
            {
                for (var x = 0; x < PIT_WIDTH; x++)
                {
                    if (y < fromRow)
                    {
                        newPit[y, x] = _pit[y, x];
                    }
                    else
                    {
                        newPit[targetRow, x] = _pit[y, x];
                    }
                }

                if (y >= fromRow)
                {
                    targetRow--;
                }
            }

            _pit = newPit;
        }

        /// <summary>
        /// Applies the current brick's combo to _pit. Several types use the overlay built by
        /// PrepareCombo to choose target cells, while the others work on the whole pit. Afterwards
        /// it deletes any row that PrepareCombo marked and clears the typed keys.
        /// </summary>
        private void DoCombo()
        {
            _isComboDone = true;

            switch (_currentBrick.Type)
            {
                // Compacts each row to the left by pulling the next filled cell to the right into
                // each gap. It then starts a 0.5 s horizontal shake and pauses the brick for the
                // same time.
                case TetrixBrick.TetrixBrickTypeEnum.sindel:
                {
                    for (var y = 0; y < GetPitHeight(); y++)
                    {
                        for (var x = 0; x < GetPitWidth(); x++)
                        {
                            if (_pit[y, x] < 0)
                            {
                                for (var j = x + 1; j < GetPitWidth(); j++)
                                {
                                    if (_pit[y, j] >= 0)
                                    {
                                        _pit[y, x] = _pit[y, j];
                                        _pit[y, j] = -1;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    _pitQuakeTimer.X = 0.5f;

                    GameCore.PlaySound("tetrix_combo_1");
                    SetBrickPause(_pitQuakeTimer.X);
                }
                    break;
                // Applies gravity column by column. Each empty cell, scanned bottom-up, takes the
                // nearest filled cell above it, so every column settles to the floor without gaps.
                // A vertical shake follows.
                case TetrixBrick.TetrixBrickTypeEnum.goro:
                {
                    for (var x = 0; x < GetPitWidth(); x++)
                    {
                        for (var y = GetPitHeight() - 1; y >= 0; y--)
                        {
                            if (_pit[y, x] < 0)
                            {
                                for (var j = y - 1; j >= 0; j--)
                                {
                                    if (_pit[j, x] >= 0)
                                    {
                                        _pit[y, x] = _pit[j, x];
                                        _pit[j, x] = -1;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    _pitQuakeTimer.Y = 0.5f;

                    GameCore.PlaySound("tetrix_combo_1");
                    SetBrickPause(_pitQuakeTimer.Y);
                }
                    break;
                // Finds the topmost row that has any filled cell and flips everything from there
                // down with FlipPit. Since the rows above it are empty, the whole stack is turned
                // upside down.
                case TetrixBrick.TetrixBrickTypeEnum.scorpion:
                {
                    var solidBrickFound = false;
                    for (var y = 0; (y < PIT_HEIGHT && !solidBrickFound); y++)
                    {
                        for (var x = 0; x < PIT_WIDTH; x++)
                        {
                            if (_pit[y, x] >= 0)
                            {
                                FlipPit(y);
                                solidBrickFound = true;
                                break;
                            }
                        }
                    }

                    _pitQuakeTimer.Y = 0.5f;

                    GameCore.PlaySound("tetrix_combo_1");
                    SetBrickPause(_pitQuakeTimer.Y);
                }
                    break;
                // Splits the pit at the middle column, which is column 6 for width 12. The left
                // half is compacted toward the left wall and the right half toward the right wall,
                // row by row.
                case TetrixBrick.TetrixBrickTypeEnum.sheeva:
                {
                    for (var y = 0; y < GetPitHeight(); y++)
                    {
                        for (var x = 0; x < GetPitWidth() / 2; x++)
                        {
                            if (_pit[y, x] < 0)
                            {
                                for (var j = x + 1; j < GetPitWidth() / 2; j++)
                                {
                                    if (_pit[y, j] >= 0)
                                    {
                                        _pit[y, x] = _pit[y, j];
                                        _pit[y, j] = -1;
                                        break;
                                    }
                                }
                            }
                        }
                        for (var x = GetPitWidth() - 1; x >= GetPitWidth() / 2; x--) //from right to left
                        {
                            if (_pit[y, x] < 0)
                            {
                                for (var j = x - 1; j >= GetPitWidth() / 2; j--) //from right to left
                                {
                                    if (_pit[y, j] >= 0)
                                    {
                                        _pit[y, x] = _pit[y, j];
                                        _pit[y, j] = -1;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    _pitQuakeTimer.Y = 0.5f;

                    GameCore.PlaySound("tetrix_combo_1");
                    SetBrickPause(_pitQuakeTimer.Y);
                }
                    break;
                // Moves the brick so its bounding box sits on the bottom row and places it there,
                // without a collision check. PlaceBrick writes 99 over whatever those cells held
                // and starts the next brick.
                case TetrixBrick.TetrixBrickTypeEnum.raiden:
                    _brickPosY = GetPitHeight() - _currentBrick.ShapeArray.GetLength(0);
                    PlaceBrick();
                    break;
                // Applies gravity only in the three highlighted columns and only below the brick's
                // pivot row. Gaps there are filled from the nearest filled cell above, which may
                // lie above that row.
                case TetrixBrick.TetrixBrickTypeEnum.johny_cage:
                    for (var i = _comboEffectBeginCol; i < _comboEffectBeginCol + 3; i++)
                    {
                        for (var j = PIT_HEIGHT - 1; j > _brickPosY + _currentBrick.PivotY; j--)
                        {
                            if (_pit[j, i] < 0)
                            {
                                for (var k = j - 1; k >= 0; k--)
                                {
                                    if (_pit[k, i] >= 0)
                                    {
                                        _pit[j, i] = _pit[k, i];
                                        _pit[k, i] = -1;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    GameCore.PlaySound("tetrix_combo_1");
                    break;
                // Scans from the bottom row up and writes the replacement value (99) into the
                // first highlighted cell found, which is the lowest traced cell. Only one cell
                // changes.
                case TetrixBrick.TetrixBrickTypeEnum.kung_lao:
                    var foundBrick = false;
                    for (var y = GetPitHeight() - 1; y >= 0 && !foundBrick; y--)
                    {
                        for (var x = GetPitWidth() - 1; x >= 0; x--)
                        {
                            if (_effectPit[y, x] != Color.Transparent)
                            {
                                _pit[y, x] = _comboEffectReplaceBrick;
                                foundBrick = true;
                                break;
                            }
                        }
                    }

                    GameCore.PlaySound("tetrix_combo_1");
                    break;

                case TetrixBrick.TetrixBrickTypeEnum.baraka:
                    GameCore.PlaySound("tetrix_combo_1");
                    break;

                // Removes every filled square under the overlay, one point each. sektor also
                // discards the falling brick without placing it and starts the next one.
                case TetrixBrick.TetrixBrickTypeEnum.sonya:
                case TetrixBrick.TetrixBrickTypeEnum.sektor:
                    for (var y = GetPitHeight() - 1; y >= 0; y--)
                    {
                        for (var x = GetPitWidth() - 1; x >= 0; x--)
                        {
                            if (_effectPit[y, x] != Color.Transparent)
                            {
                                RemoveSquare(y, x);
                            }
                        }
                    }

                    if (_currentBrick.Type == TetrixBrick.TetrixBrickTypeEnum.sektor)
                    {
                        StartNewBrick();
                    }
                    else
                    {
                        GameCore.PlaySound("tetrix_combo_1");
                    }
                    break;

                // Highlighted cells in the bottom two rows become value 8 layout squares, and
                // other highlighted squares are removed. The brick is then discarded through
                // StartNewBrick.
                case TetrixBrick.TetrixBrickTypeEnum.kano:
                    for (var y = GetPitHeight() - 1; y >= 0; y--)
                    {
                        for (var x = GetPitWidth() - 1; x >= 0; x--)
                        {
                            if (_effectPit[y, x] != Color.Transparent)
                            {
                                if (y >= PIT_HEIGHT - 2)
                                {
                                    _pit[y, x] = 8;
                                }
                                else
                                {
                                    RemoveSquare(y, x);
                                }
                            }
                        }
                    }
                    StartNewBrick();
                    break;
                case TetrixBrick.TetrixBrickTypeEnum.mileena:
                    for (var y = GetPitHeight() - 1; y >= 0; y--)
                    {
                        for (var x = GetPitWidth() - 1; x >= 0; x--)
                        {
                            if (_effectPit[y, x] != Color.Transparent && _pit[y, x] == 99)
                            {
                                RemoveSquare(y, x);
                            }
                        }
                    }
                    GameCore.PlaySound("tetrix_combo_1");
                    break;

                // Uses the highlighted cell in the target row to find the traced column, then
                // removes every square below the target in that column. If the column was empty to
                // the bottom, the target is the last row and nothing lies below it.
                case TetrixBrick.TetrixBrickTypeEnum.liu_kang:
                    for (var x = GetPitWidth() - 1; x >= 0; x--)
                    {
                        if (_effectPit[_comboEffectTargetEndRow, x] != Color.Transparent)
                        {
                            for (var y = _comboEffectTargetEndRow + 1; y < GetPitHeight(); y++)
                            {
                                if (y < PIT_HEIGHT)
                                {
                                    RemoveSquare(y, x);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            break;
                        }
                    }
                    GameCore.PlaySound("tetrix_combo_1");
                    break;

                // Only cells painted cyan, from the first filled cell downward, that are still
                // empty get the replacement value 2. Dark blue cells above the stack stay empty.
                case TetrixBrick.TetrixBrickTypeEnum.sub_zero:
                    for (var y = GetPitHeight() - 1; y >= 0; y--)
                    {
                        for (var x = GetPitWidth() - 1; x >= 0; x--)
                        {
                            if (_effectPit[y, x] == Color.Cyan && _pit[y, x] == -1)
                            {
                                _pit[y, x] = _comboEffectReplaceBrick;
                            }
                        }
                    }
                    GameCore.PlaySound("tetrix_combo_1");
                    break;

                // Scans top-down and fills each empty cell that is on the floor or directly above
                // a filled cell. Cells filled in this pass do not support the rows above them,
                // because those rows were already scanned, so only one layer is added.
                case TetrixBrick.TetrixBrickTypeEnum.cyrax:
                    for (var y = 0; y < PIT_HEIGHT; y++)
                    {
                        for (var x = 0; x < PIT_WIDTH; x++)
                        {
                            if (_pit[y, x] < 0)
                            {
                                if (y == PIT_HEIGHT - 1 || _pit[y + 1, x] >= 0)
                                {
                                    _pit[y, x] = _comboEffectReplaceBrick;
                                }
                            }
                        }
                    }
                    GameCore.PlaySound("tetrix_combo_1");
                    break;

                // Deletes each row whose first overlay cell is set. Deleting the first row shifts
                // the rows above it down but leaves the next row in place, so both highlighted
                // rows are removed and each scores its squares.
                case TetrixBrick.TetrixBrickTypeEnum.drax:
                    for (var y = 0; y < GetPitHeight(); y++)
                    {
                        if (_effectPit[y, 0] != Color.Transparent)
                        {
                            RemovePitRow(y);
                        }
                    }
                    GameCore.PlaySound("tetrix_combo_1");
                    break;
            }

            // Only the baraka overlay sets this, to the row above the first filled cell in its
            // traced column.
            if (_comboEffectRemoveRow >= 0)
            {
                RemovePitRow(_comboEffectRemoveRow);
            }

            _comboKeyList.Clear();
        }

        /// <summary>
        /// Frame update. The P key toggles only between Game and GamePaused; the pause state itself
        /// runs no game logic. The combo typing timeout runs only in Game, so it is frozen during
        /// combo animations and pauses.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if (GameInput.SystemKeyPressed(Keys.P))
            {
                if (_tetrixState == TetrixStateEnum.Game)
                {
                    _tetrixState = TetrixStateEnum.GamePaused;
                }
                else if (_tetrixState == TetrixStateEnum.GamePaused)
                {
                    _tetrixState = TetrixStateEnum.Game;
                }
            }

            switch (_tetrixState)
            {
                case TetrixStateEnum.Menu:
                    UpdateMouseInMenu();
                    break;
                case TetrixStateEnum.Game:
                    UpdateGamePit(elapsedTime);

                    if (Utils.ChangeValueToTarget(ref _comboKeyTimer, 0, elapsedTime))
                    {
                        _comboKeyList.Clear();
                    }
                    break;
                // Each 0.02 s, phase 1 covers one more row from the top. Once it reaches the last
                // row index (30), the next level is loaded underneath and 1000 points are added.
                case TetrixStateEnum.ChangingLevel:
                    if (Utils.ChangeValueToTarget(ref _changingLevelTimer, 0, elapsedTime))
                    {
                        _changingLevelTimer = 0.02f;
                        if (_changingLevelPhase == 1)
                        {
                            _changingLevelRow++;
                            if (_changingLevelRow >= _pit.GetUpperBound(0))
                            {
                                _changingLevelRow = _pit.GetUpperBound(0);
                                _changingLevelPhase = 2;
                                StartLevel(CurrentLevelNumber + 1);

                                AddScore(1000);
                            }
                        }
                        else if (_changingLevelPhase == 2)
                        {
                            _changingLevelRow--;
                            if (_changingLevelRow <= 0)
                            {
                                _changingLevelRow = 0;
                                _changingLevelPhase = 0;
                                _tetrixState = TetrixStateEnum.Game;
                            }
                        }
                    }
                    break;
                case TetrixStateEnum.ComboEffect:
                    UpdateComboEffect(elapsedTime);
                    break;
            }
        }

        /// <summary>
        /// Draws the leaderboard title, then seven rows of rank, name and score, highlighting the
        /// local user in white. Empty slots show their rank and dashes. If the local user is not
        /// among those seven, their own entry is drawn below an ellipsis.
        /// </summary>
        private void DrawLeaderBoard()
        {
            var aalt = new Transformation(_atarix);

            _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("tetrix_leaderboard"), aalt.Position.X,
                aalt.Position.Y - 120, Atarix.FONT_SCALE_DEFAULT, new Color(220, 220, 0), TextAlign.Center, 700,
                _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
            if (LeaderBoardEntryList != null)
            {
                aalt.Position.X -= 130;
                aalt.Position.Y -= 84;

                var isMyUserPlaced = false;
                Color color;
                JnG.LeaderboardEntry entry;

                for (int i = 0; i < 7; i++)
                {
                    if (i < LeaderBoardEntryList.Count)
                    {
                        entry = LeaderBoardEntryList[i];
                        if (entry.IsMyUser)
                        {
                            color = new Color(255, 255, 255);
                            isMyUserPlaced = true;
                        }
                        else
                        {
                            color = new Color(0, 200, 0);
                        }

                        _font.Write(_shopMenu.SpriteBatchNoLight, $"{entry.Rank}.", aalt.Position.X, aalt.Position.Y,
                            Atarix.FONT_SCALE_DEFAULT, color, TextAlign.Right, 700, _shopMenu.ShowHidePercentage, -1,
                            BlendModeEnum.Normal);
                        _font.Write(_shopMenu.SpriteBatchNoLight, $"{entry.UserName}", aalt.Position.X + 20, aalt.Position.Y,
                            Atarix.FONT_SCALE_DEFAULT, color, TextAlign.Left, 190, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                        _font.Write(_shopMenu.SpriteBatchNoLight, $"{entry.Score}", aalt.Position.X + 230, aalt.Position.Y,
                            Atarix.FONT_SCALE_DEFAULT, color, TextAlign.Left, 700, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                    }
                    else
                    {
                        color = new Color(100, 120, 100);
                        _font.Write(_shopMenu.SpriteBatchNoLight, $"{i + 1}.", aalt.Position.X, aalt.Position.Y,
                            Atarix.FONT_SCALE_DEFAULT, color, TextAlign.Right, 700, _shopMenu.ShowHidePercentage, -1,
                            BlendModeEnum.Normal);
                        _font.Write(_shopMenu.SpriteBatchNoLight, "---", aalt.Position.X + 20, aalt.Position.Y,
                            Atarix.FONT_SCALE_DEFAULT, color, TextAlign.Left, 190, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                        _font.Write(_shopMenu.SpriteBatchNoLight, "---", aalt.Position.X + 230, aalt.Position.Y,
                            Atarix.FONT_SCALE_DEFAULT, color, TextAlign.Left, 700, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                    }
                    aalt.Position.Y += 22;
                }

                if (!isMyUserPlaced && LeaderBoardEntryMyUser != null)
                {
                    aalt.Position.Y -= 6;
                    color = new Color(255, 255, 255);

                    entry = LeaderBoardEntryMyUser;
                    _font.Write(_shopMenu.SpriteBatchNoLight, "...", aalt.Position.X, aalt.Position.Y, Atarix.FONT_SCALE_DEFAULT, new Color(0, 100, 0), TextAlign.Right, 700, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                    aalt.Position.Y += 25;

                    _font.Write(_shopMenu.SpriteBatchNoLight, $"{entry.Rank}.", aalt.Position.X, aalt.Position.Y,
                        Atarix.FONT_SCALE_DEFAULT, color, TextAlign.Right, 700, _shopMenu.ShowHidePercentage, -1,
                        BlendModeEnum.Normal);
                    _font.Write(_shopMenu.SpriteBatchNoLight, $"{entry.UserName}", aalt.Position.X + 20, aalt.Position.Y,
                        Atarix.FONT_SCALE_DEFAULT, color, TextAlign.Left, 190, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                    _font.Write(_shopMenu.SpriteBatchNoLight, $"{entry.Score}", aalt.Position.X + 230, aalt.Position.Y,
                        Atarix.FONT_SCALE_DEFAULT, color, TextAlign.Left, 700, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                }
            }
            else
            {
                _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("tetrix_downloading_leaderboad"), aalt.Position.X,
                    aalt.Position.Y - 50, Atarix.FONT_SCALE_DEFAULT, new Color(0, 180, 0), TextAlign.Center, 700, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
            }
        }

        /// <summary>
        /// Draws the title frame, the leaderboard, and the menu items. The selected item gets a
        /// green bar with black text, and the others get green text.
        /// </summary>
        private void DrawMenu()
        {
            var position = new Transformation(_atarix);
            position.Position.Y -= 170;
            _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 3, new Color(1f, 1f, 1f, _atarix.HideAlphaFactor), position, BlendModeEnum.Normal);

            DrawLeaderBoard();

            position = new Transformation(_atarix);

            for (var i = 0; i < _menuItemList.Count; i++)
            {
                position.Position = GetMenuItemPosition(i);
                position.Scale = new Vector2(1.5f, 1.6f);

                string text;
                // Item 1's localized text contains a |hack_chance| placeholder, which is replaced
                // with the current value each frame.
                if (i == 1)
                {
                    text = _menuItemList[i].Replace("|hack_chance|", $"{JnG.GameJnG.AtarixAutoHackChance}");
                }
                else
                {
                    text = _menuItemList[i];
                }

                if (i == _selectedMenuItemIndex)
                {
                    _atarix.Atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, new Color(0, 200, 0, (int)_atarix.Color.A), position, BlendModeEnum.Normal);
                    _font.Write(_shopMenu.SpriteBatchNoLight, text, position.Position.X, position.Position.Y - 9, Atarix.FONT_SCALE_DEFAULT, new Color(0, 0, 0), TextAlign.Center, 700, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                }
                else
                {
                    _font.Write(_shopMenu.SpriteBatchNoLight, text, position.Position.X, position.Position.Y - 9, Atarix.FONT_SCALE_DEFAULT, new Color(0, 180, 0), TextAlign.Center, 700, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                }
            }
        }

        /// <summary>
        /// Draws the side panel: next brick, the current brick's name and combo text, the combo key
        /// icons or a "combo used" note, the level number shown starting from 1, and the score.
        /// </summary>
        private void DrawGameInfoPanel()
        {
            var rightPosX = _atarix.Position.X + 107;

            _font.Write(_shopMenu.SpriteBatchNoLight, $"{TextBundle.GetText("tetrix_next")}:", rightPosX - 70, _atarix.Position.Y, Atarix.FONT_SCALE_DEFAULT, new Color(255, 200, 0), TextAlign.Left, 0, _atarix.HideAlphaFactor, -1, BlendModeEnum.Normal);

            if (_previewBrick != null)
            {
                // Offsets the preview by its pivot so the pivot cell always lands at the same
                // point, whatever the shape's size.
                DrawBrick(_previewBrick, _atarix.Position + new Vector2(130 - (_previewBrick.PivotX * SQUARE_W), 0f - (_previewBrick.PivotY * SQUARE_H)), false);
            }

            _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText($"tetrix_brick_name_{_currentBrick.Type}"), rightPosX, _atarix.Position.Y - 110, Atarix.FONT_SCALE_DEFAULT, new Color(255, 255, 255), TextAlign.Center, 0, _atarix.HideAlphaFactor, -1, BlendModeEnum.Normal);
            _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText($"tetrix_brick_combo_{_currentBrick.Type}"), rightPosX, _atarix.Position.Y - 87, Atarix.FONT_SCALE_DEFAULT, new Color(255, 255, 0), TextAlign.Center, 0, _atarix.HideAlphaFactor, -1, BlendModeEnum.Normal);

            // Key icons use atlas frames 6 to 9 by key code. Keys already typed correctly are
            // tinted orange. The row starts left of centre by half the key count times 15 px, so
            // four keys start 30 px left.
            if (_currentBrick.ComboKeyArray != null && !_wasComboUsed)
            {
                var position = new Transformation();
                position.Position.X = rightPosX - _currentBrick.ComboKeyArray.Length / 2 * (SQUARE_W + 1);
                position.Position.Y = _atarix.Position.Y - 55;

                for (var i = 0; i < _currentBrick.ComboKeyArray.Length; i++)
                {
                    Color color;
                    if (_comboKeyList.Count > i && _currentBrick.ComboKeyArray[i] == _comboKeyList[i])
                    {
                        color = new Color(255, 200, 0, (int)_atarix.Alpha);
                    }
                    else
                    {
                        color = new Color(255, 255, 255, (int)_atarix.Alpha);
                    }

                    _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight,
                        6 + _currentBrick.ComboKeyArray[i],
                        color, position, BlendModeEnum.Normal);
                    position.Position.X += SQUARE_W + 4;
                }
            }
            else
            {
                _font.Write(_shopMenu.SpriteBatchNoLight, $"{TextBundle.GetText("tetrix_combo_used")}", rightPosX, _atarix.Position.Y - 63, Atarix.FONT_SCALE_DEFAULT, new Color(255, 0, 0), TextAlign.Center, 0, _atarix.HideAlphaFactor, -1, BlendModeEnum.Normal);
            }

            _font.Write(_shopMenu.SpriteBatchNoLight, $"{TextBundle.GetText("tetrix_level")}", rightPosX, _atarix.Position.Y + 59, Atarix.FONT_SCALE_DEFAULT, new Color(255, 200, 0), TextAlign.Center, 0, _atarix.HideAlphaFactor, -1, BlendModeEnum.Normal);
            _font.Write(_shopMenu.SpriteBatchNoLight, $"{CurrentLevelNumber + 1}", rightPosX, _atarix.Position.Y + 79, new Vector2(0.8f), new Color(255, 255, 255), TextAlign.Center, 0, _atarix.HideAlphaFactor, -1, BlendModeEnum.Normal);

            _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("tetrix_score"), rightPosX, _atarix.Position.Y + 133, Atarix.FONT_SCALE_DEFAULT, new Color(255, 200, 0), TextAlign.Center, 0, _atarix.HideAlphaFactor, -1, BlendModeEnum.Normal);
            _font.Write(_shopMenu.SpriteBatchNoLight, Utils.FormatMoney(_score), rightPosX, _atarix.Position.Y + 153, new Vector2(0.8f), new Color(255, 255, 255), TextAlign.Center, 0, _atarix.HideAlphaFactor, -1, BlendModeEnum.Normal);
        }

        /// <summary>
        /// Maps a square value to its colour. Anything outside 0 to 15 comes back red; the pit draw
        /// handles 99 before calling this.
        /// </summary>
        public static Color GetSquareColor(int colorNumber)
        {
            if (colorNumber >= 0 && colorNumber < _colorArray.Length)
            {
                return _colorArray[colorNumber];
            }

            return new Color(255, 0, 0);
        }

        /// <summary>
        /// Draws each shape cell with a value from 1 to 15 as one square, stepping 14 px per column
        /// and row from the given top-left. Inside the pit the brick is dimmed while paused.
        /// </summary>
        private void DrawBrick(TetrixBrick brick, Vector2 position, bool inPit)
        {
            var localPosition = new Transformation(_atarix);
            localPosition.Position = position;

            Color color;
            color = GetSquareColor(brick.SquareColorNumber);

            if (inPit && _tetrixState == TetrixStateEnum.GamePaused)
            {
                color.A = 100;
            }

            for (var y = 0; y < brick.ShapeArray.GetLength(0); y++)
            {
                for (var x = 0; x < brick.ShapeArray.GetLength(1); x++)
                {
                    var val = brick.ShapeArray[y, x];
                    if (val > 0 && val < 16)
                    {
                        _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 5, color, localPosition, BlendModeEnum.Normal);
                    }

                    localPosition.Position.X += SQUARE_W;
                }
                localPosition.Position.X = position.X;
                localPosition.Position.Y += SQUARE_H;
            }
        }

        /// <summary>
        /// Returns true only when the shape's whole bounding box lies inside the pit and no
        /// positive shape cell overlaps a filled pit cell. Empty shape cells that hang outside the
        /// pit still make it fail.
        /// </summary>
        private bool CheckBrickAtPosition(TetrixBrick brick, int posX, int posY)
        {
            for (var y = 0; y < brick.ShapeArray.GetLength(0); y++)
            {
                if (y + posY < 0 || y + posY >= _pit.GetLength(0))
                {
                    return false;
                }

                for (var x = 0; x < brick.ShapeArray.GetLength(1); x++)
                {
                    if (x + posX < 0 || x + posX >= _pit.GetLength(1) || (_pit[y + posY, x + posX] >= 0 && brick.ShapeArray[y, x] > 0))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Picks the next brick. When GetRandom(30) returns 0 and the level is above 2, it is goro,
        /// which never appears in _brickOffer; otherwise it is a random type from the level's
        /// offer.
        /// </summary>
        private void CreatePreviewBrick()
        {
            _previewBrick = new TetrixBrick();
            if (Utils.GetRandom(30) == 0 && CurrentLevelNumber > 2)
            {
                _previewBrick.SetType(TetrixBrick.TetrixBrickTypeEnum.goro);
            }
            else
            {
                _previewBrick.SetType(Utils.GetRandomItem(_brickOffer));
            }
        }

        /// <summary>
        /// Promotes the preview to the current brick, draws a new preview, resets position, fall
        /// timing and all per-brick combo state, and spawns at column 4, row 0. If the spawn cell
        /// is blocked the game ends and the brick is placed anyway so it shows in the pit.
        /// PlaceBrick's call back into this method then returns at once through the GameOver guard.
        /// </summary>
        private void StartNewBrick()
        {
            if (_tetrixState == TetrixStateEnum.GameOver)
            {
                return;
            }

            StopFallSound();

            if (_previewBrick == null)
            {
                CreatePreviewBrick();
            }

            _currentBrick = _previewBrick;
            CreatePreviewBrick();

            _brickPosX = 4;
            _brickPosY = 0;
            _fallDelay = GetFallDelay();
            _fallTimer = _fallDelay;
            _brickPauseTimer = 0;
            _levelBrickCount++;

            _isComboDone = false;
            _wasComboUsed = false;
            _pitQuakeTimer = Vector2.Zero;
            _pitQuakeOffset = Vector2.Zero;
            _comboKeyList.Clear();

            _wasActionKeyReleased = false;

            if (!CheckBrickAtPosition(_currentBrick, _brickPosX, _brickPosY))
            {
                SetState(TetrixStateEnum.GameOver);
                PlaceBrick();
            }
        }

        /// <summary>
        /// Draws overlay rows from the window start to its end. In sweep mode it also redraws the
        /// white cells above the sweep, which keeps sonya's marked squares visible as the sweep
        /// passes.
        /// </summary>
        private void DrawComboEffectPit()
        {
            var position = Transformation.CreateByPosition(_pitTopLeft);

            for (var y = _comboEffectBeginRow; y <= _comboEffectEndRow && y < _effectPit.GetLength(0); y++)
            {
                position.Position.Y = _pitTopLeft.Y + y * SQUARE_W;
                for (var x = 0; x < _effectPit.GetLength(1); x++)
                {
                    position.Position.X = _pitTopLeft.X + x * SQUARE_H;
                    _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 5, _effectPit[y, x], position, _comboEffectBlendMode);
                }
            }

            if (_comboEffectMode == 10)
            {
                for (var y = 0; y <= _comboEffectBeginRow; y++)
                {
                    position.Position.Y = _pitTopLeft.Y + y * SQUARE_W;
                    for (var x = 0; x < _effectPit.GetLength(1); x++)
                    {
                        if (_effectPit[y, x] == Color.White)
                        {
                            position.Position.X = _pitTopLeft.X + x * SQUARE_H;
                            _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 5, _effectPit[y, x], position, _comboEffectBlendMode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws every filled cell: placed-brick squares (99) use atlas frame 10 in white, and
        /// layout squares use frame 5 in their table colour. Both are dimmed on game over and
        /// pause. Rows waiting for removal get an additive white flash whose alpha follows the sine
        /// of the blink timer.
        /// </summary>
        private void DrawGamePit()
        {
            var position = Transformation.CreateByPosition(_pitTopLeft);
            for (var y = 0; y < _pit.GetLength(0); y++)
            {
                for (var x = 0; x < _pit.GetLength(1); x++)
                {
                    if (_pit[y, x] >= 0)
                    {
                        Color color;
                        if (_pit[y, x] == 99)
                        {
                            color = new Color(255, 255, 255);
                            if (_tetrixState == TetrixStateEnum.GameOver || _tetrixState == TetrixStateEnum.GamePaused)
                            {
                                color.A = 100;
                            }
                            _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 10, color, position, BlendModeEnum.Normal);
                        }
                        else
                        {
                            color = GetSquareColor(_pit[y, x]);
                            if (_tetrixState == TetrixStateEnum.GameOver || _tetrixState == TetrixStateEnum.GamePaused)
                            {
                                color.A = 100;
                            }
                            _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 5, color, position, BlendModeEnum.Normal);
                        }

                        if (_rowBlinkTimerArray[y] > 0)
                        {
                            _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 5, new Color(1f, 1f, 1f,
                                    _atarix.Color.A / 255f * Utils.Sin(_rowBlinkTimerArray[y] * 50)), position, BlendModeEnum.Additive);
                        }
                    }
                    position.Position.X += SQUARE_W;
                }
                position.Position.X = _pitTopLeft.X;
                position.Position.Y += SQUARE_H;
            }
        }

        /// <summary>
        /// Draws three fixed frame sprites, atlas frames 0 to 2, around the pit and panel at
        /// offsets from the Atarix position.
        /// </summary>
        private void DrawGameFrame()
        {
            var color = _atarix.Color;
            Transformation position;

            position = new Transformation(_atarix);
            position.Position.X = _atarix.Position.X + 107;
            position.Position.Y = _atarix.Position.Y - 13;
            _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, position, BlendModeEnum.Normal);

            position = new Transformation(_atarix);
            position.Position.X = _atarix.Position.X - 210;
            position.Position.Y = _atarix.Position.Y - 13;
            _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, color, position, BlendModeEnum.Normal);

            position = new Transformation(_atarix);
            position.Position.X = _atarix.Position.X - 93;
            position.Position.Y = _atarix.Position.Y + 205;
            _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 2, color, position, BlendModeEnum.Normal);
        }

        /// <summary>
        /// Covers the top rows down to the current wipe row with solid white squares, drawn only
        /// during phases 1 and 2.
        /// </summary>
        private void DrawChangingLevelEffect()
        {
            if (_changingLevelPhase == 1 || _changingLevelPhase == 2)
            {
                var position = Transformation.CreateByPosition(_pitTopLeft);
                for (var y = 0; y <= _changingLevelRow; y++)
                {
                    position.Position.Y = _pitTopLeft.Y + y * SQUARE_W;
                    for (var x = _pit.GetUpperBound(1); x >= 0; x--)
                    {
                        position.Position.X = _pitTopLeft.X + x * SQUARE_H;
                        _atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 5, new Color(1f, 1f, 1f, 1f), position, BlendModeEnum.Normal);
                    }
                }
            }
        }

        /// <summary>
        /// The menu replaces the whole play view. Otherwise the panel, pit and falling brick are
        /// drawn first, then any state overlay, then the frame sprites on top.
        /// </summary>
        public override void Draw()
        {
            if (_tetrixState == TetrixStateEnum.Menu)
            {
                DrawMenu();
            }
            else
            {
                DrawGameInfoPanel();
                DrawGamePit();
                DrawBrick(_currentBrick, _pitTopLeft + new Vector2(_brickPosX * SQUARE_W, _brickPosY * SQUARE_H), true);

                switch (_tetrixState)
                {
                    case TetrixStateEnum.ChangingLevel:
                        DrawChangingLevelEffect();
                        break;
                    case TetrixStateEnum.ComboEffect:
                        DrawComboEffectPit();
                        break;
                    case TetrixStateEnum.GameOver:
                        _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("tetrix_game_over"), _pitTopLeft.X + 86, _pitTopLeft.Y + 201, new Vector2(0.8f), new Color(0, 0, 0), TextAlign.Center, 500, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                        _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("tetrix_game_over"), _pitTopLeft.X + 84, _pitTopLeft.Y + 199, new Vector2(0.8f), new Color(255, 255, 255), TextAlign.Center, 500, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                        break;
                    case TetrixStateEnum.GamePaused:
                        _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("tetrix_game_paused"), _pitTopLeft.X + 86, _pitTopLeft.Y + 201, new Vector2(0.8f), new Color(0, 0, 0), TextAlign.Center, 500, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                        _font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("tetrix_game_paused"), _pitTopLeft.X + 84, _pitTopLeft.Y + 199, new Vector2(0.8f), new Color(255, 255, 255), TextAlign.Center, 500, _shopMenu.ShowHidePercentage, -1, BlendModeEnum.Normal);
                        break;
                }

                DrawGameFrame();
            }
        }

        public void LoadLevels(string fileName)
        {
            using (IniFile.OpenFromContent(fileName))
            {
            }
        }
    }
}
