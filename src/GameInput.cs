/*
 * Polls the keyboard, mouse and two gamepad slots once per frame. It turns them into held, newly
 * pressed and released queries, and into game actions bound per player to keys, gamepad buttons
 * and mouse buttons. Update reads the devices and UpdateEnd copies them into the previous-frame
 * states, so every Pressed or Released check compares the two and only works between those calls;
 * the Cancel methods end a press early by copying current into previous. Bindings sit in one
 * static table with entries 0 and 1 for the players and entry 2 rebuilt from both by
 * MergePlayerBindings after every change. The table is loaded from and written to ini lines, reset
 * to defaults or stripped of duplicates.
 */
namespace SyreVel;

using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public static class GameInput
{
	private const int _MAX_KEY = 20;
	private const int _MAX_KEY_ALTERNATIVE = 3;

	/// <summary>
	/// Refreshed only in Update while the application is active, so these keep their last values
	/// while the window lacks focus.
	/// </summary>
	public static bool ControlDown { get; private set; }
	public static bool AltDown { get; private set; }
	public static bool ShiftDown { get; private set; }
	/// <summary>
	/// True from the second left press within 0.3 s of the previous one until 0.3 s pass with no
	/// further left press; see Update.
	/// </summary>
	public static bool DoubleClick { get; private set; }

	/// <summary>
	/// When set, Update recentres the cursor in the window and reports movement through
	/// MouseMoveDelta; SetGameCore must have been called first, because that branch reads the
	/// window and display through the stored GameCore.
	/// </summary>
	public static bool IsMouseFixed;
	/// <summary>
	/// Cursor offset from the window centre, scaled to a 1920 by 1080 reference display; zero
	/// whenever IsMouseFixed is false, and unchanged between recentring ticks.
	/// </summary>
	public static Vector2 MouseMoveDelta;

	/// <summary>
	/// Read from the state taken at the start of Update; with a fixed mouse this is the position
	/// before the cursor is moved back to the centre.
	/// </summary>
	public static int MouseX => _mouseState.X;
	public static int MouseY => _mouseState.Y;

	/// <summary>
	/// Every Buttons enum value, gathered once so the any-button checks can loop over them.
	/// </summary>
	private static Buttons[] _buttonValues;

	public enum ControllerTypeEnum
	{
		Mouse,
		GamePad,		
		Keyboard
	}

	/// <summary>
	/// These values are written to and read from the settings file as plain integers, so their
	/// order decides what saved numbers mean; 0 is Left, and an unbound action holds null rather
	/// than a value.
	/// </summary>
	public enum MouseButton
	{
		Left,
		Right,
		Middle,
		X1,
		X2
	}

	/// <summary>
	/// One action's bindings: any number of keys, one gamepad button where 0 means unbound, and an
	/// optional mouse button where null means unbound.
	/// </summary>
	private struct KeyTypeBindings
	{
		internal Keys[] _keys;
		internal Buttons _button;
		internal MouseButton? _mouseButton;
	}

	private struct PlayerBindings
	{
		internal KeyTypeBindings[] _bindings;
	}

	/// <summary>
	/// Indexed by PlayerControllerEnum values used as slots: 0 and 1 hold the two players' own
	/// bindings and 2, the Mouse value, holds the merged entry built by MergePlayerBindings; each
	/// entry has one KeyTypeBindings per action.
	/// </summary>
	private static PlayerBindings[] _playerBindings;

	/// <summary>
	/// Values from 0 up to MaxCount index each entry's binding array, and MaxCount is that array's
	/// length; None lies below that range and is rejected by the range checks of the binding
	/// getters and setters.
	/// </summary>
	public enum KeyTypeEnum
	{
		FireGuns,
		FireBombs,
		PrimaryDevice,
		SecondaryDevice,
		MoveUp,
		MoveDown,
		MoveLeft,
		MoveRight,

		MaxCount,

		None = -1,
	}

	/// <summary>
	/// The numeric values double as slot indexes in _playerBindings; KeyDown and KeyPressed compare
	/// Options.PlayerController for a player against Mouse to decide whether mouse bindings count.
	/// </summary>
	public enum PlayerControllerEnum
	{
		Keyboard,
		Gamepad,
		Mouse
	}

	private static KeyboardState _keyboardState;
	/// <summary>
	/// Keys held in the latest active Update; null until the first such Update, which the readers
	/// of this array check for.
	/// </summary>
	private static Keys[] _keyboardKeys;
	/// <summary>
	/// Snapshots taken by UpdateEnd; comparing them with the current states is what turns held
	/// input into one-frame press and release events.
	/// </summary>
	private static KeyboardState _lastKeyboardState;
	private static MouseState _mouseState;
	private static MouseState _lastMouseState;
	/// <summary>
	/// One slot per player, filled from the physical pad that Options.GamePadNumber assigns to that
	/// player.
	/// </summary>
	private static GamePadState[] _gamePadState;
	private static GamePadState[] _lastGamePadState;
	private static GamePadCapabilities[] _gamePadCapabilities;

	/// <summary>
	/// Countdown in seconds from the last left press; when it runs out the click count and
	/// DoubleClick reset.
	/// </summary>
	private static float _mouseClickTimer;
	private static int _mouseClickCount;

	static GameInput()
	{
		_buttonValues = Enum.GetValues(typeof(Buttons)) as Buttons[];

		// Size is Mouse + 1, that is 3: the two player entries plus the merged entry.
		_playerBindings = new PlayerBindings[(int) PlayerControllerEnum.Mouse + 1];

		for (int i = 0; i < _playerBindings.Length; i++)
		{
			_playerBindings[i]._bindings = new KeyTypeBindings[(int) KeyTypeEnum.MaxCount];
			for (int j = 0; j < _playerBindings[i]._bindings.Length; j++)
			{
				// Empty arrays rather than null so Length can be read on every entry without
				// checks, which MergePlayerBindings relies on.
				_playerBindings[i]._bindings[j]._keys = new Keys[0];
			}
		}

		// Builds the merged entry once so it is consistent before any lookup.
		MergePlayerBindings();

		// Two slots, one per player; Update maps each slot to a physical pad through
		// Options.GamePadNumber.
		_gamePadState = new GamePadState[2];
		_lastGamePadState = new GamePadState[2];
		_gamePadCapabilities = new GamePadCapabilities[2];
	}

	private static GameCore _gameCore; // for fixed mouse

	public static void SetGameCore(GameCore gameCore)
	{
		_gameCore = gameCore;
	}

	private static float _mouseUpdateTimer;

	/// <summary>
	/// Must be called once per frame before any query and paired with UpdateEnd afterwards; the
	/// mouse is read on every call, but keyboard, gamepads, double-click tracking and modifier
	/// flags only while GameCore.IsApplicationActive.
	/// </summary>
	public static void Update(float elapsedTime)
	{
		_mouseState = Mouse.GetState();

		// fix mouse
		if (IsMouseFixed)
		{
			// Recentring happens only when this ChangeValueToTarget call on the countdown toward 0
			// returns true; the countdown is then rearmed to 0.025 s, and between such ticks
			// MouseMoveDelta keeps its last value.
			if (Utils.ChangeValueToTarget(ref _mouseUpdateTimer, 0f, elapsedTime))
			{
				_mouseUpdateTimer = 0.025f;

				Vector2 fixedPosition = new Vector2(_gameCore.Window.ClientBounds.Width / 2, _gameCore.Window.ClientBounds.Height / 2);
				MouseMoveDelta = new Vector2(_mouseState.Position.X, _mouseState.Position.Y) - fixedPosition;
				// Dividing by display size over 1920x1080 makes the delta independent of
				// resolution: on a 3840x2160 display with a 1000x800 window, a cursor at (520,
				// 390) gives centre (500, 400), raw delta (20, -10) and scaled delta (10, -5). The
				// centre uses integer division, so a width of 1001 gives 500.
				MouseMoveDelta /= new Vector2(_gameCore.GraphicsDevice.DisplayMode.Width / 1920f, _gameCore.GraphicsDevice.DisplayMode.Height / 1080f);
				// Putting the cursor back at the centre means the next sample measures only the
				// movement since this tick.
				Mouse.SetPosition((int) fixedPosition.X, (int) fixedPosition.Y);
			}
		}
		else
		{
			MouseMoveDelta = Vector2.Zero;
		}

		// input processing only when the game window is in focus
		if (GameCore.IsApplicationActive)
		{
			_keyboardState = Keyboard.GetState();
			_keyboardKeys = _keyboardState.GetPressedKeys();

			for (int i = 0; i < _gamePadState.Length; i++)
			{
				// A player slot whose configured pad number lies outside 0 to MaximumGamePadCount
				// - 1, such as -1, gets default state and capabilities, so its buttons read as up
				// and its sticks as absent.
				int gpIndex = Options.GamePadNumber[i];
				if(gpIndex >= 0 && gpIndex < GamePad.MaximumGamePadCount)
				{
					// GetState applies the dead-zone mode from Options, so the stick values later
					// read by GetLeftStickPos and GetRightStickPos already have it applied.
					_gamePadState[i] = GamePad.GetState(gpIndex, Options.GamePadDeadZoneMode);
					_gamePadCapabilities[i] = GamePad.GetCapabilities(gpIndex);
				}
				else
				{
					_gamePadState[i] = new GamePadState();
					_gamePadCapabilities[i] = new GamePadCapabilities();				
				}
			}

			// Expiry is checked before this frame's press, so a press on the frame the timer runs
			// out starts a new count instead of completing a double click.
			_mouseClickTimer -= elapsedTime;
			if (_mouseClickTimer <= 0f)
			{
				DoubleClick = false;
				_mouseClickCount = 0;
			}

			// MousePressed compares against the state saved by the previous UpdateEnd. Example: a
			// press at t=0 sets count 1 and timer 0.3; a press at t=0.2 makes count 2, which sets
			// DoubleClick, resets the count to 0 and rearms the timer, so DoubleClick stays true
			// until 0.3 s pass without another left press.
			if (MousePressed(MouseButton.Left))
			{
				_mouseClickCount += 1;
				if (_mouseClickCount > 1)
				{
					_mouseClickCount = 0;
					DoubleClick = true;
				}

				_mouseClickTimer = 0.3f;
			}

			AltDown = _keyboardState.IsKeyDown(Keys.LeftAlt) || _keyboardState.IsKeyDown(Keys.RightAlt);
			ControlDown = _keyboardState.IsKeyDown(Keys.LeftControl) || _keyboardState.IsKeyDown(Keys.RightControl);
			ShiftDown = _keyboardState.IsKeyDown(Keys.LeftShift) || _keyboardState.IsKeyDown(Keys.RightShift);

		}
	}

	/// <summary>
	/// Takes a physical pad index, not a player slot, and asks the platform directly instead of
	/// using the states cached by Update; out-of-range indexes count as not connected.
	/// </summary>
	public static bool IsGamepadConnected(int gamePadNumber)
	{
		if(gamePadNumber >= 0 &&  gamePadNumber < GamePad.MaximumGamePadCount)
			return GamePad.GetCapabilities(gamePadNumber).IsConnected;

		return false;
	}

	/// <summary>
	/// For an in-range physical index this returns the pad's display name followed by its
	/// identifier; otherwise it returns a localized generic label with the number appended, so -1
	/// yields that label followed by -1.
	/// </summary>
	public static string GetGamePadName(int gamePadNumber)
	{
		if(gamePadNumber >= 0 &&  gamePadNumber < GamePad.MaximumGamePadCount)
		{
			var gpCaps = GamePad.GetCapabilities(gamePadNumber);
			return gpCaps.DisplayName + $" {gpCaps.Identifier}";
		}
          
        return TextBundle.GetText("options_controller_gamepad") + $" {gamePadNumber}";
	}

	/// <summary>
	/// Returns the lowest connected physical pad index not in the ignore list, or -1 when there is
	/// none; with pads 0 and 1 connected and 0 ignored it returns 1. A null list ignores nothing.
	/// </summary>
	public static int GetFirstConnectedGamePad(params int[] ignoreNumberArray)
	{
		for (int i = 0; i < GamePad.MaximumGamePadCount; i++)
		{
			var gpCaps = GamePad.GetCapabilities(i);
			if (ignoreNumberArray != null)
			{
				if (ignoreNumberArray.Contains(i))
					continue;
			}

			if (gpCaps.IsConnected)
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Takes a player slot, 0 or 1, and reads the state cached by the last Update; any other number
	/// gives false.
	/// </summary>
	public static bool AnyGamepadButtonDown(int playerNumber)
	{
		if (playerNumber < 0 || playerNumber >= _gamePadState.Length)
			return false;

		for (int i = 0; i < _buttonValues.Length; i++)
		{
			if (_gamePadState[playerNumber].IsButtonDown(_buttonValues[i]))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Edge-triggered version: true only for a button that is down now and was up at the last
	/// UpdateEnd.
	/// </summary>
	public static bool AnyGamepadButtonPressed(int playerNumber)
	{
		if (playerNumber < 0 || playerNumber >= _gamePadState.Length)
			return false;

		for (int i = 0; i < _buttonValues.Length; i++)
		{
			if (SystemGPButtonPressed(_buttonValues[i], playerNumber))
				return true;
		}

		return false;
	}
	
	public static bool AnyGamepadButtonPressedAll()
	{
		for (int i = 0; i < 2; i++)
		{
			if (AnyGamepadButtonPressed(i))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Only left, right and middle are checked; the X buttons do not count.
	/// </summary>
	public static bool AnyMouseButtonPressed()
	{
		return MousePressed(MouseButton.Left) || MousePressed(MouseButton.Right) || MousePressed(MouseButton.Middle);
	}

	/// <summary>
	/// True for as long as any key is held, not only on the frame it went down, and false before
	/// the first active Update.
	/// </summary>
	public static bool AnySystemKeyPressed()
	{
		return _keyboardKeys != null && _keyboardKeys.Length > 0;
    }

	/// <summary>
	/// Returns the first key in GetPressedKeys order that was not down at the last UpdateEnd, so at
	/// most one new key is reported per frame even if several went down together; with modifiers
	/// ignored, holding Shift alone gives Keys.None.
	/// </summary>
	public static Keys SystemGetPressedKey(bool bIgnoreControlKeys = true)
	{
		if (_keyboardKeys == null)
			return Keys.None;

		for(int i = 0; i < _keyboardKeys.Length; i++)
		{
			Keys key = _keyboardKeys[i];
			
			if (bIgnoreControlKeys && (key == Keys.LeftControl || key == Keys.RightControl || key == Keys.LeftShift || key == Keys.RightShift || key == Keys.LeftAlt || key == Keys.RightAlt))
				continue;

			if (!_lastKeyboardState.IsKeyDown(key))
				return key;
		}

		return Keys.None;
    }

	/// <summary>
	/// Copying current into previous makes every key press look old for the rest of this frame, so
	/// one consumer can keep later Pressed checks from seeing the same press.
	/// </summary>
	public static void CancelKeyPressed()
	{
		_lastKeyboardState = _keyboardState;
	}

	public static void CancelMousePressed()
	{
		_lastMouseState = _mouseState;
	}

	public static void CancelButtonPressed()
	{
		for (int i = 0; i < _lastGamePadState.Length; i++)
		{
			_lastGamePadState[i] = _gamePadState[i];
		}
	}

	public static void ClearLastKeyboadState() // for loosing focus
	{
		// With an empty previous state, every key still held counts as newly pressed on the next
		// check.
		_lastKeyboardState = new KeyboardState();
	}

	/// <summary>
	/// Must run after all of the frame's queries; once current states are copied into previous, the
	/// Pressed, Released and wheel-delta checks read as unchanged until the next Update.
	/// </summary>
	public static void UpdateEnd()
	{
		_lastKeyboardState = _keyboardState;
		_lastMouseState = _mouseState;

		for (int i = 0; i < _lastGamePadState.Length; i++)
		{
			_lastGamePadState[i] = _gamePadState[i];
		}
	}

	/// <summary>
	/// Rebuilds entry 2 for each action: its keys become player 0's keys followed by player 1's,
	/// and its button and mouse button take player 0's value when set, else player 1's. Example:
	/// MoveUp with {Up} and {W} merges to {Up, W}; FireGuns buttons 0 and X merge to X.
	/// </summary>
	private static void MergePlayerBindings()
	{		
		for (int i = 0; i < (int)KeyTypeEnum.MaxCount; i++)
		{
			int keysCount = 0;
			for (int j = 0; j < (int) PlayerControllerEnum.Mouse; j++)
			{
				keysCount += _playerBindings[j]._bindings[i]._keys.Length;
			}

			// The merged array is reallocated only when the total count changes; otherwise it is
			// overwritten in place, so an array returned earlier for the merged entry changes
			// along with it.
			if (_playerBindings[(int) PlayerControllerEnum.Mouse]._bindings[i]._keys.Length != keysCount)
				_playerBindings[(int) PlayerControllerEnum.Mouse]._bindings[i]._keys = new Keys[keysCount];

			// Cleared first so the first-set-wins tests below start from unbound.
			_playerBindings[(int) PlayerControllerEnum.Mouse]._bindings[i]._button = 0;
			_playerBindings[(int) PlayerControllerEnum.Mouse]._bindings[i]._mouseButton = null;


			int index = 0;
			for (int j = 0; j < (int) PlayerControllerEnum.Mouse; j++)
			{
				for (int n = 0; n < _playerBindings[j]._bindings[i]._keys.Length; n++)
				{
					_playerBindings[(int) PlayerControllerEnum.Mouse]._bindings[i]._keys[index] = _playerBindings[j]._bindings[i]._keys[n];
					index += 1;
				}

				if(_playerBindings[(int) PlayerControllerEnum.Mouse]._bindings[i]._button == 0)
					_playerBindings[(int) PlayerControllerEnum.Mouse]._bindings[i]._button = _playerBindings[j]._bindings[i]._button;

				if(_playerBindings[(int) PlayerControllerEnum.Mouse]._bindings[i]._mouseButton == null)
					_playerBindings[(int) PlayerControllerEnum.Mouse]._bindings[i]._mouseButton = _playerBindings[j]._bindings[i]._mouseButton;
			}
		}
	}

	/// <summary>
	/// With only one player the merged entry is used, so the solo player answers to both players'
	/// key sets; otherwise each player gets their own keys. Player numbers outside 0 to 1 and
	/// out-of-range actions give null.
	/// </summary>
	public static Keys[] GetKeysForPlayer(KeyTypeEnum keyType, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber >= 2)
			return null;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return null;

		int n = playerNumber; // solo for all controllers!
		if (JnG.GameJnG.PlayerCount == 1)
			n = (int) PlayerControllerEnum.Mouse;

		return _playerBindings[n]._bindings[(int) keyType]._keys;
    }

	/// <summary>
	/// Unlike the key lookup, this always reads the player's own entry, even with one player;
	/// out-of-range input gives 0, the unbound value.
	/// </summary>
	public static Buttons GetButtonForPlayer(KeyTypeEnum keyType, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber >= 2)
			return 0;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return 0;

		return _playerBindings[playerNumber]._bindings[(int) keyType]._button;
	}

	public static MouseButton? GetMouseButtonForPlayer(KeyTypeEnum keyType, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber >= 2)
			return null;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return null;

		return _playerBindings[playerNumber]._bindings[(int) keyType]._mouseButton;
	}

	/// <summary>
	/// Turns the newly pressed non-modifier key into a character with a fixed mapping in which
	/// shifted digits and punctuation follow a US layout, while numpad keys ignore Shift. Example:
	/// Shift with D2 gives '@'. Returns false with '\0' for any other key, or when no new key went
	/// down.
	/// </summary>
	public static bool TryConvertKeyboardInput(out char keyChar)
	{
		Keys key = GameInput.SystemGetPressedKey();
		switch(key)
		{
			case Keys.A: keyChar = ShiftDown ? 'A' : 'a'; return true;
		    case Keys.B: keyChar = ShiftDown ? 'B' : 'b'; return true;
			case Keys.C: keyChar = ShiftDown ? 'C' : 'c'; return true;
			case Keys.D: keyChar = ShiftDown ? 'D' : 'd'; return true;
			case Keys.E: keyChar = ShiftDown ? 'E' : 'e'; return true;
			case Keys.F: keyChar = ShiftDown ? 'F' : 'f'; return true;
			case Keys.G: keyChar = ShiftDown ? 'G' : 'g'; return true;
			case Keys.H: keyChar = ShiftDown ? 'H' : 'h'; return true;
			case Keys.I: keyChar = ShiftDown ? 'I' : 'i'; return true;
			case Keys.J: keyChar = ShiftDown ? 'J' : 'j'; return true;
			case Keys.K: keyChar = ShiftDown ? 'K' : 'k'; return true;
			case Keys.L: keyChar = ShiftDown ? 'L' : 'l'; return true;
			case Keys.M: keyChar = ShiftDown ? 'M' : 'm'; return true;
			case Keys.N: keyChar = ShiftDown ? 'N' : 'n'; return true;
			case Keys.O: keyChar = ShiftDown ? 'O' : 'o'; return true;
			case Keys.P: keyChar = ShiftDown ? 'P' : 'p'; return true;
			case Keys.Q: keyChar = ShiftDown ? 'Q' : 'q'; return true;
			case Keys.R: keyChar = ShiftDown ? 'R' : 'r'; return true;
			case Keys.S: keyChar = ShiftDown ? 'S' : 's'; return true;
			case Keys.T: keyChar = ShiftDown ? 'T' : 't'; return true;
			case Keys.U: keyChar = ShiftDown ? 'U' : 'u'; return true;
			case Keys.V: keyChar = ShiftDown ? 'V' : 'v'; return true;
			case Keys.W: keyChar = ShiftDown ? 'W' : 'w'; return true;
			case Keys.X: keyChar = ShiftDown ? 'X' : 'x'; return true;
			case Keys.Y: keyChar = ShiftDown ? 'Y' : 'y'; return true;
			case Keys.Z: keyChar = ShiftDown ? 'Z' : 'z'; return true;

			case Keys.D0: keyChar = ShiftDown ? ')' : '0'; return true;
			case Keys.D1: keyChar = ShiftDown ? '!' : '1'; return true;
			case Keys.D2: keyChar = ShiftDown ? '@' : '2'; return true;
			case Keys.D3: keyChar = ShiftDown ? '#' : '3'; return true;
			case Keys.D4: keyChar = ShiftDown ? '$' : '4'; return true;
			case Keys.D5: keyChar = ShiftDown ? '%' : '5'; return true;
			case Keys.D6: keyChar = ShiftDown ? '^' : '6'; return true;
			case Keys.D7: keyChar = ShiftDown ? '&' : '7'; return true;
			case Keys.D8: keyChar = ShiftDown ? '*' : '8'; return true;
			case Keys.D9: keyChar = ShiftDown ? '(' : '9'; return true;

			case Keys.NumPad0: keyChar = '0'; return true;
			case Keys.NumPad1: keyChar = '1'; return true;
			case Keys.NumPad2: keyChar = '2'; return true;
			case Keys.NumPad3: keyChar = '3'; return true;
			case Keys.NumPad4: keyChar = '4'; return true;
			case Keys.NumPad5: keyChar = '5'; return true;
			case Keys.NumPad6: keyChar = '6'; return true;
			case Keys.NumPad7: keyChar = '7'; return true;
			case Keys.NumPad8: keyChar = '8'; return true;
			case Keys.NumPad9: keyChar = '9'; return true;
			case Keys.Add: keyChar = '+'; return true;
			case Keys.Subtract:	keyChar = '-'; return true;
			case Keys.Multiply:	keyChar = '*'; return true;
			case Keys.Divide: keyChar = '/'; return true;
			case Keys.Decimal: keyChar = '.'; return true;

			case Keys.OemTilde: keyChar = ShiftDown ? '~' : '`'; return true;
			case Keys.OemSemicolon:	keyChar = ShiftDown ? ':' : ';'; return true;
			case Keys.OemQuotes: keyChar = ShiftDown ? '"' : '\''; return true;
			case Keys.OemQuestion: keyChar = ShiftDown ? '?' : '/'; return true;
			case Keys.OemPlus: keyChar = ShiftDown ? '+' : '='; return true;
			case Keys.OemPipe: keyChar = ShiftDown ? '|' : '\\'; return true;
			case Keys.OemPeriod: keyChar = ShiftDown ? '>' : '.'; return true;
			case Keys.OemOpenBrackets: keyChar = ShiftDown ? '{' : '['; return true;
			case Keys.OemCloseBrackets:	keyChar = ShiftDown ? '}' : ']'; return true;
			case Keys.OemMinus: keyChar = ShiftDown ? '_' : '-'; return true;
			case Keys.OemComma:	keyChar = ShiftDown ? '<' : ','; return true;

			case Keys.Space: keyChar = ' '; return true;
		}

		keyChar = '\0';
		return false;
    }

	/// <summary>
	/// Checks in order the keys, then the gamepad button on the player's own pad slot, then the
	/// mouse button, and returns true on the first held one. Everything reads false while the
	/// editor or the console is active.
	/// </summary>
	public static bool KeyDown(KeyTypeEnum keyType, int playerNumber = 0)
	{
		if (GameCore.IsEditorEnabled || GameCore.Console.IsActive)
			return false;

		var keyArray = GetKeysForPlayer(keyType, playerNumber);
		if (keyArray != null)
		{
			foreach (var key in keyArray)
			{
				if (SystemKeyDown(key))
					return true;
			}
		}

		var button = GetButtonForPlayer(keyType, playerNumber);
		if((int) button != 0 && playerNumber >= 0)
		{
			if (SystemGPButtonDown(button, playerNumber))
				return true;
		}

		bool isPlayerHero = false;
		// The hero list is indexed only when the player number is below PlayerCount. Mouse
		// bindings count when the player's controller option is Mouse, when there are fewer than
		// two players, or when that player's hero has a MouseGun.
		if (playerNumber < JnG.GameJnG.PlayerCount && JnG.GameJnG.HeroList[playerNumber].MouseGun != null)
		{
			isPlayerHero = true;
		}
		if (Options.PlayerController[playerNumber] == PlayerControllerEnum.Mouse || JnG.GameJnG.PlayerCount < 2 || isPlayerHero)
		{
			var msButton = GetMouseButtonForPlayer(keyType, playerNumber);
			if (msButton != null)
			{
				if (MouseDown((MouseButton) msButton))
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Same sources as KeyDown but edge-triggered; the mouse test here has no MouseGun condition,
	/// so a hero's MouseGun alone does not let mouse presses through.
	/// </summary>
	public static bool KeyPressed(KeyTypeEnum keyType, int playerNumber = 0)
	{
		if (GameCore.IsEditorEnabled || GameCore.Console.IsActive)
			return false;

		var keyArray = GetKeysForPlayer(keyType, playerNumber);
		if (keyArray != null)
		{
			foreach (var key in keyArray)
			{
				if (SystemKeyPressed(key))
					return true;
			}
		}

		if(playerNumber >= 0)
		{
			var button = GetButtonForPlayer(keyType, playerNumber);
			if((int) button != 0)
			{
				if (SystemGPButtonPressed(button, playerNumber))
					return true;
			}
		}

		if (Options.PlayerController[playerNumber] == PlayerControllerEnum.Mouse || JnG.GameJnG.PlayerCount < 2)
		{
			var msButton = GetMouseButtonForPlayer(keyType, playerNumber);
			if (msButton != null)
			{
				if (MousePressed((MouseButton) msButton))
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Takes a player slot; returns zero when the slot is out of range or its pad reports no left X
	/// stick, otherwise the stick position cached by Update.
	/// </summary>
	public static Vector2 GetLeftStickPos(int gpIndex)
	{
		if(gpIndex < 0 || _gamePadCapabilities.Length < (gpIndex + 1) || !_gamePadCapabilities[gpIndex].HasLeftXThumbStick)
			return Vector2.Zero;

		return new Vector2(_gamePadState[gpIndex].ThumbSticks.Left.X, _gamePadState[gpIndex].ThumbSticks.Left.Y);
	}

	public static Vector2 GetRightStickPos(int gpIndex)
	{
		if (gpIndex < 0 || _gamePadCapabilities.Length < (gpIndex + 1) || !_gamePadCapabilities[gpIndex].HasRightXThumbStick)
			return Vector2.Zero;

		return new Vector2(_gamePadState[gpIndex].ThumbSticks.Right.X, _gamePadState[gpIndex].ThumbSticks.Right.Y);
	}

	public static bool MouseDown(MouseButton button)
	{
		switch(button)
		{
			case MouseButton.Left: return _mouseState.LeftButton == ButtonState.Pressed;
			case MouseButton.Right: return _mouseState.RightButton == ButtonState.Pressed;
			case MouseButton.Middle: return _mouseState.MiddleButton == ButtonState.Pressed;
			case MouseButton.X1: return _mouseState.XButton1 == ButtonState.Pressed;
			case MouseButton.X2: return _mouseState.XButton2 == ButtonState.Pressed;
		}
		return false;
    }

	/// <summary>
	/// True only on the frame the button goes from released to pressed compared with the last
	/// UpdateEnd.
	/// </summary>
	public static bool MousePressed(MouseButton button)
	{
		switch (button)
		{
			case MouseButton.Left: return _mouseState.LeftButton == ButtonState.Pressed && _lastMouseState.LeftButton == ButtonState.Released;
			case MouseButton.Right: return _mouseState.RightButton == ButtonState.Pressed && _lastMouseState.RightButton == ButtonState.Released;
			case MouseButton.Middle: return _mouseState.MiddleButton == ButtonState.Pressed && _lastMouseState.MiddleButton == ButtonState.Released;
			case MouseButton.X1: return _mouseState.XButton1 == ButtonState.Pressed && _lastMouseState.XButton1 == ButtonState.Released;
			case MouseButton.X2: return _mouseState.XButton2 == ButtonState.Pressed && _lastMouseState.XButton2 == ButtonState.Released;
		}
		return false;
	}

	/// <summary>
	/// True only on the frame the button goes from pressed to released.
	/// </summary>
	public static bool MouseReleased(MouseButton button)
	{
		switch (button)
		{
			case MouseButton.Left: return _mouseState.LeftButton == ButtonState.Released && _lastMouseState.LeftButton == ButtonState.Pressed;
			case MouseButton.Right: return _mouseState.RightButton == ButtonState.Released && _lastMouseState.RightButton == ButtonState.Pressed;
			case MouseButton.Middle: return _mouseState.MiddleButton == ButtonState.Released && _lastMouseState.MiddleButton == ButtonState.Pressed;
			case MouseButton.X1: return _mouseState.XButton1 == ButtonState.Released && _lastMouseState.XButton1 == ButtonState.Pressed;
			case MouseButton.X2: return _mouseState.XButton2 == ButtonState.Released && _lastMouseState.XButton2 == ButtonState.Pressed;
		}
		return false;
    }

	/// <summary>
	/// ScrollWheelValue is cumulative, so the difference is the movement since the last UpdateEnd:
	/// 360 then 480 gives 120. Zero while the application is inactive.
	/// </summary>
	public static int GetMouseWheelDelta()
	{
		if (GameCore.IsApplicationActive)
			return _mouseState.ScrollWheelValue - _lastMouseState.ScrollWheelValue;
		return 0;
	}

	public static bool SystemKeyDown(Keys keyCode)
	{
		return _keyboardState.IsKeyDown(keyCode);
	}

	public static bool SystemKeyPressed(Keys keyCode)
	{
		return _lastKeyboardState.IsKeyUp(keyCode) && _keyboardState.IsKeyDown(keyCode);
	}

	public static bool SystemKeyReleased(Keys keyCode)
	{
		return _lastKeyboardState.IsKeyDown(keyCode) && _keyboardState.IsKeyUp(keyCode);
	}

	/// <summary>
	/// The (int)button &gt; 0 test treats the unbound value 0 as never held; gpIndex is a player
	/// slot, 0 or 1.
	/// </summary>
	public static bool SystemGPButtonDown(Buttons button, int gpIndex = 0)
	{
		return (int) button > 0 && gpIndex >= 0 && gpIndex < _gamePadState.Length && _gamePadState[gpIndex].IsButtonDown(button);
	}

	public static bool SystemGPButtonPressed(Buttons button, int gpIndex = 0)
	{
		return (int) button > 0 && gpIndex >= 0 && gpIndex < _gamePadState.Length && _lastGamePadState[gpIndex].IsButtonUp(button) && _gamePadState[gpIndex].IsButtonDown(button);
	}

	/// <summary>
	/// True when the button was newly pressed on the pad of either player slot.
	/// </summary>
	public static bool SystemGPButtonPressedAll(Buttons button)
	{
		if((int) button <= 0)
			return false;

		for (int i = 0; i < _lastGamePadState.Length; i++)
		{
			if (SystemGPButtonPressed(button, i))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Keeps the keys of the given action and player, removes each of them from every other action
	/// of both players, including the same action of the other player, then remerges. Example: once
	/// player 0's FireGuns is {Z}, a player 1 PrimaryDevice of {Z} becomes empty.
	/// </summary>
	public static void RemoveKeyCodesDuplicity(KeyTypeEnum keyType, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber >= 2)
			return;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return;

		// Read before the loops; the skip below means this entry itself is never filtered.
		Keys[] checkedKeyArray = _playerBindings[playerNumber]._bindings[(int) keyType]._keys;
		for (int i = 0; i < 2; i++) // for all players
		{
			for (int j = 0; j < _playerBindings[playerNumber]._bindings.Length; j++)
			{
				if (j == (int)keyType && i == playerNumber)
					continue;

				if(_playerBindings[i]._bindings[j]._keys.Length > 0)
				{
					_playerBindings[i]._bindings[j]._keys = _playerBindings[i]._bindings[j]._keys.Where(key => !checkedKeyArray.Contains(key)).ToArray();
				}
			}
		}

		MergePlayerBindings();
	}

	/// <summary>
	/// Works within one player only: any other action sharing the chosen action's button is
	/// unbound, then each movement action left at 0 gets its D-pad direction back. Example: setting
	/// FireGuns to A unbinds FireBombs if it also used A.
	/// </summary>
	public static void RemoveButtonCodesDuplicity(KeyTypeEnum keyType, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber >= 2)
			return;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return;
		
		for (int i = 0; i < _playerBindings[playerNumber]._bindings.Length; i++)
		{
			if (i == (int)keyType)
				continue;

			if (_playerBindings[playerNumber]._bindings[i]._button == _playerBindings[playerNumber]._bindings[(int) keyType]._button)
				_playerBindings[playerNumber]._bindings[i]._button = 0;
		}

		if (_playerBindings[playerNumber]._bindings[(int) KeyTypeEnum.MoveUp]._button == 0)
			_playerBindings[playerNumber]._bindings[(int) KeyTypeEnum.MoveUp]._button = Buttons.DPadUp;

		if (_playerBindings[playerNumber]._bindings[(int) KeyTypeEnum.MoveDown]._button == 0)
			_playerBindings[playerNumber]._bindings[(int) KeyTypeEnum.MoveDown]._button = Buttons.DPadDown;

		if (_playerBindings[playerNumber]._bindings[(int) KeyTypeEnum.MoveLeft]._button == 0)
			_playerBindings[playerNumber]._bindings[(int) KeyTypeEnum.MoveLeft]._button = Buttons.DPadLeft;

		if (_playerBindings[playerNumber]._bindings[(int) KeyTypeEnum.MoveRight]._button == 0)
			_playerBindings[playerNumber]._bindings[(int) KeyTypeEnum.MoveRight]._button = Buttons.DPadRight;

		MergePlayerBindings();
	}

	/// <summary>
	/// Within one player, removes the mouse button from every other action that uses the same one;
	/// when the chosen action has no mouse button, the others that also have none simply stay null.
	/// </summary>
	public static void RemoveMouseButtonCodesDuplicity(KeyTypeEnum keyType, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber >= 2)
			return;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return;
		
		for (int i = 0; i < _playerBindings[playerNumber]._bindings.Length; i++)
		{
			if (i == (int)keyType)
				continue;

			if (_playerBindings[playerNumber]._bindings[i]._mouseButton == _playerBindings[playerNumber]._bindings[(int) keyType]._mouseButton)
				_playerBindings[playerNumber]._bindings[i]._mouseButton = null;
		}

		MergePlayerBindings();
	}

	/// <summary>
	/// Resets only the key part of both players' bindings and leaves gamepad and mouse bindings as
	/// they are; the two default sets share no key, so a solo player's merged entry answers to
	/// both.
	/// </summary>
	public static void SetDefaultKeyCodes()
	{
		ClearKeyCodes();
		_playerBindings[0]._bindings[(int) KeyTypeEnum.MoveUp]._keys = new[] { Keys.Up };
		_playerBindings[0]._bindings[(int) KeyTypeEnum.MoveDown]._keys = new[] { Keys.Down };
		_playerBindings[0]._bindings[(int) KeyTypeEnum.MoveLeft]._keys = new[] { Keys.Left };
		_playerBindings[0]._bindings[(int) KeyTypeEnum.MoveRight]._keys = new[] { Keys.Right };

		_playerBindings[0]._bindings[(int) KeyTypeEnum.FireGuns]._keys = new[] { Keys.RightControl};
		_playerBindings[0]._bindings[(int) KeyTypeEnum.FireBombs]._keys = new[] { Keys.RightAlt};
		_playerBindings[0]._bindings[(int) KeyTypeEnum.PrimaryDevice]._keys = new[] { Keys.OemComma};
		_playerBindings[0]._bindings[(int) KeyTypeEnum.SecondaryDevice]._keys = new[] { Keys.OemPeriod};

		_playerBindings[1]._bindings[(int) KeyTypeEnum.MoveUp]._keys = new[] { Keys.W };
		_playerBindings[1]._bindings[(int) KeyTypeEnum.MoveDown]._keys = new[] { Keys.S };
		_playerBindings[1]._bindings[(int) KeyTypeEnum.MoveLeft]._keys = new[] { Keys.A };
		_playerBindings[1]._bindings[(int) KeyTypeEnum.MoveRight]._keys = new[] { Keys.D };

		_playerBindings[1]._bindings[(int) KeyTypeEnum.FireGuns]._keys = new[] { Keys.LeftControl};
		_playerBindings[1]._bindings[(int) KeyTypeEnum.FireBombs]._keys = new[] { Keys.LeftAlt};
		_playerBindings[1]._bindings[(int) KeyTypeEnum.PrimaryDevice]._keys = new[] { Keys.Z};
		_playerBindings[1]._bindings[(int) KeyTypeEnum.SecondaryDevice]._keys = new[] { Keys.X};

		MergePlayerBindings();
	}

	/// <summary>
	/// Both players get the same buttons, which works because each player slot reads a different
	/// physical pad.
	/// </summary>
	public static void SetDefaultGamePadButtonCodes()
	{
		ClearButtonCodes();
		for (int i = 0; i < 2; i++)
		{
			_playerBindings[i]._bindings[(int) KeyTypeEnum.FireGuns]._button = Buttons.X;
			_playerBindings[i]._bindings[(int) KeyTypeEnum.FireBombs]._button = Buttons.A;
			_playerBindings[i]._bindings[(int) KeyTypeEnum.PrimaryDevice]._button = Buttons.LeftTrigger;
			_playerBindings[i]._bindings[(int) KeyTypeEnum.SecondaryDevice]._button = Buttons.RightTrigger;

			_playerBindings[i]._bindings[(int) KeyTypeEnum.MoveLeft]._button = Buttons.DPadLeft;
			_playerBindings[i]._bindings[(int) KeyTypeEnum.MoveRight]._button = Buttons.DPadRight;
			_playerBindings[i]._bindings[(int) KeyTypeEnum.MoveUp]._button = Buttons.DPadUp;
			_playerBindings[i]._bindings[(int) KeyTypeEnum.MoveDown]._button = Buttons.DPadDown;
		}

		MergePlayerBindings();
	}

	/// <summary>
	/// Resets only the mouse part; movement actions are left with no mouse button.
	/// </summary>
	public static void SetDefaultMouseButtonCodes()
	{
		ClearMouseButtonCodes();
		for (int i = 0; i < 2; i++)
		{
			_playerBindings[i]._bindings[(int) KeyTypeEnum.FireGuns]._mouseButton = MouseButton.Left;
			_playerBindings[i]._bindings[(int) KeyTypeEnum.FireBombs]._mouseButton = MouseButton.Right;
			_playerBindings[i]._bindings[(int) KeyTypeEnum.PrimaryDevice]._mouseButton = MouseButton.X1;
			_playerBindings[i]._bindings[(int) KeyTypeEnum.SecondaryDevice]._mouseButton = MouseButton.X2;

			_playerBindings[i]._bindings[(int) KeyTypeEnum.MoveLeft]._mouseButton = null;
            _playerBindings[i]._bindings[(int) KeyTypeEnum.MoveRight]._mouseButton = null;
            _playerBindings[i]._bindings[(int) KeyTypeEnum.MoveUp]._mouseButton = null;
            _playerBindings[i]._bindings[(int) KeyTypeEnum.MoveDown]._mouseButton = null;
		}

		MergePlayerBindings();
	}

	/// <summary>
	/// Suffix used in ini key names such as key_guns or btn_move_up; null for MaxCount or None,
	/// which ParseIniFileLine skips.
	/// </summary>
	private static string GetKeyTypeName(KeyTypeEnum keyType)
	{
		switch(keyType)
		{
			case KeyTypeEnum.FireGuns: return "guns";
			case KeyTypeEnum.FireBombs: return "bombs";
			case KeyTypeEnum.PrimaryDevice: return "primary_device";
			case KeyTypeEnum.SecondaryDevice: return "secondary_device";
            case KeyTypeEnum.MoveLeft: return "move_left";
            case KeyTypeEnum.MoveRight: return "move_right";
            case KeyTypeEnum.MoveUp: return "move_up";
			case KeyTypeEnum.MoveDown: return "move_down";
		}

		return null;
	}

	/// <summary>
	/// Touches only the two player entries; each caller's MergePlayerBindings call afterwards
	/// rebuilds the merged entry.
	/// </summary>
	private static void ClearKeyCodes()
	{
		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < _playerBindings[i]._bindings.Length; j++)
			{
				_playerBindings[i]._bindings[j]._keys = new Keys[0];
			}
		}
	}

	private static void ClearButtonCodes()
	{
		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < _playerBindings[i]._bindings.Length; j++)
			{
				_playerBindings[i]._bindings[j]._button = 0;
			}
		}
	}

	private static void ClearMouseButtonCodes()
	{
		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < _playerBindings[i]._bindings.Length; j++)
			{
				_playerBindings[i]._bindings[j]._mouseButton = null;
			}
		}
	}

	/// <summary>
	/// Replaces the action's keys with exactly one key and remerges; player numbers 0 to 2 are
	/// accepted.
	/// </summary>
	public static void SetKeyCode(KeyTypeEnum keyType, Keys key, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber > 2)
			return;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return;

		_playerBindings[playerNumber]._bindings[(int) keyType]._keys = new[] {key};
		MergePlayerBindings();
	}

	/// <summary>
	/// Unlike GetKeysForPlayer this never switches to the merged entry by itself, but player number
	/// 2 reads the merged entry directly.
	/// </summary>
	public static Keys[] GetKeyCodes(KeyTypeEnum keyType, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber > 2)
			return null;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return null;

		return _playerBindings[playerNumber]._bindings[(int) keyType]._keys;
	}

	public static void SetGamePadButtonCode(KeyTypeEnum keyType, Buttons button, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber > 2)
			return;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return;

		_playerBindings[playerNumber]._bindings[(int) keyType]._button = button;
		MergePlayerBindings();
	}

	public static Buttons GetGamePadButtonCode(KeyTypeEnum keyType, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber > 2)
			return 0;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return 0;

		return _playerBindings[playerNumber]._bindings[(int) keyType]._button;
	}

	public static void SetMouseButtonCode(KeyTypeEnum keyType, MouseButton button, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber > 2)
			return;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return;

		_playerBindings[playerNumber]._bindings[(int) keyType]._mouseButton = button;
		MergePlayerBindings();
	}

	public static MouseButton? GetMouseButtonCode(KeyTypeEnum keyType, int playerNumber)
	{
		if (playerNumber < 0 || playerNumber > 2)
			return null;

		if ((int) keyType < 0 || keyType >= KeyTypeEnum.MaxCount)
			return null;

		return _playerBindings[playerNumber]._bindings[(int) keyType]._mouseButton;
	}

	/// <summary>
	/// Handles one ini line that has already been read: it matches key_, btn_ or mse_ plus an
	/// action suffix, takes the player number from iniFile.Id and the value as an integer, stores
	/// it and remerges. A line naming no action changes nothing.
	/// </summary>
	internal static void ParseIniFileLine(IniFile iniFile)
	{
		for (int i = 0; i < (int) KeyTypeEnum.MaxCount; i++)
		{
			string keyTypeName = GetKeyTypeName((KeyTypeEnum) i);
			if (keyTypeName == null)
				continue;

			int parseMode = 0; // 1..key, 2..btn, 3..mouse
			if (iniFile.KeyEquals("key_" + keyTypeName))
			{
				parseMode = 1;
			}
			else if (iniFile.KeyEquals("btn_" + keyTypeName))
			{
				parseMode = 2;
			}
			else if (iniFile.KeyEquals("mse_" + keyTypeName))
			{
				parseMode = 3;
			}
			else
			{
				continue;
			}

			// A bad player number, or a missing or negative value, logs an error and leaves the
			// bindings unchanged.
			if (int.TryParse(iniFile.Id, out int playerNumber) == false || playerNumber < 0 || playerNumber >= 2)
			{
				iniFile.LogErr("Wrong player number ({0}) for key '{1}'", iniFile.Id, iniFile.Key);
				return;
			}

			int intValue = iniFile.GetIntValue(-1);
			if (intValue < 0)
			{
				iniFile.LogErr("No value list for key '{0}'", iniFile.Key);
				return;
			}

			if (parseMode == 1)
			{
				Keys[] keyArray = null;
				// 0 means no key, matching what SaveToFile writes for an empty binding, so the
				// line written as key_guns.0 = 0 clears player 0's FireGuns keys; any other value
				// becomes a one-key array.
				if (intValue == 0)
				{
					keyArray = new Keys[0];
				}
				else
				{
					keyArray = new Keys[1];
					keyArray[0] = (Keys) intValue;
				}
				_playerBindings[playerNumber]._bindings[i]._keys = keyArray;

			}
			else if (parseMode == 2)
			{
				// The value is cast without checks; 0 leaves the action unbound.
				_playerBindings[playerNumber]._bindings[i]._button = (Buttons) intValue;
			}
			else if (parseMode == 3)
			{
				// 0 means Left here, because SaveToFile writes mse_ lines only for bound mouse
				// buttons.
				_playerBindings[playerNumber]._bindings[i]._mouseButton = (MouseButton) intValue;
			}
			
			MergePlayerBindings();
		}
	}

	/// <summary>
	/// Writes each player's block under a header line. Every action gets a key_ line, 0 when it has
	/// no key, and only the first key is kept; btn_ and mse_ lines appear only when bound, and the
	/// player number follows the dot, as in key_move_up.1.
	/// </summary>
	internal static void SaveToFile(StreamWriter file)
	{
		for (int i = 0; i < 2; i++)
		{
			file.WriteLine($"//---- Input {i + 1} ----");
			for (int j = 0; j < (int) KeyTypeEnum.MaxCount; j++)
			{
				if (_playerBindings[i]._bindings[j]._keys != null && _playerBindings[i]._bindings[j]._keys.Length > 0)
				{
					file.WriteLine($"key_{GetKeyTypeName((KeyTypeEnum) j)}.{i} = {(int)_playerBindings[i]._bindings[j]._keys[0]}");
				}
				else
				{
					file.WriteLine($"key_{GetKeyTypeName((KeyTypeEnum) j)}.{i} = 0");
				}

				if (_playerBindings[i]._bindings[j]._button != 0)
				{
					file.WriteLine($"btn_{GetKeyTypeName((KeyTypeEnum) j)}.{i} = {(int)_playerBindings[i]._bindings[j]._button}");
				}

				if (_playerBindings[i]._bindings[j]._mouseButton != null)
				{
					file.WriteLine($"mse_{GetKeyTypeName((KeyTypeEnum) j)}.{i} = {(int)_playerBindings[i]._bindings[j]._mouseButton}");
				}
			}
		}
	}

	public static string GetKeyName(Keys key)
    {
		return key.ToString();
	}

	public static string GetGamePadButtonName(Buttons button)
    {
		return button.ToString();
	}

	public static string GetGamePadButtonName(KeyTypeEnum keyType, int playerNumber)
	{
		Buttons? button = GetGamePadButtonCode(keyType, playerNumber);
		if (button != null)
			return GetGamePadButtonName((Buttons) button);

		return null;
	}

	/// <summary>
	/// Names only the first key, and gives null when there is none or it is Keys.None, which has
	/// the value 0.
	/// </summary>
	public static string GetKeyName(KeyTypeEnum keyType, int playerNumber)
	{
		var keyArray = GetKeyCodes(keyType, playerNumber);
		if (keyArray.Length > 0 && keyArray[0] > 0)
			return GetKeyName(keyArray[0]);

		return null;
	}
}
