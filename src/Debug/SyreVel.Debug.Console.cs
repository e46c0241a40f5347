/*
 * Implements a drop-down debug console for the game. Update slides the panel between the Hidden,
 * Showing, Visible and Hiding states and then passes keyboard input to UpdateComandLine, which
 * edits CommandText at a cursor, steps through a short command history and hands the line to
 * ParseCommand on Enter. ParseCommand lower-cases the line, splits it into words, records it in
 * the history and dispatches on the first word through one long if/else chain. That chain changes
 * Options, Cheat, GameJnG, campaign, level and Steam stat state, and reports back through
 * AddMessage. AddMessage fills a capped log that Draw paints upward from the command line. Init
 * must run before any drawing, and queued batch commands go through the same ParseCommand path.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SyreVel.JnG;
using SyreVel.Menu;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SyreVel.Debug
{
	/// <summary>
	/// All input handling, command execution and drawing share the fields below, so the edit
	/// buffer, cursor, history and log seen by Draw are the ones UpdateComandLine and ParseCommand
	/// have just changed in the same frame.
	/// </summary>
	public class Console
	{
		/// <summary>
		/// Used for VSync, the frame-rate cap and pausing, and for the graphics device the sprite
		/// batch is built on.
		/// </summary>
		private GameCore _gameCore;

		/// <summary>
		/// Screen area of the panel. Update rewrites its Y, Width and Height every frame from
		/// _positionY and the main viewport, so the 500-pixel width set in Init only lasts until
		/// the first Update.
		/// </summary>
		private Rectangle _rect;

		/// <summary>
		/// The edit buffer. Typing in UpdateComandLine stops at 64 characters, but DoBatch writes
		/// whole batch entries here directly, so those entries are not held to that length.
		/// </summary>
		public string CommandText;

		/// <summary>
		/// Reads true only when the flag is set and the panel is not fully Hidden, so a sliding
		/// panel in Showing or Hiding already counts as active. The setter writes only the flag:
		/// setting true while Hidden still reads back false until Toggle starts the slide.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return this._isActive && this._state != ConsoleStateEnum.Hidden;
			}
			set
			{
				this._isActive = value;
			}
		}

		/// <summary>
		/// Draws the translucent background rectangle behind the text.
		/// </summary>
		private TriangleBatch _triangleBatch;

		/// <summary>
		/// The message log, oldest first. AddMessage appends to the end and trims from the front,
		/// and Draw walks it from the end.
		/// </summary>
		private List<ConsoleMessage> _messageList;

		/// <summary>
		/// Vertical offset of the panel's top edge. It is 0 when fully shown and minus the panel
		/// height when fully hidden; Update moves it while sliding.
		/// </summary>
		private float _positionY;

		private BitmapFont _font;

		/// <summary>
		/// Slide state. Toggle chooses Showing or Hiding, and Update moves on to Visible or Hidden
		/// once the slide reaches its end.
		/// </summary>
		private ConsoleStateEnum _state;

		/// <summary>
		/// Blink phase for the cursor. It grows by 8 per second while the command line is live, and
		/// DrawCommandLine takes its sine.
		/// </summary>
		private float _cursorAlpha;

		/// <summary>
		/// Insertion index into CommandText, kept between 0 and CommandText.Length. DrawCommandLine
		/// takes a substring of that length, so the bound must hold.
		/// </summary>
		private int _cursorPos;

		/// <summary>
		/// Seconds left before a held key repeats: 0.5 for the first repeat, then 0.075 between
		/// later ones.
		/// </summary>
		private float _keyRepeatTimer;

		/// <summary>
		/// The key whose hold time is being tracked. Only a different, non-None key restarts the
		/// long initial delay.
		/// </summary>
		private Keys _lastPressedKey;

		/// <summary>
		/// Command history with the newest entry at index 0, trimmed to 10 entries in ParseCommand.
		/// </summary>
		private List<string> _oldCommandList;

		/// <summary>
		/// Queued commands for DoBatch. Nothing here empties it except ClearBatch.
		/// </summary>
		private List<string> _batchCommandList;

		/// <summary>
		/// Position in the history while browsing. ParseCommand sets it to -1 after each command,
		/// so the first Up press shows index 0. It starts at 0, but the history is empty until a
		/// command runs, so Up cannot move before then.
		/// </summary>
		private int _oldCommandIndex;

		/// <summary>
		/// Largest number of log lines kept. AddMessage removes the oldest lines beyond it; Draw
		/// shows only as many as fit on screen.
		/// </summary>
		public int MaxLineCount = 100;

		/// <summary>
		/// Sprite batch for all console text, opened and closed inside Draw.
		/// </summary>
		private SpriteBatch _spriteBatch;

		/// <summary>
		/// The raw active flag that Ctrl+~ or Ctrl+F11 flips. When it is false, UpdateComandLine
		/// ignores input and Draw uses the grey, fainter look.
		/// </summary>
		private bool _isActive;

		/// <summary>
		/// Sets up only the collections and the flag; no graphics objects are made here, so Init
		/// has to follow before Draw or DrawCommandLine can run.
		/// </summary>
		public Console(GameCore gameCore)
		{
			this._gameCore = gameCore;
			this._messageList = new List<ConsoleMessage>();
			this._oldCommandList = new List<string>();
			this._batchCommandList = new List<string>();
			this.CommandText = "";
			this.IsActive = true;
		}

		/// <summary>
		/// Creates the drawing objects and puts the panel above the screen. The height is half the
		/// back buffer, and _positionY is then set to minus that height, so the first Showing slide
		/// starts fully off screen. The Y passed into the rectangle here is replaced by Update on
		/// every frame.
		/// </summary>
		public void Init(BitmapFont font)
		{
			this._font = font;
			this._triangleBatch = new TriangleBatch(GameCore.GraphicsDeviceStatic);
			this._rect = new Rectangle(0, (int)this._positionY, 500, GameCore.GraphicsDeviceStatic.PresentationParameters.BackBufferHeight / 2);
			this._positionY = -(float)this._rect.Height;
			this._spriteBatch = new SpriteBatch(this._gameCore.GraphicsDevice);
		}

		/// <summary>
		/// From Hidden, or while already sliding in, the state becomes Showing and editor focus is
		/// cleared so keys reach the console. From any other state it becomes Hiding, so pressing
		/// toggle during Hiding keeps hiding rather than reversing.
		/// </summary>
		public void Toggle()
		{
			if (this._state == ConsoleStateEnum.Hidden || this._state == ConsoleStateEnum.Showing)
			{
				this._state = ConsoleStateEnum.Showing;
				GameCore.Editor.SetFocusComponent(null);
				return;
			}
			this._state = ConsoleStateEnum.Hiding;
		}

		/// <summary>
		/// Empties only the log; the history, the batch queue and the current line are kept.
		/// </summary>
		public void ClearAll()
		{
			this._messageList.Clear();
		}

		/// <summary>
		/// Handles one frame of command-line input. It runs only when the console is active and
		/// fully Visible, so nothing is typed while the panel slides. Character entry is checked
		/// first, then at most one editing key from the else-if chain below, and each frame ends by
		/// advancing the cursor blink.
		/// </summary>
		public void UpdateComandLine(float elapsedTime)
		{
			if (!this.IsActive || this._state != ConsoleStateEnum.Visible)
			{
				return;
			}
			// Finds the key pressed this frame and, when it differs from the tracked key, starts
			// the 0.5 second delay before repeating.
			Keys keys = GameInput.SystemGetPressedKey(true);
			if (this._lastPressedKey != keys && keys != Keys.None)
			{
				this._keyRepeatTimer = 0.5f;
				this._lastPressedKey = keys;
			}
			// While the tracked key stays down, the timer counts down. Once it runs out, the
			// stored previous keyboard state is cleared, which lets the held key read as pressed
			// again on a later check, and the timer restarts at 0.075 s. Holding Left therefore
			// moves once at the press, again after half a second, and then about every 0.075 s.
			if (GameInput.SystemKeyDown(this._lastPressedKey))
			{
				this._keyRepeatTimer -= elapsedTime;
				if (this._keyRepeatTimer <= 0f)
				{
					GameInput.ClearLastKeyboadState();
					this._keyRepeatTimer = 0.075f;
				}
			}
			else
			{
				// Releasing the key restores the full initial delay for the next hold.
				this._keyRepeatTimer = 0.5f;
			}
			char typedChar;
			// Typing is skipped while Ctrl is held, so Ctrl+arrow word jumps and the Ctrl+~ toggle
			// do not also insert characters. For example, "vsyc" with the cursor at 3 plus a typed
			// 'n' becomes "vsync" with the cursor at 4.
			if (!GameInput.ControlDown && GameInput.TryConvertKeyboardInput(out typedChar) && this.CommandText.Length < 64)
			{
				if (this._cursorPos < this.CommandText.Length)
				{
					this.CommandText = this.CommandText.Insert(this._cursorPos, typedChar.ToString());
				}
				else
				{
					this.CommandText += typedChar.ToString();
				}
				this._cursorPos++;
			}
			// Escape clears the line when the cursor is past the start and closes the console when
			// the cursor is at 0. The test is on the cursor, not the text length, so with the
			// cursor at 0 in front of text the console closes and the text stays.
			if (GameInput.SystemKeyPressed(Keys.Escape))
			{
				if (this._cursorPos > 0)
				{
					this.CommandText = "";
					this._cursorPos = 0;
				}
				else
				{
					this.Toggle();
				}
			}
			else
			{
				// Backspace removes the character left of the cursor and moves the cursor back one
				// place.
				if (GameInput.SystemKeyPressed(Keys.Back))
				{
					if (this._cursorPos > 0)
					{
						this.CommandText = this.CommandText.Remove(this._cursorPos - 1, 1);
						this._cursorPos--;
					}
				}
				else
				{
					// Delete removes the character under the cursor; the cursor does not move.
					if (GameInput.SystemKeyPressed(Keys.Delete))
					{
						if (this._cursorPos < this.CommandText.Length)
						{
							this.CommandText = this.CommandText.Remove(this._cursorPos, 1);
						}
					}
					else
					{
						if (GameInput.SystemKeyPressed(Keys.Left))
						{
							// Ctrl+Left first skips whitespace to the left, then skips the word
							// and stops at that word's first character. In "goto 10 20" with the
							// cursor at 10, it stops at 8; pressed again, it stops at 5.
							if (GameInput.ControlDown)
							{
								bool foundWord = false;
								while (this._cursorPos > 0)
								{
									if (!char.IsWhiteSpace(this.CommandText[this._cursorPos - 1]))
									{
										foundWord = true;
										this._cursorPos--;
									}
									else
									{
										if (foundWord)
										{
											break;
										}
										this._cursorPos--;
									}
								}
							}
							else
							{
								if (this._cursorPos > 0)
								{
									this._cursorPos--;
								}
							}
						}
						else
						{
							if (GameInput.SystemKeyPressed(Keys.Right))
							{
								// Ctrl+Right moves past the rest of the current word and the
								// spaces after it, stopping at the next word's start. In "goto 10
								// 20", from 0 it stops at 5. The loop never goes past index
								// Length-1, so from 8 it stops at 9, one place before the end.
								if (GameInput.ControlDown)
								{
									bool foundSpace = false;
									while (this._cursorPos < this.CommandText.Length - 1)
									{
										if (char.IsWhiteSpace(this.CommandText[this._cursorPos]))
										{
											foundSpace = true;
											this._cursorPos++;
										}
										else
										{
											if (foundSpace)
											{
												break;
											}
											this._cursorPos++;
										}
									}
								}
								else
								{
									if (this._cursorPos < this.CommandText.Length)
									{
										this._cursorPos++;
									}
								}
							}
							else
							{
								// Home and End jump to position 0 and to CommandText.Length.
								if (GameInput.SystemKeyPressed(Keys.Home))
								{
									this._cursorPos = 0;
								}
								else
								{
									if (GameInput.SystemKeyPressed(Keys.End))
									{
										this._cursorPos = this.CommandText.Length;
									}
									else
									{
										// Up moves toward older entries, up to the last index. It
										// loads that entry and puts the cursor at its end,
										// replacing whatever was being typed.
										if (GameInput.SystemKeyPressed(Keys.Up))
										{
											if (this._oldCommandIndex < this._oldCommandList.Count - 1)
											{
												this._oldCommandIndex++;
												this.CommandText = this._oldCommandList[this._oldCommandIndex];
												this._cursorPos = this.CommandText.Length;
											}
										}
										else
										{
											// Down moves toward newer entries but stops at index
											// 0, the newest. Browsing never returns to the unsent
											// line; Escape clears it instead.
											if (GameInput.SystemKeyPressed(Keys.Down))
											{
												if (this._oldCommandIndex > 0)
												{
													this._oldCommandIndex--;
													this.CommandText = this._oldCommandList[this._oldCommandIndex];
													this._cursorPos = this.CommandText.Length;
												}
											}
											else
											{
												// Enter runs the line. ParseCommand clears
												// CommandText and the cursor itself when it
												// finishes.
												if (GameInput.SystemKeyPressed(Keys.Enter))
												{
													this.ParseCommand();
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// The blink phase grows only on frames that got past the early return above, so the
			// cursor pulses only while input is live.
			this._cursorAlpha += elapsedTime * 8f;
		}

		/// <summary>
		/// Empties the batch queue. DoBatch does not do this, so a second DoBatch call replays the
		/// same commands.
		/// </summary>
		public void ClearBatch()
		{
			this._batchCommandList.Clear();
		}

		/// <summary>
		/// Appends one raw command line to the batch queue; it is not parsed until DoBatch runs.
		/// </summary>
		public void AddBatchCommand(string cmd)
		{
			this._batchCommandList.Add(cmd);
		}

		/// <summary>
		/// Each queued line is written into CommandText and parsed exactly as if typed: it is
		/// echoed, added to history and dispatched. Whatever the user had typed is overwritten, and
		/// the line is left empty afterward. An empty queue prints nothing.
		/// </summary>
		public void DoBatch()
		{
			if (this._batchCommandList.Count > 0)
			{
				this.AddMessage(string.Format("~ Batch of {0} commands:", this._batchCommandList.Count), ConsoleMessageType.System);
				this._batchCommandList.ForEach(delegate(string str)
				{
					this.CommandText = str;
					this.ParseCommand();
				});
			}
		}

		/// <summary>
		/// Joins every word after the command with no separator, so a list of values split by
		/// spaces becomes one comma string. "bgr = 10, 20, 30" arrives as bgr, "10,", "20,", "30"
		/// and yields "10,20,30".
		/// </summary>
		private string GetSingleCommand(List<string> commandList)
		{
			string result = "";
			for (int i = 1; i < commandList.Count; i++)
			{
				result += commandList[i];
			}
			return result;
		}

		/// <summary>
		/// Short aliases work only while Options.MasterOfTheUniverse is set; the i_have_the_power
		/// command below switches it.
		/// </summary>
		private bool IsMasterCommand(string command, string key)
		{
			return Options.MasterOfTheUniverse && Utils.Equals(command, key);
		}

		/// <summary>
		/// Splits the line on spaces, then trims and lower-cases each word, dropping empty words
		/// and lone "=" signs. "VSync = 1" becomes vsync, 1. Every argument, file names included,
		/// therefore arrives in lower case, while the echo and the unknown-command message show the
		/// text as typed.
		/// </summary>
		private void ParseCommand()
		{
			string[] parts = this.CommandText.Split(new char[]
			{
				' '
			});
			List<string> list = new List<string>();
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				string word = part.Trim().ToLower();
				if (word.Length > 0 && !word.Equals("="))
				{
					list.Add(word);
				}
			}
			// A blank or all-"=" line only resets the edit state and runs nothing, so it is
			// neither echoed nor stored in history.
			if (list.Count == 0)
			{
				this.CommandText = "";
				this._cursorPos = 0;
			}
			if (list.Count > 0)
			{
				string command = list[0];
				this.AddMessage(string.Format("~ {0}", this.CommandText), ConsoleMessageType.System);
				// Duplicates are caught only against the newest entry. Running "cls" twice stores
				// it once, but "cls", "hud", "cls" stores three entries. Past 10 entries the
				// oldest are dropped.
				if (this._oldCommandList.Count == 0 || !this._oldCommandList[0].Equals(this.CommandText))
				{
					this._oldCommandList.Insert(0, this.CommandText);
					while (this._oldCommandList.Count > 10)
					{
						this._oldCommandList.RemoveAt(this._oldCommandList.Count - 1);
					}
				}
				// Resets browsing so the next Up starts again from the newest entry.
				this._oldCommandIndex = -1;
				if (Utils.Equals(command, "cls"))
				{
					this.ClearAll();
				}
				else
				{
					// With an argument, VSync is set through the game core; the reply always shows
					// the current Options.VSync.
					if (Utils.Equals(command, "vsync"))
					{
						if (list.Count > 1)
						{
							this._gameCore.SetVSync(Utils.ParseBool(list[1]));
						}
						this.AddMessage(string.Format("- VSync = {0}", Options.VSync), ConsoleMessageType.Command);
					}
					else
					{
						// Sets Options.WarningTexts; the reply prints that value under the label
						// "Gore".
						if (Utils.Equals(command, "text_warnings"))
						{
							if (list.Count > 1)
							{
								Options.WarningTexts = Utils.ParseBool(list[1]);
							}
							this.AddMessage(string.Format("- Gore = {0}", Options.WarningTexts), ConsoleMessageType.Command);
						}
						else
						{
							// Values 0 to 3 are cast straight to the HUD mode, and any other
							// integer selects Both; "hud 7" gives Both. A non-numeric argument
							// leaves the mode unchanged.
							if (Utils.Equals(command, "hud"))
							{
								int hudMode;
								if (list.Count > 1 && int.TryParse(list[1], out hudMode))
								{
									if (hudMode >= 0 && hudMode <= 3)
									{
										Options.HUDMode = (HUDModeEnum)hudMode;
									}
									else
									{
										Options.HUDMode = HUDModeEnum.Both;
									}
								}
								this.AddMessage(string.Format("- HUD mode = {0}", Options.HUDMode), ConsoleMessageType.Command);
							}
							else
							{
								// TryParse writes straight into Options.MaxFPS, and the game core
								// applies it only on success. On failure TryParse stores 0 in its
								// out field, so "max_fps abc" leaves MaxFPS at 0 without calling
								// SetMaxFPS.
								if (Utils.Equals(command, "max_fps"))
								{
									if (list.Count > 1 && int.TryParse(list[1], out Options.MaxFPS))
									{
										this._gameCore.SetMaxFPS();
									}
									this.AddMessage(string.Format("- max_fps = {0}", Options.MaxFPS), ConsoleMessageType.Command);
								}
								else
								{
									// The value is a percentage: "font_scale 150" stores 1.5, and
									// the reply converts back and shows 150.
									if (Utils.Equals(command, "font_scale"))
									{
										int fontScale;
										if (list.Count > 1 && int.TryParse(list[1], out fontScale))
										{
											Options.FontScale = (float)fontScale / 100f;
										}
										this.AddMessage(string.Format("- font_scale = {0}", (int)(Options.FontScale * 100f)), ConsoleMessageType.Command);
									}
									else
									{
										// The percentage is clamped to 0–100 before scaling, so
										// "hit_effect 250" stores 1.0 and replies "100 %".
										if (Utils.Equals(command, "hit_effect"))
										{
											int hitEffect;
											if (list.Count > 1 && int.TryParse(list[1], out hitEffect))
											{
												Options.HitEffectFactor = (float)Utils.Clamp(hitEffect, 0, 100) / 100f;
											}
											this.AddMessage(string.Format("- hit_effect = {0} %", (int)(Options.HitEffectFactor * 100f)), ConsoleMessageType.Command);
										}
										else
										{
											// The long name always works and "di" works only in
											// master mode. The TryParse result is not checked, so
											// a non-numeric argument leaves the mode at 0.
											if (Utils.Equals(command, "debug_info") || this.IsMasterCommand(command, "di"))
											{
												if (list.Count > 1)
												{
													int.TryParse(list[1], out Options.DebugInfoMode);
												}
												this.AddMessage(string.Format("- debug info = {0}", Options.DebugInfoMode), ConsoleMessageType.Command);
											}
											else
											{
												// Same pattern as debug_info, applied to the sound
												// debug mode.
												if (Utils.Equals(command, "sound_debug_info") || this.IsMasterCommand(command, "sdi"))
												{
													if (list.Count > 1)
													{
														int.TryParse(list[1], out Options.SoundDebugInfoMode);
													}
													this.AddMessage(string.Format("- sound debug info = {0}", Options.SoundDebugInfoMode), ConsoleMessageType.Command);
												}
												else
												{
													// Prints the Steam manager's state. It has no master
													// alias and works in every mode.
													if (Utils.Equals(command, "steam"))
													{
														GameCore.SteamManager.Dump();
													}
													else
													{
														// Both spellings need master mode. The word "all"
														// unlocks every achievement unless a third word
														// parses as exactly 0, so "sach all 0" locks all and
														// "sach all x" unlocks all. Any other name goes
														// through GetAchievementIdByString, and an UNKNOWN
														// result reports an error.
														if (this.IsMasterCommand(command, "steam_ach") || this.IsMasterCommand(command, "sach"))
														{
															if (list.Count > 1)
															{
																string achievementName = list[1];
																if (Utils.Equals(achievementName, "all"))
																{
																	int unlockAllValue = 1;
																	if (list.Count >= 3 && int.TryParse(list[2], out unlockAllValue) && unlockAllValue == 0)
																	{
																		GameJnG.LockAllAchievements();
																	}
																	else
																	{
																		GameJnG.UnlockAllAchievements();
																	}
																}
																else
																{
																	GameAchievementEnum achievementId = GameJnG.GetAchievementIdByString(achievementName);
																	if (achievementId != GameAchievementEnum.UNKNOWN)
																	{
																		int unlockValue = 1;
																		if (list.Count >= 3 && int.TryParse(list[2], out unlockValue) && unlockValue == 0)
																		{
																			GameJnG.LockAchievement(achievementId);
																			this.AddMessage(string.Format("- Achievement '{0}' locked", achievementId), ConsoleMessageType.Command);
																		}
																		else
																		{
																			GameJnG.UnlockAchievement(achievementId);
																			this.AddMessage(string.Format("- Achievement '{0}' unlocked", achievementId), ConsoleMessageType.Command);
																		}
																	}
																	else
																	{
																		this.AddMessage(string.Format("- Wrong achievement name '{0}'", achievementName), ConsoleMessageType.Error);
																	}
																}
															}
															else
															{
																this.AddMessage("- Undefined achievement name (see 'steam' command)", ConsoleMessageType.Error);
															}
														}
														else
														{
															// Needs master mode and both a name and an integer.
															// A value that fails to parse is reported and
															// nothing is set.
															if (this.IsMasterCommand(command, "steam_stat") || this.IsMasterCommand(command, "sstat"))
															{
																if (list.Count > 2)
																{
																	string statName = list[1];
																	int statValue;
																	if (!int.TryParse(list[2], out statValue))
																	{
																		this.AddMessage(string.Format("- Wrong value: '{0}'", list[2]), ConsoleMessageType.Command);
																	}
																	else
																	{
																		GameCore.SteamManager.SetStat(statName, statValue);
																		this.AddMessage(string.Format("- Steam stat '{0}' set to {1}", statName, statValue), ConsoleMessageType.Command);
																	}
																}
																else
																{
																	this.AddMessage("- Undefined stat name (see 'steam' command)", ConsoleMessageType.Error);
																}
															}
															else
															{
																// With an argument, its boolean form is passed to
																// ResetAllStats; with none, false is passed.
																if (Utils.Equals(command, "steam_reset_stats") || this.IsMasterCommand(command, "srs"))
																{
																	if (list.Count > 1)
																	{
																		GameCore.SteamManager.ResetAllStats(Utils.ParseBool(list[1]));
																	}
																	else
																	{
																		GameCore.SteamManager.ResetAllStats(false);
																	}
																}
																else
																{
																	// Sets the master flag when an argument is given and
																	// always reports the current state. The flag enables
																	// the short aliases and the whole block of commands
																	// further down.
																	if (Utils.Equals(command, "i_have_the_power"))
																	{
																		if (list.Count > 1)
																		{
																			Options.MasterOfTheUniverse = Utils.ParseBool(list[1]);
																		}
																		if (Options.MasterOfTheUniverse)
																		{
																			this.AddMessage("- I have the POWER!", ConsoleMessageType.Cheat);
																		}
																		else
																		{
																			this.AddMessage("- I am not He-man.", ConsoleMessageType.Cheat);
																		}
																	}
																	else
																	{
																		// Without an argument this cheat turns on. Turning
																		// it on zeroes every hero's heat, stops overheating
																		// and marks the game as cheated; turning it off does
																		// not clear that mark.
																		if (Utils.Equals(command, "cheat_no_heat") || this.IsMasterCommand(command, "ch"))
																		{
																			if (list.Count > 1)
																			{
																				Cheat.NoHeat = Utils.ParseBool(list[1]);
																			}
																			else
																			{
																				Cheat.NoHeat = true;
																			}
																			if (Cheat.NoHeat)
																			{
																				GameJnG.HeroList.ForEach(delegate(Hero hero)
																				{
																					hero.Heat = 0f;
																					hero.StopOverheating();
																				});
																				GameJnG.SetCheater(true);
																			}
																			this.AddMessage(string.Format("- Cheat no heat = {0}", Cheat.NoHeat), ConsoleMessageType.Cheat);
																		}
																		else
																		{
																			// Same on/off pattern as no-heat; turning it on
																			// refills every hero's HP to 100 %.
																			if (Utils.Equals(command, "cheat_no_damage") || this.IsMasterCommand(command, "cd"))
																			{
																				if (list.Count > 1)
																				{
																					Cheat.NoDamage = Utils.ParseBool(list[1]);
																				}
																				else
																				{
																					Cheat.NoDamage = true;
																				}
																				if (Cheat.NoDamage)
																				{
																					GameJnG.HeroList.ForEach(delegate(Hero hero)
																					{
																						hero.HPPercent = 1f;
																					});
																					GameJnG.SetCheater(true);
																				}
																				this.AddMessage(string.Format("- Cheat no damage = {0}", Cheat.NoDamage), ConsoleMessageType.Cheat);
																			}
																			else
																			{
																				// Same pattern, refilling mana to 100 %. The reply
																				// says "done" even when the argument turned the
																				// cheat off.
																				if (command.Equals("cheat_full_mana") || this.IsMasterCommand(command, "cm"))
																				{
																					if (list.Count > 1)
																					{
																						Cheat.FullMana = Utils.ParseBool(list[1]);
																					}
																					else
																					{
																						Cheat.FullMana = true;
																					}
																					if (Cheat.FullMana)
																					{
																						GameJnG.HeroList.ForEach(delegate(Hero hero)
																						{
																							hero.ManaPercent = 1f;
																						});
																						GameJnG.SetCheater(true);
																					}
																					this.AddMessage("- Cheat full mana done", ConsoleMessageType.Normal);
																				}
																				else
																				{
																					// Rebuilds the shop offer with the two large values
																					// and marks the game as cheated.
																					if (command.Equals("cheat_full_shop") || this.IsMasterCommand(command, "cfs"))
																					{
																						GameJnG.ShopOffer.Build(999999, 999999);
																						GameJnG.SetCheater(true);
																						this.AddMessage("- Cheat full shop activated", ConsoleMessageType.Normal);
																					}
																					else
																					{
																						// Unpauses and finishes the current level as a win
																						// with the fly-out; this one marks the game as
																						// cheated.
																						if (command.Equals("came_saw_won") || this.IsMasterCommand(command, "vvv"))
																						{
																							this._gameCore.Pause(false);
																							GameJnG.SetFinishLevel(GameCore.GameLevel, FinishLevelModeEnum.WinAndFlyOut, 0f);
																							GameJnG.SetCheater(true);
																						}
																						else
																						{
																							// Unpauses and finishes the current level as failed.
																							// Unlike the win, this does not mark the game as
																							// cheated.
																							if (command.Equals("came_saw_failed") || this.IsMasterCommand(command, "vvf"))
																							{
																								this._gameCore.Pause(false);
																								GameJnG.SetFinishLevel(GameCore.GameLevel, FinishLevelModeEnum.Failed, 0f);
																							}
																							else
																							{
																								// With no argument the value defaults to 1 and every
																								// secret level is shown, marking the game as
																								// cheated. An argument of 0 hides them. A
																								// non-numeric argument also ends up 0 through
																								// TryParse, so "iad x" hides them too.
																								if (command.Equals("i_am_discoverer") || this.IsMasterCommand(command, "iad"))
																								{
																									int showValue = 1;
																									if (list.Count > 1)
																									{
																										int.TryParse(list[1], out showValue);
																									}
																									if (showValue != 0)
																									{
																										GameJnG.SetCheater(true);
																										GameJnG.Campaign.ShowAllSecretLevels();
																										this.AddMessage("- All secret levels are discovered!", ConsoleMessageType.Normal);
																									}
																									else
																									{
																										Campaign.HideAllSecretLevels();
																										this.AddMessage("- All secret levels are hidden.", ConsoleMessageType.Normal);
																									}
																								}
																								else
																								{
																									// An integer argument sets the cash and marks the
																									// game as cheated; the reply always shows the
																									// current amount under the name typed.
																									if (command.Equals("be_rich_is_funny") || this.IsMasterCommand(command, "cash"))
																									{
																										int cash;
																										if (list.Count > 1 && int.TryParse(list[1], out cash))
																										{
																											GameJnG.Cash = cash;
																											GameJnG.SetCheater(true);
																										}
																										this.AddMessage(string.Format("- {0} = {1}", command, GameJnG.Cash), ConsoleMessageType.Command);
																									}
																									else
																									{
																										// Deletes save slots 1 through 5 and resets both the
																										// option and game save numbers to 0, so no profile
																										// stays selected.
																										if (command.Equals("clear_profiles") || this.IsMasterCommand(command, "cprof"))
																										{
																											for (int i = 1; i <= 5; i++)
																											{
																												SaveGame.Delete(i);
																											}
																											Options.SaveGameNumber = (GameJnG.SaveGameNumber = 0);
																											this.AddMessage("- Save game profiles 1 - 5 deleted", ConsoleMessageType.Command);
																										}
																										else
																										{
																											// Loads the named text bundle, or reloads the
																											// current language when no name is given, then
																											// pushes the new texts into the game.
																											if (command.Equals("language") || Utils.Equals(command, "lang"))
																											{
																												if (list.Count > 1)
																												{
																													TextBundle.Load(list[1]);
																												}
																												else
																												{
																													TextBundle.Load(TextBundle.Language);
																												}
																												GameJnG.SetTexts();
																												this.AddMessage("Text bundle reloaded", ConsoleMessageType.Command);
																											}
																											else
																											{
																												// Every command in this block needs master mode,
																												// even those listed with their long names. When the
																												// flag is off, any name not matched above ends at
																												// the unknown-command message below.
																												if (Options.MasterOfTheUniverse)
																												{
																													// Reloads the current level, but only with no
																													// arguments. "reload x" matches nothing further down
																													// and is reported as unknown.
																													if (command.Equals("reload") && list.Count <= 1)
																													{
																														this.AddMessage(string.Format("- Reload current level: {0}", GameCore.GameLevel.Id), ConsoleMessageType.Command);
																														GameCore.GameLevel.Reload(null, false);
																													}
																													else
																													{
																														// Reloads item data, then rebuilds each hero's ship
																														// so the new item values take effect.
																														if (command.Equals("reload_items") || this.IsMasterCommand(command, "ri"))
																														{
																															GameCore.GlobalContent.ReloadDataFiles(DataType.Item);
																															foreach (Hero hero in GameJnG.HeroList)
																															{
																																hero.RebuildShipConfiguration();
																															}
																														}
																														else
																														{
																															if (command.Equals("reload_texts") || Utils.Equals(command, "rt"))
																															{
																																TextBundle.Load(TextBundle.Language);
																																GameJnG.SetTexts();
																																this.AddMessage("Text bundle reloaded", ConsoleMessageType.Command);
																															}
																															else
																															{
																																// Reloads the Tetrix levels and restarts either the
																																// level given or the current one when the argument
																																// is missing or not numeric; marks the game as
																																// cheated.
																																if (command.Equals("tetrix_level") || Utils.Equals(command, "txl"))
																																{
																																	GameJnG.ShopMenu.Atarix.ContentTetrix.LoadLevels();
																																	int tetrixLevel;
																																	if (list.Count < 2 || !int.TryParse(list[1], out tetrixLevel))
																																	{
																																		tetrixLevel = GameJnG.ShopMenu.Atarix.ContentTetrix.CurrentLevelNumber;
																																	}
																																	GameJnG.ShopMenu.Atarix.ContentTetrix.StartLevel(tetrixLevel);
																																	GameJnG.SetCheater(true);
																																	this.AddMessage(string.Format("Tetrix level {0} reloaded", tetrixLevel), ConsoleMessageType.Command);
																																}
																																else
																																{
																																	// Takes the part entries from hero/hero.txt and
																																	// hero/ship/ files and removes them, so parts no
																																	// longer in those files do not linger. Each distinct
																																	// file is then reloaded in lower-cased name order,
																																	// and only uninitialised parts are initialised. The
																																	// query is turned into a list first so the removals
																																	// do not change the collection it is still reading.
																																	if (command.Equals("reload_hero") || Utils.Equals(command, "rh"))
																																	{
																																		List<KeyValuePair<string, PartData>> heroParts = (from p in GameCore.GlobalContent.PartDatas
																																		where p.Value.FileName.Contains("hero/hero.txt") || p.Value.FileName.Contains("hero/ship/")
																																		select p).ToList<KeyValuePair<string, PartData>>();
																																		HashSet<string> fileNames = new HashSet<string>();
																																		foreach (KeyValuePair<string, PartData> heroPart in heroParts)
																																		{
																																			GameCore.GlobalContent.PartDatas.Remove(heroPart.Key);
																																			fileNames.Add(heroPart.Value.FileName);
																																		}
																																		this.AddMessage(string.Format("Founded {0} hero parts in {1} files", heroParts.Count, fileNames.Count), ConsoleMessageType.Command);
																																		foreach (string fileName in from s in fileNames
																																		orderby s.ToLower()
																																		select s)
																																		{
																																			DataLoader.LoadDataFile(fileName, GameCore.GlobalContent, DataType.Part, null);
																																			this.AddMessage(string.Format("File {0} reloaded", fileName), ConsoleMessageType.Command);
																																		}
																																		foreach (PartData partData in GameCore.GlobalContent.PartDatas.Values)
																																		{
																																			if (!partData.IsInitialised)
																																			{
																																				partData.Init();
																																			}
																																		}
																																		// Outside the editor, each hero's small ship is
																																		// rebuilt at its current world position, and the
																																		// shop's big-ship preview is re-initialised when the
																																		// shop menu exists.
																																		if (!GameCore.IsEditorEnabled)
																																		{
																																			foreach (Hero hero in GameJnG.HeroList)
																																			{
																																				hero.CreateSmallShip(null, hero.MyObject.WorldPosition);
																																			}
																																			if (GameCore.IsShopMenuEnabled)
																																			{
																																				GameJnG.ShopMenu.BigShip.Init(GameJnG.ShopMenu.MyHero);
																																			}
																																		}
																																	}
																																	else
																																	{
																																		// Enabling screenshot mode also sets the hit effect
																																		// to 0; disabling it leaves the hit effect at 0
																																		// rather than restoring it.
																																		if (command.Equals("screen_shot_mode") || Utils.Equals(command, "ssm"))
																																		{
																																			if (list.Count > 1)
																																			{
																																				Options.ScreenShotModeEnabled = Utils.ParseBool(list[1]);
																																				if (Options.ScreenShotModeEnabled)
																																				{
																																					Options.HitEffectFactor = 0f;
																																				}
																																			}
																																			this.AddMessage(string.Format("- screen_shot_mode: {0}", Options.ScreenShotModeEnabled ? "Enabled" : "Disabled"), ConsoleMessageType.Command);
																																		}
																																		else
																																		{
																																			// With no arguments this prints the current
																																			// background colour. Otherwise the remaining words
																																			// are joined through GetSingleCommand and read as
																																			// three integers, so "bgr 10, 20, 30" sets the
																																			// colour to (10, 20, 30).
																																			if (command.Equals("bgr"))
																																			{
																																				if (list.Count == 1)
																																				{
																																					this.AddMessage(string.Format("- bgr = {0}, {1}, {2}", Options.BgrColor.R, Options.BgrColor.G, Options.BgrColor.B), ConsoleMessageType.Command);
																																				}
																																				else
																																				{
																																					int[] rgb;
																																					if (list.Count >= 2 && Utils.TryGetIntArray(this.GetSingleCommand(list), 3, 3, out rgb))
																																					{
																																						Options.BgrColor = new Color(rgb[0], rgb[1], rgb[2]);
																																						this.AddMessage(string.Format("- bgr = {0}, {1}, {2}", Options.BgrColor.R, Options.BgrColor.G, Options.BgrColor.B), ConsoleMessageType.Command);
																																					}
																																					else
																																					{
																																						this.AddMessage("- wrong params. Usage: bgr = R,G,B", ConsoleMessageType.Error);
																																					}
																																				}
																																			}
																																			else
																																			{
																																				// Parses and clamps to 0–2. A failed parse still
																																				// writes 0 through TryParse and skips the clamp.
																																				if (command.Equals("scissors"))
																																				{
																																					if (list.Count > 1 && int.TryParse(list[1], out Options.ScissorsMode))
																																					{
																																						Options.ScissorsMode = Utils.Clamp(Options.ScissorsMode, 0, 2);
																																					}
																																					this.AddMessage(string.Format("- scissors = {0}", Options.ScissorsMode), ConsoleMessageType.Command);
																																				}
																																				else
																																				{
																																					// Same as scissors, applied to the editor's scissors
																																					// mode.
																																					if (command.Equals("ed_scissors"))
																																					{
																																						if (list.Count > 1 && int.TryParse(list[1], out GameCore.Editor.ScissorsMode))
																																						{
																																							GameCore.Editor.ScissorsMode = Utils.Clamp(GameCore.Editor.ScissorsMode, 0, 2);
																																						}
																																						this.AddMessage(string.Format("- ed_scissors = {0}", GameCore.Editor.ScissorsMode), ConsoleMessageType.Command);
																																					}
																																					else
																																					{
																																						// Reads one or two values. With one, the camera
																																						// keeps its Y. The gtk form multiplies the whole
																																						// position by 1000, including a kept Y: "gtk 2, 3"
																																						// moves to (2000, 3000), and "gtk 5" moves to (5000,
																																						// Y × 1000).
																																						if (command.Equals("goto") || command.Equals("gt") || command.Equals("gtk"))
																																						{
																																							int[] coords;
																																							if (list.Count > 1 && Utils.TryGetIntArray(this.GetSingleCommand(list), 1, 2, out coords))
																																							{
																																								Vector2 position;
																																								if (coords.Length > 1)
																																								{
																																									position = new Vector2((float)coords[0], (float)coords[1]);
																																								}
																																								else
																																								{
																																									position = new Vector2((float)coords[0], GameCore.CurrentLevel.Camera.Position.Y);
																																								}
																																								if (command.Equals("gtk"))
																																								{
																																									position *= 1000f;
																																								}
																																								GameCore.CurrentLevel.Camera.Position = position;
																																								this.AddMessage(string.Format("- goto = {0}, {1}", position.X, position.Y), ConsoleMessageType.Command);
																																							}
																																							else
																																							{
																																								this.AddMessage("- wrong params. Usage: goto = x[, y]", ConsoleMessageType.Error);
																																							}
																																						}
																																						else
																																						{
																																							// Shows or sets a boolean option: without an
																																							// argument it only reports, and with one it parses a
																																							// bool.
																																							if (command.Equals("debug_no_particles"))
																																							{
																																								if (list.Count > 1)
																																								{
																																									Options.DebugNoParticles = Utils.ParseBool(list[1]);
																																								}
																																								this.AddMessage(string.Format("- {0} = {1}", command, Options.DebugNoParticles), ConsoleMessageType.Command);
																																							}
																																							else
																																							{
																																								// Same report-or-set pattern for the debug pause
																																								// option.
																																								if (command.Equals("debug_pause"))
																																								{
																																									if (list.Count > 1)
																																									{
																																										Options.DebugPause = Utils.ParseBool(list[1]);
																																									}
																																									this.AddMessage(string.Format("- {0} = {1}", command, Options.DebugPause), ConsoleMessageType.Command);
																																								}
																																								else
																																								{
																																									// A successful parse also sets DebugPath to whether
																																									// the mode is non-zero. A failed parse writes 0 to
																																									// the mode through TryParse but leaves DebugPath
																																									// unchanged.
																																									if (command.Equals("debug"))
																																									{
																																										if (list.Count > 1 && int.TryParse(list[1], out Options.DebugQuickInfoMode))
																																										{
																																											if (Options.DebugQuickInfoMode == 0)
																																											{
																																												Options.DebugPath = false;
																																											}
																																											else
																																											{
																																												Options.DebugPath = true;
																																											}
																																										}
																																										this.AddMessage(string.Format("- {0} = {1}", command, Options.DebugQuickInfoMode), ConsoleMessageType.Command);
																																									}
																																									else
																																									{
																																										// Saves the selected editor object's path to
																																										// path.txt. With nothing selected it does nothing
																																										// and prints no message.
																																										if (command.Equals("path"))
																																										{
																																											if (GameCore.Editor.CurrentObject != null)
																																											{
																																												string pathFileName = "path.txt";
																																												GameCore.Editor.SavePathToFile(GameCore.Editor.CurrentObject, pathFileName);
																																												this.AddMessage(string.Format("- Path saved to '{0}'", pathFileName), ConsoleMessageType.Command);
																																											}
																																										}
																																										else
																																										{
																																											// Report-or-set for skipping expired objects; "sex"
																																											// is a plain alias inside this master-only block.
																																											if (command.Equals("skip_expired") || command.Equals("sex"))
																																											{
																																												if (list.Count > 1)
																																												{
																																													Options.SkipExpiredObjects = Utils.ParseBool(list[1]);
																																												}
																																												this.AddMessage(string.Format("- {0} = {1}", command, Options.SkipExpiredObjects), ConsoleMessageType.Command);
																																											}
																																											else
																																											{
																																												if (command.Equals("dump_unused"))
																																												{
																																													DebugUtils.DumpUnusedEmitters(GameCore.GameLevel);
																																												}
																																												else
																																												{
																																													if (command.Equals("dump_object"))
																																													{
																																														GameObject.DebugPrint(GameCore.Editor.CurrentObject, 0);
																																													}
																																													else
																																													{
																																														// Reloads the data constants, then either loads the
																																														// given level file or, with no argument, fully
																																														// reloads the editor's level. The file name is
																																														// lower-cased like every other word.
																																														if (command.Equals("level_file"))
																																														{
																																															DataConstant.Reload();
																																															if (list.Count != 1)
																																															{
																																																this.AddMessage(string.Format("- Loading level from '{0}'...", list[1]), ConsoleMessageType.Command);
																																																GameCore.LoadGameLevel(list[1], null, true);
																																															}
																																															else
																																															{
																																																GameCore.Editor.ReloadLevelFull();
																																															}
																																														}
																																														else
																																														{
																																															// Like level_file, but builds the path as the level
																																															// directory, then the given folder, then level.txt.
																																															if (command.Equals("level_dir"))
																																															{
																																																DataConstant.Reload();
																																																if (list.Count != 1)
																																																{
																																																	string levelPath = Path.Combine(GameCore.LEVEL_DIR, list[1], "level.txt");
																																																	this.AddMessage(string.Format("- Loading level from '{0}'...", levelPath), ConsoleMessageType.Command);
																																																	GameCore.LoadGameLevel(levelPath, null, true);
																																																}
																																																else
																																																{
																																																	GameCore.Editor.ReloadLevelFull();
																																																}
																																															}
																																															else
																																															{
																																																if (command.Equals("use_default_factors") || this.IsMasterCommand(command, "udf"))
																																																{
																																																	if (list.Count > 1)
																																																	{
																																																		Options.UseDefaultFactors = Utils.ParseBool(list[1]);
																																																	}
																																																	this.AddMessage(string.Format("- {0} = {1}", command, Options.UseDefaultFactors), ConsoleMessageType.Command);
																																																}
																																																else
																																																{
																																																	if (command.Equals("campaign"))
																																																	{
																																																		GameJnG.Campaign.DebugPrint();
																																																	}
																																																	else
																																																	{
																																																		// With an argument, sets the flag and, when the shop
																																																		// menu is open, switches to the matching screen.
																																																		// Only switching back to the shop screen marks the
																																																		// game as cheated.
																																																		if (this.IsMasterCommand(command, "mia"))
																																																		{
																																																			if (list.Count > 1)
																																																			{
																																																				GameJnG.Mia = Utils.ParseBool(list[1]);
																																																				if (GameJnG.ShopMenu.State != ShopMenuState.Hidden)
																																																				{
																																																					if (GameJnG.Mia)
																																																					{
																																																						GameJnG.ShopMenu.SwitchScreen(ShopScreenEnum.Mia);
																																																					}
																																																					else
																																																					{
																																																						GameJnG.ShopMenu.SwitchScreen(ShopScreenEnum.Shop);
																																																						GameJnG.SetCheater(true);
																																																					}
																																																				}
																																																			}
																																																			this.AddMessage(string.Format("- {0} = {1}", command, GameJnG.Mia), ConsoleMessageType.Command);
																																																		}
																																																		else
																																																		{
																																																			// Loads every level in the level dictionary one
																																																			// after another with the error counter reset first,
																																																			// then reports the errors and the elapsed seconds.
																																																			// The last level loaded stays active afterward.
																																																			if (command.Equals("test_all"))
																																																			{
																																																				Stopwatch stopwatch = new Stopwatch();
																																																				stopwatch.Start();
																																																				GameCore.ErrorCount = 0;
																																																				foreach (LevelData testLevelData in GameJnG.LevelDataDictionary.Values)
																																																				{
																																																					GameCore.LoadGameLevel(testLevelData.FileName, null, true);
																																																				}
																																																				stopwatch.Stop();
																																																				this.AddMessage(string.Format("- Error count: {0}", GameCore.ErrorCount), ConsoleMessageType.System);
																																																				this.AddMessage(string.Format("- Time: {0} sec.", (float)stopwatch.ElapsedMilliseconds / 1000f), ConsoleMessageType.System);
																																																			}
																																																			else
																																																			{
																																																				// Clears all per-level statistics and returns the
																																																				// campaign to stage 0.
																																																				if (command.Equals("clear_campaign") || this.IsMasterCommand(command, "cc"))
																																																				{
																																																					GameJnG.LevelStatsDictionary.Clear();
																																																					GameJnG.SetStage(0);
																																																					this.AddMessage("- Campaign stats was cleared.", ConsoleMessageType.Command);
																																																				}
																																																				else
																																																				{
																																																					// A valid integer sets the difficulty and saves the
																																																					// current save slot at once.
																																																					if (command.Equals("difficulty") || command.Equals("diff"))
																																																					{
																																																						int difficulty;
																																																						if (list.Count > 1 && int.TryParse(list[1], out difficulty))
																																																						{
																																																							GameJnG.SetDifficulty(difficulty);
																																																							SaveGame.Save(Options.SaveGameNumber);
																																																						}
																																																						this.AddMessage(string.Format("- {0} = {1}", command, GameJnG.Difficulty), ConsoleMessageType.Command);
																																																					}
																																																					else
																																																					{
																																																						// A valid number sets the game mode, saves the
																																																						// current slot and refreshes the texts; the reply
																																																						// gives the mode as a number and a name.
																																																						if (command.Equals("game_mode") || this.IsMasterCommand(command, "gm"))
																																																						{
																																																							int gameModeNumber;
																																																							if (list.Count > 1 && int.TryParse(list[1], out gameModeNumber))
																																																							{
																																																								GameJnG.SetGameModeByNumber(gameModeNumber);
																																																								SaveGame.Save(Options.SaveGameNumber);
																																																								GameJnG.SetTexts();
																																																							}
																																																							this.AddMessage(string.Format("- {0} = {1} ({2})", command, (int)GameJnG.GameMode, GameJnG.GameMode), ConsoleMessageType.Command);
																																																						}
																																																						else
																																																						{
																																																							// Values above 999 carry the difficulty in the
																																																							// thousands: "stage 2005" sets difficulty 2 and
																																																							// stage 5. The stage is clamped to the highest stage
																																																							// number in the campaign, which therefore must hold
																																																							// at least one stage, since Max over an empty
																																																							// sequence throws.
																																																							if (command.Equals("stage"))
																																																							{
																																																								if (list.Count > 1)
																																																								{
																																																									int stage;
																																																									if (int.TryParse(list[1], out stage))
																																																									{
																																																										if (stage > 999)
																																																										{
																																																											GameJnG.SetDifficulty(stage / 1000);
																																																											GameJnG.SetStage(Utils.Clamp(stage % 1000, 0, (from s in GameJnG.Campaign.StageDataList
																																																											select s.Number).Max<int>()));
																																																											this.AddMessage(string.Format("- Stage is now = {0} and difficulty = {1}", GameJnG.StageNumber, GameJnG.Difficulty), ConsoleMessageType.Command);
																																																										}
																																																										else
																																																										{
																																																											GameJnG.SetStage(Utils.Clamp(stage, 0, (from s in GameJnG.Campaign.StageDataList
																																																											select s.Number).Max<int>()));
																																																											this.AddMessage(string.Format("- Stage is now = {0}", GameJnG.StageNumber), ConsoleMessageType.Command);
																																																										}
																																																									}
																																																									else
																																																									{
																																																										this.AddMessage(string.Format("- Wrong stage number ({0}).", list[1]), ConsoleMessageType.Error);
																																																									}
																																																								}
																																																								else
																																																								{
																																																									this.AddMessage(string.Format("- Stage : {0}", GameJnG.StageNumber), ConsoleMessageType.Command);
																																																								}
																																																							}
																																																							else
																																																							{
																																																								// With an argument, the campaign is reloaded for the
																																																								// current difficulty first. A number is a 1-based
																																																								// index into the ordered level list, so "l 3" loads
																																																								// entry 2. Other words are looked up as level names,
																																																								// and a miss falls back to level.txt in that folder.
																																																								// Every case with an argument clears the test-range
																																																								// flag, even when loading failed; with no argument
																																																								// the editor fully reloads the level.
																																																								if (command.Equals("level") || command.Equals("l"))
																																																								{
																																																									if (list.Count != 1)
																																																									{
																																																										DataConstant.Reload();
																																																										GameJnG.Campaign = Campaign.LoadCampaign(GameJnG.Difficulty);
																																																										this.AddMessage(string.Format("- Campaign for difficulty {0} reloaded.", GameJnG.Difficulty), ConsoleMessageType.System);
																																																										int levelNumber;
																																																										if (int.TryParse(list[1], out levelNumber))
																																																										{
																																																											List<LevelData> orderedLevelDataList = GameJnG.Campaign.GetOrderedLevelDataList();
																																																											if (levelNumber > 0 && levelNumber <= orderedLevelDataList.Count)
																																																											{
																																																												LevelData levelData = orderedLevelDataList[levelNumber - 1];
																																																												this.AddMessage(string.Format("- Loading campaign level #{0} from '{1}'...", levelNumber, levelData.FileName), ConsoleMessageType.Command);
																																																												// When the shop menu exists, the level is started by
																																																												// hiding the shop with that level rather than by
																																																												// loading it directly.
																																																												if (GameCore.IsShopMenuEnabled)
																																																												{
																																																													GameJnG.ShopMenu.Hide(false, levelData);
																																																												}
																																																												else
																																																												{
																																																													GameCore.LoadGameLevel(levelData, true);
																																																												}
																																																											}
																																																											else
																																																											{
																																																												this.AddMessage(string.Format("- Level number {0} is out of range (1 - {1}).", levelNumber, orderedLevelDataList.Count), ConsoleMessageType.Error);
																																																											}
																																																										}
																																																										else
																																																										{
																																																											LevelData namedLevelData = GameJnG.Campaign.GetLevelData(list[1]);
																																																											if (namedLevelData != null)
																																																											{
																																																												this.AddMessage(string.Format("- Loading level from '{0}'...", namedLevelData.FileName), ConsoleMessageType.Command);
																																																												if (GameCore.IsShopMenuEnabled)
																																																												{
																																																													GameJnG.StageNumber = 0;
																																																													GameJnG.ShopMenu.Hide(false, namedLevelData);
																																																												}
																																																												else
																																																												{
																																																													GameCore.LoadGameLevel(namedLevelData, true);
																																																												}
																																																											}
																																																											else
																																																											{
																																																												this.AddMessage(string.Format("! Level '{0}' not found in campaign. Try to load from file.", list[1]), ConsoleMessageType.System);
																																																												string levelFile = Path.Combine(GameCore.LEVEL_DIR, list[1], "level.txt");
																																																												if (!GameContent.FileExits(levelFile))
																																																												{
																																																													this.AddMessage(string.Format("Unable to load level from file '{0}'. File not exists.", levelFile), ConsoleMessageType.Error);
																																																												}
																																																												else
																																																												{
																																																													if (GameCore.IsShopMenuEnabled)
																																																													{
																																																														GameJnG.ShopMenu.Hide(false, null);
																																																													}
																																																													GameCore.LoadGameLevel(levelFile, null, true);
																																																												}
																																																											}
																																																										}
																																																										GameJnG.IsTestRangeEnabled = false;
																																																									}
																																																									else
																																																									{
																																																										GameCore.Editor.ReloadLevelFull();
																																																									}
																																																								}
																																																								else
																																																								{
																																																									// With no argument, the current save slot is used. A
																																																									// non-numeric slot is reported and becomes 0, and
																																																									// only slots above 0 load. After loading, the main
																																																									// layer is selected and the heroes are respawned in
																																																									// the shop preview if the shop has a hero, otherwise
																																																									// in the current level.
																																																									if (command.Equals("load"))
																																																									{
																																																										int saveNumber;
																																																										if (list.Count == 1)
																																																										{
																																																											saveNumber = Options.SaveGameNumber;
																																																										}
																																																										else
																																																										{
																																																											if (!int.TryParse(list[1], out saveNumber))
																																																											{
																																																												this.AddMessage(string.Format("! Wrong save game number: {0}", list[1]), ConsoleMessageType.Error);
																																																												saveNumber = 0;
																																																											}
																																																										}
																																																										if (saveNumber > 0)
																																																										{
																																																											this.AddMessage(string.Format("- Loading savegame: '{0}'...", saveNumber), ConsoleMessageType.Command);
																																																											SaveGame.Load(saveNumber, false);
																																																											GameCore.CurrentLevel.SetCurrentLayer(GameCore.GameLevel.MainLayer);
																																																											if (GameCore.IsShopMenuEnabled && GameJnG.ShopMenu.MyHero != null)
																																																											{
																																																												GameJnG.ShopMenu.SetHero(GameJnG.HeroList[GameJnG.ShopMenu.MyHero.PlayerNumber]);
																																																												GameJnG.ShopMenu.HeroPreviewLevel.SpawnHeroes(GameJnG.HeroList);
																																																											}
																																																											else
																																																											{
																																																												GameCore.CurrentLevel.SpawnHeroes(GameJnG.HeroList);
																																																											}
																																																										}
																																																									}
																																																									else
																																																									{
																																																										this.AddMessage(string.Format("! Unknown command: {0}", this.CommandText), ConsoleMessageType.Error);
																																																									}
																																																								}
																																																							}
																																																						}
																																																					}
																																																				}
																																																			}
																																																		}
																																																	}
																																																}
																																															}
																																														}
																																													}
																																												}
																																											}
																																										}
																																									}
																																								}
																																							}
																																						}
																																					}
																																				}
																																			}
																																		}
																																	}
																																}
																															}
																														}
																													}
																												}
																												else
																												{
																													this.AddMessage(string.Format("! Unknown command: {0}", this.CommandText), ConsoleMessageType.Error);
																												}
																											}
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Every path through the parser ends with an empty line and the cursor at 0, which
			// keeps _cursorPos within the new text.
			this.CommandText = "";
			this._cursorPos = 0;
		}

		/// <summary>
		/// Thin pass-through to the system input query, for callers that test keys without going
		/// through GameInput.
		/// </summary>
		public bool KeyPressed(Keys key)
		{
			return GameInput.SystemKeyPressed(key);
		}

		/// <summary>
		/// Pass-through reporting whether the key is currently held.
		/// </summary>
		public bool KeyDown(Keys key)
		{
			return GameInput.SystemKeyDown(key);
		}

		/// <summary>
		/// Slides the panel at 4000 pixels per second. A 540-pixel panel at 60 fps moves about 66.7
		/// pixels per frame and is fully shown on the ninth frame. At the end of a slide the
		/// position is clamped and the state moves on to Visible or Hidden.
		/// </summary>
		public void Update(float elapsedTime)
		{
			if (this._state == ConsoleStateEnum.Showing)
			{
				this._positionY += 4000f * elapsedTime;
				if (this._positionY > 0f)
				{
					this._positionY = 0f;
					this._state = ConsoleStateEnum.Visible;
				}
			}
			else
			{
				if (this._state == ConsoleStateEnum.Hiding)
				{
					this._positionY -= 4000f * elapsedTime;
					if (this._positionY < -(float)this._rect.Height)
					{
						this._positionY = -(float)this._rect.Height;
						this._state = ConsoleStateEnum.Hidden;
					}
				}
			}
			// The rectangle follows the viewport every frame, so a resize changes the panel's size
			// at once. The hide limit above uses the height from the previous frame.
			this._rect.Y = (int)this._positionY;
			this._rect.Width = GameCore.MainViewPort.Width;
			this._rect.Height = GameCore.MainViewPort.Height / 2;
			this.UpdateComandLine(elapsedTime);
			// Ctrl+~ or Ctrl+F11 flips the active flag, and adding Shift clears the log instead.
			// The check runs even while Hidden, but because IsActive then reads false, the flag is
			// set to true and can never be switched off from the hidden state.
			if (GameInput.ControlDown && (GameInput.SystemKeyPressed(Keys.OemTilde) || GameInput.SystemKeyPressed(Keys.F11)))
			{
				if (GameInput.ShiftDown)
				{
					this.ClearAll();
					return;
				}
				this.IsActive = !this.IsActive;
			}
		}

		/// <summary>
		/// Draws the prompt 18 pixels above the panel's bottom, fainter when inactive. It must run
		/// between the sprite batch's Begin and End, which Draw provides. The cursor is placed
		/// using the width of the text before _cursorPos, offset by 17 pixels.
		/// </summary>
		public void DrawCommandLine()
		{
			int y = (int)(this._positionY + (float)this._rect.Height - 18f);
			this._font.Write(this._spriteBatch, string.Format("> {0}", this.CommandText), 4f, (float)y, new Color(255, 255, 100, this.IsActive ? 255 : 200), TextAlign.Left, 0);
			int textWidth = this._font.GetTextWidth(this.CommandText.Substring(0, this._cursorPos));
			if (this.IsActive)
			{
				// The cursor's alpha follows a sine of the blink phase, which grows by 8 per
				// second, so the cursor pulses about 1.3 times per second.
				this._font.Write(this._spriteBatch, "|", (float)(17 + textWidth), (float)y, new Color(255, 255, 150, (int)(255.0 * (1.0 + Math.Sin((double)this._cursorAlpha) * 0.5))), TextAlign.Left, 0);
			}
		}

		/// <summary>
		/// Does nothing while Hidden. Otherwise it draws the background with the triangle batch,
		/// then all text in one deferred sprite batch: the log lines, then the command line on top.
		/// </summary>
		public void Draw()
		{
			if (this._state != ConsoleStateEnum.Hidden)
			{
				this._triangleBatch.Begin(BlendState.NonPremultiplied, Matrix.Identity);
				this._triangleBatch.DrawRect(this._rect, this.IsActive ? new Color(0, 50, 80, 200) : new Color(50, 50, 50, 100));
				this._triangleBatch.End();
				this._spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, null);
				// The newest message sits 36 pixels above the bottom, one line above the command
				// line, and older ones go up 16 pixels each. Drawing stops after the first line
				// whose position is -16 or less, so at most one line is partly cut off at the top.
				int lineY = (int)(this._positionY + (float)this._rect.Height - 36f);
				for (int i = this._messageList.Count - 1; i >= 0; i--)
				{
					ConsoleMessage consoleMessage = this._messageList[i];
					Color color;
					// The colour comes from the message type; Normal and any other type are drawn
					// white.
					switch (consoleMessage.Type)
					{
					case ConsoleMessageType.Error:
						color = new Color(255, 0, 0);
						break;
					case ConsoleMessageType.System:
						color = new Color(255, 255, 0);
						break;
					case ConsoleMessageType.Command:
						color = new Color(0, 255, 0);
						break;
					case ConsoleMessageType.Cheat:
						color = new Color(255, 100, 200);
						break;
					default:
						color = Color.White;
						break;
					}
					this._font.Write(this._spriteBatch, consoleMessage.Text, 4f, (float)lineY, color, TextAlign.Left, 0);
					lineY -= 16;
					if (lineY <= -16)
					{
						break;
					}
				}
				this.DrawCommandLine();
				this._spriteBatch.End();
			}
		}

		/// <summary>
		/// Splits the text on Environment.NewLine and drops empty pieces, so "a", blank line, "b"
		/// gives two entries and a text of only line breaks adds nothing. Each line keeps the given
		/// type. The oldest entries are then removed until at most MaxLineCount remain.
		/// </summary>
		public void AddMessage(string text, ConsoleMessageType type = ConsoleMessageType.Normal)
		{
			string[] lines = text.Split(new string[]
			{
				Environment.NewLine
			}, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				this._messageList.Add(new ConsoleMessage
				{
					Text = line,
					Type = type
				});
			}
			while (this._messageList.Count > this.MaxLineCount)
			{
				this._messageList.RemoveAt(0);
			}
		}
	}
}
