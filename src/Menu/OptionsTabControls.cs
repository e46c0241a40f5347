/*
 * Builds and runs the controls page of the options popup, where the player picks a controller type
 * (keyboard, gamepad or mouse), sees two binding columns for it and rebinds actions. The
 * constructor creates a 6×8 grid of binding buttons, one row per controls group and one column per
 * key type; Update and Draw touch only the two groups of the current controller, indexed as
 * controller value × 2 plus 0 or 1. Update runs in two modes: normal navigation through
 * ParseInput, or, once a binding button is clicked and WaitingToButton is set, polling
 * UpdateWaitingToButton each frame for the new key or button. After any binding change
 * SetButtonValues refreshes all button captions from GameInput.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace SyreVel.Menu
{
	public class OptionsTabControls : Transformation
	{
		/// <summary>
		/// Owning menu; supplies fonts, sprite batches, key polling and the input object whose
		/// pending press is cancelled after each rebind step.
		/// </summary>
		private ShopMenu _shopMenu;

		/// <summary>
		/// Parent popup; its tab, Reset and Close buttons are where keyboard navigation leaves and
		/// re-enters this page.
		/// </summary>
		private PopupMenuOptions _popupMenu;

		/// <summary>
		/// Starts on Keyboard and is changed only by OnCurrentControllerButton; it chooses which
		/// pair of groups is updated, drawn and navigated.
		/// </summary>
		private GameInput.ControllerTypeEnum _currentController = GameInput.ControllerTypeEnum.Keyboard;

		/// <summary>
		/// Binding button awaiting a new key or button; while non-null, Update skips normal input
		/// and the overlay prompt is drawn.
		/// </summary>
		public SwitchButton WaitingToButton;

		/// <summary>
		/// Outer index is the controls group (0–5), inner index is the key type (0–7); every button
		/// is created up front and never replaced.
		/// </summary>
		public SwitchButton[][] ControlsButtonArray;

		public SwitchButton CurrentControllerButton;

		public HorizontalSlider SliderMouseSensitivity;

		/// <summary>
		/// Button found selected among the visible buttons in the latest Update; reset to null at
		/// the start of each Update, so ParseInput sees only this frame's focus.
		/// </summary>
		private SwitchButton _selectedControlsButton;

		public OptionsTabControls(ShopMenu shopMenu, PopupMenuOptions popupMenu)
		{
			this._shopMenu = shopMenu;
			this._popupMenu = popupMenu;
			// Child positions are relative to this page, which is in turn positioned under the
			// popup.
			this.ParentTransformation = this._popupMenu;
			this.CurrentControllerButton = new SwitchButton(this._shopMenu)
			{
				Type = ControlsButtonTypeEnum.Big,
				LabelOffset = 
				{
					X = -299f
				},
				Position = this.Position + new Vector2(91f, -160f),
				ParentTransformation = this
			};
			this.CurrentControllerButton.OnClick += new SwitchButton.OnEventHandler(this.OnCurrentControllerButton);
			this.CurrentControllerButton.IsClickable = true;
			// Range is 0–100 and shown as a percentage; the value is written to Options through
			// OnSetValue.
			this.SliderMouseSensitivity = new HorizontalSlider(this._shopMenu)
			{
				MaxValue = 100,
				LabelValueMode = SliderLabeValueModeEnum.Percentage,
				LabelValueOffset = 0,
				LabelOffset = new Vector2(-321f, -13f),
				ParentTransformation = this,
				Position = new Vector2(113f, 140f)
			};
			this.SliderMouseSensitivity.OnSetValue += new HorizontalSlider.OnEventHandler(this.OnSliderMouseSensitivityValue);
			// Six groups of eight buttons; the same counts are hard-coded in the loops below, so
			// changing either enum needs matching edits here.
			this.ControlsButtonArray = new SwitchButton[6][];
			for (int i = 0; i < 6; i++)
			{
				this.ControlsButtonArray[i] = new SwitchButton[8];
				for (int j = 0; j < 8; j++)
				{
					this.ControlsButtonArray[i][j] = new SwitchButton(this._shopMenu);
					this.ControlsButtonArray[i][j].ControlsGroup = (ControlsGroupEnum)i;
					this.ControlsButtonArray[i][j].KeyType = (GameInput.KeyTypeEnum)j;
					// Even groups form the left column at x −23 and odd groups the right at x 137;
					// rows are 41 apart starting at y −56, so key type 7 sits at y 231.
					this.ControlsButtonArray[i][j].Position = this.Position + new Vector2((float)(-23 + i % 2 * 160), (float)(-56 + j * 41));
					this.ControlsButtonArray[i][j].ParentTransformation = this;
					this.ControlsButtonArray[i][j].OnClick += new SwitchButton.OnEventHandler(this.OnControlsRedefineButonClick);
				}
			}
			// Fills captions from the current bindings; labels come later from SetTexts.
			this.SetButtonValues();
		}

		/// <summary>
		/// Scans all 48 grid buttons, including those of controllers not on screen, and then the
		/// slider and controller button; the slider counts while dragged or activated even when it
		/// is not selected.
		/// </summary>
		public bool IsAnyItemSelected()
		{
			for (int i = 0; i < 6; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					if (this.ControlsButtonArray[i][j].IsSelected)
					{
						return true;
					}
				}
			}
			return this.SliderMouseSensitivity.IsActivated || this.SliderMouseSensitivity.IsDragged || this.SliderMouseSensitivity.IsSelected || this.CurrentControllerButton.IsSelected;
		}

		private void OnSliderMouseSensitivityValue(HorizontalSlider slider)
		{
			Options.MouseSensitivity = slider.Value;
		}

		/// <summary>
		/// Cycles Keyboard → GamePad → Mouse → Keyboard and refreshes the caption; bindings are not
		/// touched.
		/// </summary>
		private void OnCurrentControllerButton(SwitchButton button)
		{
			if (this._currentController == GameInput.ControllerTypeEnum.GamePad)
			{
				this._currentController = GameInput.ControllerTypeEnum.Mouse;
			}
			else if (this._currentController == GameInput.ControllerTypeEnum.Mouse)
			{
				this._currentController = GameInput.ControllerTypeEnum.Keyboard;
			}
			else if (this._currentController == GameInput.ControllerTypeEnum.Keyboard)
			{
				this._currentController = GameInput.ControllerTypeEnum.GamePad;
			}
			this.SetCurrentControllerButtonCaption();
		}

		/// <summary>
		/// Fetches localized labels; run again whenever the language changes, since
		/// SetCurrentControllerButtonCaption is also refreshed here.
		/// </summary>
		public void SetTexts()
		{
			this.CurrentControllerButton.Label = TextBundle.GetText("options_current_controller");
			this.SliderMouseSensitivity.Label = TextBundle.GetText("options_mouse_sensitivity");
			for (int i = 0; i < 6; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					SwitchButton switchButton = this.ControlsButtonArray[i][j];
					string label = null;
					switch (switchButton.KeyType)
					{
					case GameInput.KeyTypeEnum.MoveUp:
						label = TextBundle.GetText("controls_up");
						break;
					case GameInput.KeyTypeEnum.MoveDown:
						label = TextBundle.GetText("controls_down");
						break;
					case GameInput.KeyTypeEnum.MoveLeft:
						label = TextBundle.GetText("controls_left");
						break;
					case GameInput.KeyTypeEnum.MoveRight:
						label = TextBundle.GetText("controls_right");
						break;
					case GameInput.KeyTypeEnum.FireGuns:
						label = TextBundle.GetText("controls_fire");
						break;
					case GameInput.KeyTypeEnum.FireBombs:
						label = TextBundle.GetText("controls_bomb");
						break;
					case GameInput.KeyTypeEnum.PrimaryDevice:
						label = TextBundle.GetText("controls_device_1");
						break;
					case GameInput.KeyTypeEnum.SecondaryDevice:
						label = TextBundle.GetText("controls_device_2");
						break;
					}
					// Only even groups, the left column, get a row label, so each action's name is
					// shown once beside both profile columns.
					if (i % 2 == 0)
					{
						switchButton.Label = label;
					}
				}
			}
			this.SetCurrentControllerButtonCaption();
		}

		private void SetCurrentControllerButtonCaption()
		{
			switch (this._currentController)
			{
			case GameInput.ControllerTypeEnum.Keyboard:
				this.CurrentControllerButton.Text = TextBundle.GetText("options_controller_keyboard");
				break;
			case GameInput.ControllerTypeEnum.GamePad:
				this.CurrentControllerButton.Text = TextBundle.GetText("options_controller_gamepad");
				break;
			case GameInput.ControllerTypeEnum.Mouse:
				this.CurrentControllerButton.Text = TextBundle.GetText("options_controller_mouse");
				break;
			}
		}

		/// <summary>
		/// Shows the mouse button bound to this action for the given player as a fixed glyph per
		/// button, or an empty caption when nothing is bound; the text is always white.
		/// </summary>
		private void SetMouseButtonName(SwitchButton controlsBtn, int playerNumber)
		{
			GameInput.MouseButton? mouseButtonCode = GameInput.GetMouseButtonCode(controlsBtn.KeyType, playerNumber);
			Color textColor = Color.White;
			if (!mouseButtonCode.HasValue)
			{
				controlsBtn.Text = "";
			}
			else if (mouseButtonCode.HasValue)
			{
				switch (mouseButtonCode.GetValueOrDefault())
				{
				case GameInput.MouseButton.Left:
					controlsBtn.Text = "✑";
					break;
				case GameInput.MouseButton.Right:
					controlsBtn.Text = "✒";
					break;
				case GameInput.MouseButton.Middle:
					controlsBtn.Text = "✓";
					break;
				case GameInput.MouseButton.X1:
					controlsBtn.Text = "✔";
					break;
				case GameInput.MouseButton.X2:
					controlsBtn.Text = "✕";
					break;
				}
			}
			controlsBtn.TextColor = textColor;
		}

		/// <summary>
		/// Shows the bound gamepad button as a fixed glyph for the twelve buttons listed; any other
		/// bound button, such as BigButton, falls to the default and shows GameInput's readable
		/// name in the parameter-value colour instead.
		/// </summary>
		private void SetGamePadButtonName(SwitchButton controlsBtn, int playerNumber)
		{
			Buttons gamePadButtonCode = GameInput.GetGamePadButtonCode(controlsBtn.KeyType, playerNumber);
			Color textColor = Color.White;
			// A zero Buttons value means no binding, so the caption is cleared.
			if (gamePadButtonCode == 0)
			{
				controlsBtn.Text = "";
			}
			else
			{
				switch (gamePadButtonCode)
				{
				case Buttons.X:
					controlsBtn.Text = "✖";
					break;
				case Buttons.Y:
					controlsBtn.Text = "✗";
					break;
				case Buttons.A:
					controlsBtn.Text = "✘";
					break;
				case Buttons.B:
					controlsBtn.Text = "✙";
					break;
				case Buttons.DPadUp:
					controlsBtn.Text = "✚";
					break;
				case Buttons.DPadRight:
					controlsBtn.Text = "✛";
					break;
				case Buttons.DPadDown:
					controlsBtn.Text = "✜";
					break;
				case Buttons.DPadLeft:
					controlsBtn.Text = "✝";
					break;
				case Buttons.LeftShoulder:
					controlsBtn.Text = "✞";
					break;
				case Buttons.RightShoulder:
					controlsBtn.Text = "✟";
					break;
				case Buttons.LeftTrigger:
					controlsBtn.Text = "✠";
					break;
				case Buttons.RightTrigger:
					controlsBtn.Text = "✡";
					break;
				default:
					controlsBtn.Text = GameInput.GetGamePadButtonName(controlsBtn.KeyType, playerNumber);
					textColor = ShopMenu.FONT_COLOR_PARAM_VALUE;
					break;
				}
			}
			controlsBtn.TextColor = textColor;
		}

		/// <summary>
		/// Rewrites the caption of every grid button from GameInput, player 0 for the first group
		/// of each pair and player 1 for the second; keyboard names that come back null become
		/// empty strings.
		/// </summary>
		private void SetButtonValues()
		{
			for (int i = 0; i < 6; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					SwitchButton switchButton = this.ControlsButtonArray[i][j];
					switch ((ControlsGroupEnum)i)
					{
					case ControlsGroupEnum.Keyboard_1:
					{
						string keyName = GameInput.GetKeyName(switchButton.KeyType, 0);
						switchButton.Text = (keyName ?? "");
						break;
					}
					case ControlsGroupEnum.Keyboard_2:
					{
						string keyName = GameInput.GetKeyName(switchButton.KeyType, 1);
						switchButton.Text = (keyName ?? "");
						break;
					}
					case ControlsGroupEnum.Mouse_1:
						this.SetMouseButtonName(switchButton, 0);
						break;
					case ControlsGroupEnum.Mouse_2:
						this.SetMouseButtonName(switchButton, 1);
						break;
					case ControlsGroupEnum.Gamepad_1:
						this.SetGamePadButtonName(switchButton, 0);
						break;
					case ControlsGroupEnum.Gamepad_2:
						this.SetGamePadButtonName(switchButton, 1);
						break;
					default:
						switchButton.Text = "";
						break;
					}
				}
			}
		}

		/// <summary>
		/// Enters waiting mode for this button and cancels the pending menu press so the same
		/// confirm is not captured as the new binding on the next frame.
		/// </summary>
		private void OnControlsRedefineButonClick(SwitchButton button)
		{
			this.WaitingToButton = button;
			GameCore.PlaySound("menu_yesno_show", 100f, 0f, false);
			this._shopMenu.ShopInput.CancelKeyPressed();
		}

		/// <summary>
		/// Restores defaults only for the controller now shown; for the mouse it also sets
		/// sensitivity back to 50 and pushes that value to the slider. Captions of all groups are
		/// then rebuilt.
		/// </summary>
		public void ResetCurrentControls()
		{
			if (this._currentController == GameInput.ControllerTypeEnum.GamePad)
			{
				GameInput.SetDefaultGamePadButtonCodes();
			}
			else if (this._currentController == GameInput.ControllerTypeEnum.Keyboard)
			{
				GameInput.SetDefaultKeyCodes();
			}
			else if (this._currentController == GameInput.ControllerTypeEnum.Mouse)
			{
				GameInput.SetDefaultMouseButtonCodes();
				Options.MouseSensitivity = 50;
				this.SliderMouseSensitivity.SetValue(Options.MouseSensitivity, false);
			}
			this.SetButtonValues();
		}

		/// <summary>
		/// Called when the page opens: leaves any waiting state, clears activated buttons and syncs
		/// the slider with the stored sensitivity.
		/// </summary>
		public void Show()
		{
			this.WaitingToButton = null;
			this.DeactivateControlsButtons();
			this.SliderMouseSensitivity.SetValue(Options.MouseSensitivity, false);
		}

		private void DeactivateControlsButtons()
		{
			for (int i = 0; i < 6; i++)
			{
				SwitchButton[] array = this.ControlsButtonArray[i];
				for (int j = 0; j < array.Length; j++)
				{
					SwitchButton switchButton = array[j];
					switchButton.IsActivated = false;
				}
			}
		}

		/// <summary>
		/// Selects exactly one grid button and unselects all 47 others; passing None for group and
		/// type is used to drop focus from the grid before focus moves to another widget.
		/// </summary>
		public void SelectControlsButton(ControlsGroupEnum group, GameInput.KeyTypeEnum type)
		{
			for (int i = 0; i < 6; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					SwitchButton switchButton = this.ControlsButtonArray[i][j];
					if (i == (int)group && j == (int)type)
					{
						switchButton.Select();
					}
					else
					{
						switchButton.Unselect();
					}
				}
			}
		}

		/// <summary>
		/// Clears focus from the grid, the controller button and the slider, and also deactivates
		/// the slider so it stops taking left/right input.
		/// </summary>
		public void UnselectAll()
		{
			for (int i = 0; i < 6; i++)
			{
				SwitchButton[] array = this.ControlsButtonArray[i];
				for (int j = 0; j < array.Length; j++)
				{
					SwitchButton switchButton = array[j];
					switchButton.Unselect();
				}
			}
			this.CurrentControllerButton.Unselect();
			this.SliderMouseSensitivity.Unselect();
			this.SliderMouseSensitivity.SetDeactivated();
		}

		/// <summary>
		/// Moves focus with the menu's direction keys. The vertical order is tab button, controller
		/// button, grid rows (from FireGuns downward), then either the slider (mouse) or
		/// Reset/Close. Each branch returns once focus moves, so at most one move happens per
		/// frame.
		/// </summary>
		private void ParseInput()
		{
			if (this._shopMenu.KeyPressed(ShopMenuKeys.MoveUp, true))
			{
				if (this.CurrentControllerButton.IsSelected)
				{
					this.CurrentControllerButton.Unselect();
					this._popupMenu.TabButtonControls.Select(true);
					return;
				}
				// Up leaves the slider only when it is not activated; an activated slider keeps
				// its focus.
				if (this.SliderMouseSensitivity.IsSelected && !this.SliderMouseSensitivity.IsActivated)
				{
					this.SliderMouseSensitivity.Unselect();
					// Up from the slider lands on the last mouse row of the first column.
					this.SelectControlsButton(ControlsGroupEnum.Mouse_1, GameInput.KeyTypeEnum.SecondaryDevice);
					return;
				}
				if (this._selectedControlsButton != null)
				{
					// Rows after FireGuns step up by one; the FireGuns row, the top of the
					// navigable rows, hands focus to the controller button.
					if (this._selectedControlsButton.KeyType > GameInput.KeyTypeEnum.FireGuns)
					{
						this.SelectControlsButton(this._selectedControlsButton.ControlsGroup, this._selectedControlsButton.KeyType - 1);
						return;
					}
					this.SelectControlsButton(ControlsGroupEnum.None, GameInput.KeyTypeEnum.None);
					this.CurrentControllerButton.Select();
					return;
				}
				else
				{
					// Coming up from Reset lands on the last row of the first column and from
					// Close on the last row of the second; for the mouse both go to the slider,
					// since the slider sits between the grid and those buttons.
					if (this._popupMenu.ButtonReset.IsSelected)
					{
						this._popupMenu.ButtonReset.Unselect();
						if (this._currentController == GameInput.ControllerTypeEnum.Keyboard)
						{
							this.SelectControlsButton(ControlsGroupEnum.Keyboard_1, GameInput.KeyTypeEnum.MoveRight);
							return;
						}
						if (this._currentController == GameInput.ControllerTypeEnum.GamePad)
						{
							this.SelectControlsButton(ControlsGroupEnum.Gamepad_1, GameInput.KeyTypeEnum.SecondaryDevice);
							return;
						}
						if (this._currentController == GameInput.ControllerTypeEnum.Mouse)
						{
							this.SliderMouseSensitivity.Select();
							return;
						}
					}
					else if (this._popupMenu.ButtonClose.IsSelected)
					{
						this._popupMenu.ButtonClose.Unselect();
						if (this._currentController == GameInput.ControllerTypeEnum.Keyboard)
						{
							this.SelectControlsButton(ControlsGroupEnum.Keyboard_2, GameInput.KeyTypeEnum.MoveRight);
							return;
						}
						if (this._currentController == GameInput.ControllerTypeEnum.GamePad)
						{
							this.SelectControlsButton(ControlsGroupEnum.Gamepad_2, GameInput.KeyTypeEnum.SecondaryDevice);
							return;
						}
						if (this._currentController == GameInput.ControllerTypeEnum.Mouse)
						{
							this.SliderMouseSensitivity.Select();
							return;
						}
					}
				}
			}
			else if (this._shopMenu.KeyPressed(ShopMenuKeys.MoveDown, true))
			{
				if (this.SliderMouseSensitivity.IsSelected && !this.SliderMouseSensitivity.IsActivated)
				{
					this.SliderMouseSensitivity.Unselect();
					this._popupMenu.ButtonClose.Select(true);
					return;
				}
				// Down from the controller button enters the first column of the current
				// controller at the FireGuns row.
				if (this.CurrentControllerButton.IsSelected)
				{
					this.CurrentControllerButton.Unselect();
					if (this._currentController == GameInput.ControllerTypeEnum.Keyboard)
					{
						this.SelectControlsButton(ControlsGroupEnum.Keyboard_1, GameInput.KeyTypeEnum.FireGuns);
						return;
					}
					if (this._currentController == GameInput.ControllerTypeEnum.GamePad)
					{
						this.SelectControlsButton(ControlsGroupEnum.Gamepad_1, GameInput.KeyTypeEnum.FireGuns);
						return;
					}
					if (this._currentController == GameInput.ControllerTypeEnum.Mouse)
					{
						this.SelectControlsButton(ControlsGroupEnum.Mouse_1, GameInput.KeyTypeEnum.FireGuns);
						return;
					}
				}
				if (this._selectedControlsButton != null && this._selectedControlsButton.KeyType >= GameInput.KeyTypeEnum.FireGuns)
				{
					// The last navigable row is key type 7 for the keyboard, which shows all eight
					// rows, and 3 for the others, which show four; e.g. on a gamepad, Down from
					// type 2 moves to 3, and from 3 leaves the grid.
					if ((int)this._selectedControlsButton.KeyType < ((this._currentController == GameInput.ControllerTypeEnum.Keyboard) ? 7 : 3))
					{
						this.SelectControlsButton(this._selectedControlsButton.ControlsGroup, this._selectedControlsButton.KeyType + 1);
						return;
					}
					// Leaving the grid downward: the first keyboard or gamepad column goes to
					// Reset, the first mouse column to the slider, and every other column to
					// Close.
					if (this._selectedControlsButton.ControlsGroup == ControlsGroupEnum.Keyboard_1 || this._selectedControlsButton.ControlsGroup == ControlsGroupEnum.Gamepad_1)
					{
						this._popupMenu.ButtonReset.Select(true);
					}
					else if (this._selectedControlsButton.ControlsGroup == ControlsGroupEnum.Mouse_1)
					{
						this.SliderMouseSensitivity.Select();
					}
					else
					{
						this._popupMenu.ButtonReset.Unselect();
						this._popupMenu.ButtonClose.Select(true);
					}
					this.SelectControlsButton(ControlsGroupEnum.None, GameInput.KeyTypeEnum.None);
					return;
				}
			}
			else if (!this.SliderMouseSensitivity.IsActivated)
			{
				if (this._shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, true))
				{
					// Horizontal moves switch only between the two keyboard or the two gamepad
					// columns by stepping the group value by one; mouse columns have no horizontal
					// move.
					if (this._selectedControlsButton != null && (this._selectedControlsButton.ControlsGroup == ControlsGroupEnum.Keyboard_2 || this._selectedControlsButton.ControlsGroup == ControlsGroupEnum.Gamepad_2))
					{
						this.SelectControlsButton(this._selectedControlsButton.ControlsGroup - 1, this._selectedControlsButton.KeyType);
						return;
					}
				}
				else if (this._shopMenu.KeyPressed(ShopMenuKeys.MoveRight, true) && this._selectedControlsButton != null && (this._selectedControlsButton.ControlsGroup == ControlsGroupEnum.Keyboard_1 || this._selectedControlsButton.ControlsGroup == ControlsGroupEnum.Gamepad_1))
				{
					this.SelectControlsButton(this._selectedControlsButton.ControlsGroup + 1, this._selectedControlsButton.KeyType);
				}
			}
		}

		/// <summary>
		/// Polls once per frame for a new binding of WaitingToButton's action; the second group of
		/// each pair writes player 1 and the first writes player 0. On success it removes duplicate
		/// bindings, refreshes captions, cancels the menu press, leaves waiting mode and plays a
		/// confirm sound; with no input it simply stays waiting.
		/// </summary>
		private void UpdateWaitingToButton()
		{
			int playerIndex = 0;
			switch (this.WaitingToButton.ControlsGroup)
			{
			case ControlsGroupEnum.Keyboard_1:
			case ControlsGroupEnum.Keyboard_2:
			{
				if (this.WaitingToButton.ControlsGroup == ControlsGroupEnum.Keyboard_2)
				{
					playerIndex = 1;
				}
				// Keys.None means no key went down this frame, so waiting goes on.
				Keys keys = GameInput.SystemGetPressedKey(false);
				if (keys != Keys.None)
				{
					GameInput.SetKeyCode(this.WaitingToButton.KeyType, keys, playerIndex);
					// Run after the new code is stored, so duplicates of that code in the same
					// player's profile are cleared in favour of the action just set.
					GameInput.RemoveKeyCodesDuplicity(this.WaitingToButton.KeyType, playerIndex);
					this.SetButtonValues();
					this.DeactivateControlsButtons();
					this._shopMenu.ShopInput.CancelKeyPressed();
					this.WaitingToButton = null;
					GameCore.PlaySound("menu_option_set", 100f, 0f, false);
					return;
				}
				break;
			}
			case ControlsGroupEnum.Gamepad_1:
			case ControlsGroupEnum.Gamepad_2:
			{
				if (this.WaitingToButton.ControlsGroup == ControlsGroupEnum.Gamepad_2)
				{
					playerIndex = 1;
				}
				// Buttons are checked in a fixed order, so if several are held the first one in
				// this list wins; e.g. A and Y together bind A.
				bool gamepadButtonPressed = true;
				if (GameInput.SystemGPButtonPressedAll(Buttons.A))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.A, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.B))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.B, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.X))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.X, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.Y))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.Y, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.BigButton))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.BigButton, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.DPadUp))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.DPadUp, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.DPadDown))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.DPadDown, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.DPadLeft))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.DPadLeft, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.DPadRight))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.DPadRight, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.LeftShoulder))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.LeftShoulder, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.RightShoulder))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.RightShoulder, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.LeftTrigger))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.LeftTrigger, playerIndex);
				}
				else if (GameInput.SystemGPButtonPressedAll(Buttons.RightTrigger))
				{
					GameInput.SetGamePadButtonCode(this.WaitingToButton.KeyType, Buttons.RightTrigger, playerIndex);
				}
				else
				{
					gamepadButtonPressed = false;
				}
				if (gamepadButtonPressed)
				{
					GameInput.RemoveButtonCodesDuplicity(this.WaitingToButton.KeyType, playerIndex);
					this.SetButtonValues();
					this.DeactivateControlsButtons();
					this._shopMenu.ShopInput.CancelKeyPressed();
					this.WaitingToButton = null;
					GameCore.PlaySound("menu_option_set", 100f, 0f, false);
					return;
				}
				break;
			}
			case ControlsGroupEnum.Mouse_1:
			case ControlsGroupEnum.Mouse_2:
			{
				if (this.WaitingToButton.ControlsGroup == ControlsGroupEnum.Mouse_2)
				{
					playerIndex = 1;
				}
				// Only the five listed mouse buttons can be captured; as with the gamepad, the
				// first pressed in this order wins.
				bool mouseButtonPressed = true;
				if (GameInput.MousePressed(GameInput.MouseButton.Left))
				{
					GameInput.SetMouseButtonCode(this.WaitingToButton.KeyType, GameInput.MouseButton.Left, playerIndex);
				}
				else if (GameInput.MousePressed(GameInput.MouseButton.Right))
				{
					GameInput.SetMouseButtonCode(this.WaitingToButton.KeyType, GameInput.MouseButton.Right, playerIndex);
				}
				else if (GameInput.MousePressed(GameInput.MouseButton.Middle))
				{
					GameInput.SetMouseButtonCode(this.WaitingToButton.KeyType, GameInput.MouseButton.Middle, playerIndex);
				}
				else if (GameInput.MousePressed(GameInput.MouseButton.X1))
				{
					GameInput.SetMouseButtonCode(this.WaitingToButton.KeyType, GameInput.MouseButton.X1, playerIndex);
				}
				else if (GameInput.MousePressed(GameInput.MouseButton.X2))
				{
					GameInput.SetMouseButtonCode(this.WaitingToButton.KeyType, GameInput.MouseButton.X2, playerIndex);
				}
				else
				{
					mouseButtonPressed = false;
				}
				if (mouseButtonPressed)
				{
					GameInput.RemoveMouseButtonCodesDuplicity(this.WaitingToButton.KeyType, playerIndex);
					this.SetButtonValues();
					this.DeactivateControlsButtons();
					this._shopMenu.ShopInput.CancelKeyPressed();
					this.WaitingToButton = null;
					GameCore.PlaySound("menu_option_set", 100f, 0f, false);
				}
				break;
			}
			default:
				return;
			}
		}

		/// <summary>
		/// Recomputes _selectedControlsButton from scratch, copies the popup's colour so fading
		/// follows it, then either handles normal input or waiting mode.
		/// </summary>
		public void Update(float elapsedTime)
		{
			this._selectedControlsButton = null;
			this.Color = this._popupMenu.Color;
			if (this.WaitingToButton == null)
			{
				this.CurrentControllerButton.Update(elapsedTime);
				// The slider gets updates only on the mouse page, so it cannot take input while
				// hidden.
				if (this._currentController == GameInput.ControllerTypeEnum.Mouse)
				{
					this.SliderMouseSensitivity.Update(elapsedTime);
				}
				for (int i = 0; i < 2; i++)
				{
					// Picks the controller's pair of groups; e.g. a controller value of 1 updates
					// groups 2 and 3.
					SwitchButton[] array = this.ControlsButtonArray[(int)this._currentController * 2 + i];
					// Non-keyboard controllers show only the first four key types; the same count
					// appears in Draw and in the Down limit in ParseInput.
					int visibleButtonCount = (this._currentController == GameInput.ControllerTypeEnum.Keyboard) ? array.Length : 4;
					for (int j = 0; j < visibleButtonCount; j++)
					{
						SwitchButton switchButton = array[j];
						switchButton.Update(elapsedTime);
						if (switchButton.IsSelected)
						{
							this._selectedControlsButton = switchButton;
						}
					}
				}
				// Close takes input only outside waiting mode, so the key being captured cannot
				// trigger it.
				this._popupMenu.ButtonClose.IsInputEnabled = true;
				this.ParseInput();
				return;
			}
			this._popupMenu.ButtonClose.IsInputEnabled = false;
			// Cancelling waiting mode leaves the binding unchanged and clears the pending press so
			// the cancel key is not handled again by the menu.
			if (this._shopMenu.KeyPressed(ShopMenuKeys.CancelAll, true))
			{
				GameCore.PlaySound("menu_yesno_hide", 100f, 0f, false);
				this.WaitingToButton = null;
				this._shopMenu.ShopInput.CancelKeyPressed();
				this.DeactivateControlsButtons();
				return;
			}
			this.UpdateWaitingToButton();
		}

		/// <summary>
		/// Draws column headers, the controller button, the slider on the mouse page and the
		/// visible grid; in waiting mode it adds a dark overlay and a prompt. Everything fades with
		/// the alpha of Color.
		/// </summary>
		public void Draw()
		{
			// Alpha 0–255 scaled to 0–1; e.g. 128 gives about 0.5.
			float alphaFactor = this.Color.A / 255f;
			// Column headers sit at x −26 and +134, matching the two button columns at −23 and
			// 137.
			float y = this.WorldPosition.Y - 109f;
			if (this._currentController == GameInput.ControllerTypeEnum.Keyboard)
			{
				this._shopMenu.FontDefault.Write(this._shopMenu.SpriteBatchLight, TextBundle.GetText("options_keyboard_profile") + " 1", this.WorldPosition.X - 26f, y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Center, 0, alphaFactor);
				this._shopMenu.FontDefault.Write(this._shopMenu.SpriteBatchLight, TextBundle.GetText("options_keyboard_profile") + " 2", this.WorldPosition.X + 134f, y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Center, 0, alphaFactor);
			}
			else if (this._currentController == GameInput.ControllerTypeEnum.GamePad)
			{
				this._shopMenu.FontDefault.Write(this._shopMenu.SpriteBatchLight, TextBundle.GetText("options_gamepad_profile") + " 1", this.WorldPosition.X - 26f, y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Center, 0, alphaFactor);
				this._shopMenu.FontDefault.Write(this._shopMenu.SpriteBatchLight, TextBundle.GetText("options_gamepad_profile") + " 2", this.WorldPosition.X + 134f, y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Center, 0, alphaFactor);
			}
			else
			{
				this._shopMenu.FontDefault.Write(this._shopMenu.SpriteBatchLight, TextBundle.GetText("options_mouse_profile") + " 1", this.WorldPosition.X - 26f, y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Center, 0, alphaFactor);
				this._shopMenu.FontDefault.Write(this._shopMenu.SpriteBatchLight, TextBundle.GetText("options_mouse_profile") + " 2", this.WorldPosition.X + 134f, y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Center, 0, alphaFactor);
			}
			this.CurrentControllerButton.Draw();
			if (this._currentController == GameInput.ControllerTypeEnum.Mouse)
			{
				this.SliderMouseSensitivity.Draw();
			}
			for (int i = 0; i < 2; i++)
			{
				SwitchButton[] array = this.ControlsButtonArray[(int)this._currentController * 2 + i];
				int visibleButtonCount = (this._currentController == GameInput.ControllerTypeEnum.Keyboard) ? array.Length : 4;
				for (int j = 0; j < visibleButtonCount; j++)
				{
					array[j].Draw();
				}
			}
			if (this.WaitingToButton != null)
			{
				// Ends and restarts the sprite batch so the buttons queued so far are drawn before
				// the triangle batch draws the dark rectangle over them.
				this._shopMenu.SpriteBatchEnd(true);
				this._shopMenu.SpriteBatchBegin(true);
				this._shopMenu.TriangleBatch.Begin(BlendState.NonPremultiplied, GameCore.ViewPortMatrix);
				// Rectangle opacity is 200 scaled by the fade; at full alpha it is 200 of 255, at
				// alpha 128 it is (int)(200 × 0.502) = 100.
				this._shopMenu.TriangleBatch.DrawRect(this.WorldPosition.X - 230f, this.WorldPosition.Y - 204f, 460f, 572f, new Microsoft.Xna.Framework.Color(0, 0, 0, (int)(200f * alphaFactor)));
				this._shopMenu.TriangleBatch.End();
				string label;
				if (this._currentController == GameInput.ControllerTypeEnum.Keyboard)
				{
					label = TextBundle.GetText("controls_press_wanted_key");
				}
				else
				{
					label = TextBundle.GetText("controls_press_wanted_button");
				}
				// The prompt uses fixed coordinates 960, 465 rather than this page's position, and
				// asks for a key on the keyboard page and a button otherwise.
				this._shopMenu.FontDefault.Write(this._shopMenu.SpriteBatchLight, label, 960f, 465f, Vector2.One, new Microsoft.Xna.Framework.Color(255, 255, 255, (int)(255f * alphaFactor)), TextAlign.Center, 0, 1f, -1f, BlendModeEnum.Normal);
			}
		}
	}
}
