/*
 * Turns keyboard, mouse and two-gamepad state into the shop's menu keys. Update runs once per
 * frame: it picks the current controller type from whatever input was seen, then derives one held
 * direction from both analog sticks, the D-pad and the arrow keys. That direction becomes
 * StickDirectionPressed on the frame it changes and again at a repeat interval while held.
 * KeyPressed answers per ShopMenuKeys value and reads StickDirectionPressed for the Move keys, so
 * those reflect the latest Update. CancelKeyPressed swallows the current presses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Menu;
public class ShopInput
{
    /// <summary>
    /// Direction held this frame, None when nothing passes the dead zone or is pressed.
    /// </summary>
    public ControllerDirectionEnum StickDirection;
    /// <summary>
    /// Non-None only on a frame where a direction starts or repeats; the Move keys read this.
    /// </summary>
    public ControllerDirectionEnum StickDirectionPressed;

    /// <summary>
    /// Direction last reported as pressed; set to None when the repeat timer runs out so the held
    /// direction is reported again.
    /// </summary>
    private ControllerDirectionEnum _oldStickDirecion;
    private Vector2 _deadZone;
    private float _stickRepeatTimer;
    private ShopMenu _shopMenu;

    public ShopInput(ShopMenu shopMenu)
    {
        // An analog axis must reach at least 0.5 either way to count as a direction.
        _deadZone = new Vector2(0.5f, 0.5f);
        _shopMenu = shopMenu;
    }

    public void Update(float elapsedTime)
    {
        // Checked in the order mouse, gamepad, keyboard, so mouse movement in the same frame as a
        // key press keeps the mouse as controller; switching to the mouse also clears
        // IsCursorOnSlot.
        if (_shopMenu.Cursor.IsPositionChanged
            || GameInput.MouseDown(GameInput.MouseButton.Left) || GameInput.MouseDown(GameInput.MouseButton.Right))
        {
            _shopMenu.CurrentController = GameInput.ControllerTypeEnum.Mouse;
            _shopMenu.IsCursorOnSlot = false;
        }
        else if (GameInput.AnyGamepadButtonDown(0) || GameInput.AnyGamepadButtonDown(1))
        {
            _shopMenu.CurrentController = GameInput.ControllerTypeEnum.GamePad;
        }
        else if (!GameCore.Console.IsActive 
            && (int)GameInput.SystemGetPressedKey() != 0)
        {
            _shopMenu.CurrentController = GameInput.ControllerTypeEnum.Keyboard;
        }

        StickDirection = ControllerDirectionEnum.None;
        StickDirectionPressed = ControllerDirectionEnum.None;

        // Pads 0 and 1 are checked in turn and the first match wins; within a pad Left beats Right
        // beats Up beats Down, so a stick past the dead zone on both axes reads as horizontal.
        // Positive stick Y means up, and the arrow keys are tested in each pass.
        for (int i = 0; i < 2; i++)
        {
            var leftStick = GameInput.GetLeftStickPos(i);
            var rightStick = GameInput.GetRightStickPos(i);
            if (leftStick.X <= -_deadZone.X || rightStick.X <= -_deadZone.X 
                || GameInput.SystemGPButtonDown(Buttons.DPadLeft, i)
                || (!GameCore.Console.IsActive && GameInput.SystemKeyDown(Keys.Left)))
            {                
                StickDirection = ControllerDirectionEnum.Left;
                break;
            }
            else if (leftStick.X >= _deadZone.X || rightStick.X >= _deadZone.X
                || GameInput.SystemGPButtonDown(Buttons.DPadRight, i)
                || (!GameCore.Console.IsActive && GameInput.SystemKeyDown(Keys.Right)))
            {                
                StickDirection = ControllerDirectionEnum.Right;
                break;
            }
            else if (leftStick.Y >= _deadZone.Y || rightStick.Y >= _deadZone.Y
                || GameInput.SystemGPButtonDown(Buttons.DPadUp, i)
                || (!GameCore.Console.IsActive && GameInput.SystemKeyDown(Keys.Up)))
            {                
                StickDirection = ControllerDirectionEnum.Up;
                break;
            }
            else if (leftStick.Y <= -_deadZone.Y || rightStick.Y <= -_deadZone.Y
                || GameInput.SystemGPButtonDown(Buttons.DPadDown, i)
                || (!GameCore.Console.IsActive && GameInput.SystemKeyDown(Keys.Down)))
            {                
                StickDirection = ControllerDirectionEnum.Down;
                break;
            }
        }        

        // Any frame with no direction restores the full initial repeat delay.
        if (StickDirection == ControllerDirectionEnum.None)
        {
            _stickRepeatTimer = Options.GamePadRepeatDelay;
        }

        // A new direction is reported at once; switching straight from one direction to another
        // does this without restoring the initial delay.
        if (_oldStickDirecion != StickDirection)
        {
            StickDirectionPressed = StickDirection;
            _oldStickDirecion = StickDirection;
        }
        else
        {
            // Holding the same direction counts the timer down; when it expires the next frame
            // reports the press again. The first repeat waits Options.GamePadRepeatDelay and later
            // ones a quarter of it, e.g. 0.4 s then every 0.1 s, or every 0.075 s on the
            // HeroProfile screen while PanelShipParams has an activated slider.
            _stickRepeatTimer -= elapsedTime;
            if (_stickRepeatTimer <= 0)
            {                
                _oldStickDirecion = ControllerDirectionEnum.None;
                if (_shopMenu.CurrentScreen == ShopScreenEnum.HeroProfile && _shopMenu.PanelShipParams.ActivatedSliderIndex >= 0)
                {
                    _stickRepeatTimer = 0.075f;
                }
                else
                {
                    _stickRepeatTimer = Options.GamePadRepeatDelay / 4.0f;
                }                
            }
        }
    }
    
    /// <summary>
    /// Consumes this frame's key and button presses in GameInput and marks the held direction as
    /// already reported, so it fires again only after it changes or the repeat timer runs out.
    /// </summary>
    public void CancelKeyPressed()
    {
        GameInput.CancelKeyPressed();
        GameInput.CancelButtonPressed();
        StickDirectionPressed = ControllerDirectionEnum.None;
        _oldStickDirecion = StickDirection;
    }

    /// <summary>
    /// Keyboard keys count only while IsKeyInputFree is true; gamepad buttons are not gated by it.
    /// The gamepad triggers act as modifiers: plain Select and Action need neither trigger, the
    /// Control variant the right trigger alone, the Shift variant the left trigger.
    /// </summary>
    public bool KeyPressed(ShopMenuKeys menuKey)
    {
        switch (menuKey)
        {
            case ShopMenuKeys.Select:
                // Holding Ctrl blocks both the keyboard and mouse parts, leaving those presses to
                // ActionWithControl; gamepad A is tested outside that check.
                return !GameInput.ControlDown && (_shopMenu.IsKeyInputFree && (GameInput.SystemKeyPressed(Keys.Enter) || GameInput.SystemKeyPressed(Keys.A))
                    || GameInput.MousePressed(GameInput.MouseButton.Left))
                    || (GameInput.SystemGPButtonPressedAll(Buttons.A) && !GameInput.SystemGPButtonDown(Buttons.LeftTrigger) && !GameInput.SystemGPButtonDown(Buttons.RightTrigger));
            case ShopMenuKeys.Action:
                return !GameInput.ControlDown && (_shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.B) || GameInput.MousePressed(GameInput.MouseButton.Right))
                    || (GameInput.SystemGPButtonPressedAll(Buttons.B) && !GameInput.SystemGPButtonDown(Buttons.LeftTrigger) && !GameInput.SystemGPButtonDown(Buttons.RightTrigger));
            case ShopMenuKeys.ActionWithControl:
                return (GameInput.ControlDown && (_shopMenu.IsKeyInputFree && (GameInput.SystemKeyPressed(Keys.Enter) 
                    || GameInput.SystemKeyPressed(Keys.A) || GameInput.SystemKeyPressed(Keys.B))
                    || (GameInput.MousePressed(GameInput.MouseButton.Left) || GameInput.MousePressed(GameInput.MouseButton.Right))))
                    || ((GameInput.SystemGPButtonPressedAll(Buttons.A) || GameInput.SystemGPButtonPressedAll(Buttons.B)) && !GameInput.SystemGPButtonDown(Buttons.LeftTrigger) && GameInput.SystemGPButtonDown(Buttons.RightTrigger));
            case ShopMenuKeys.ActionWithShift:
                // Shift must be held with Alt up; a Shift+click also counts here.
                return (GameInput.ShiftDown && !GameInput.AltDown && (_shopMenu.IsKeyInputFree && (GameInput.SystemKeyPressed(Keys.Enter) || GameInput.SystemKeyPressed(Keys.A) || GameInput.SystemKeyPressed(Keys.B))
                    || (GameInput.MousePressed(GameInput.MouseButton.Left) || GameInput.MousePressed(GameInput.MouseButton.Right))))
                    || ((GameInput.SystemGPButtonPressedAll(Buttons.A) || GameInput.SystemGPButtonPressedAll(Buttons.B)) && GameInput.SystemGPButtonDown(Buttons.LeftTrigger));
            case ShopMenuKeys.CancelSelection:
                return _shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.Back) || GameInput.SystemGPButtonPressedAll(Buttons.Back);
            case ShopMenuKeys.CancelAll:
                return _shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.Escape) || GameInput.SystemGPButtonPressedAll(Buttons.Start);
            // The Move keys include stick repeats, and since StickDirection also reads the arrow
            // keys, a Ctrl or Shift arrow press satisfies the plain Move key as well.
            case ShopMenuKeys.MoveUp:
                return StickDirectionPressed == ControllerDirectionEnum.Up;
            case ShopMenuKeys.MoveDown:
                return StickDirectionPressed == ControllerDirectionEnum.Down;
            case ShopMenuKeys.MoveRight:
                return StickDirectionPressed == ControllerDirectionEnum.Right;
            case ShopMenuKeys.MoveLeft:
                return StickDirectionPressed == ControllerDirectionEnum.Left;
            case ShopMenuKeys.PageUp:
                return _shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.PageUp);
            case ShopMenuKeys.PageDown:
                return _shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.PageDown);
            case ShopMenuKeys.Home:
                return _shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.Home);
            case ShopMenuKeys.End:
                return _shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.End);
            // Gamepad side: a stick press, repeats included, with either trigger held; keyboard
            // side: the arrow key's own press with Shift or Ctrl, read directly rather than
            // through StickDirectionPressed.
            case ShopMenuKeys.MoveUpWithControl:
                return (StickDirectionPressed == ControllerDirectionEnum.Up
                    && (GameInput.SystemGPButtonDown(Buttons.LeftTrigger) || GameInput.SystemGPButtonDown(Buttons.RightTrigger)))
                    || (_shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.Up) && (GameInput.ShiftDown || GameInput.ControlDown));
            case ShopMenuKeys.MoveDownWithControl:
                return (StickDirectionPressed == ControllerDirectionEnum.Down
                    && (GameInput.SystemGPButtonDown(Buttons.LeftTrigger) || GameInput.SystemGPButtonDown(Buttons.RightTrigger)))
                    || (_shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.Down) && (GameInput.ShiftDown || GameInput.ControlDown));
            case ShopMenuKeys.MoveLeftWithControl:
                return (StickDirectionPressed == ControllerDirectionEnum.Left
                    && (GameInput.SystemGPButtonDown(Buttons.LeftTrigger) || GameInput.SystemGPButtonDown(Buttons.RightTrigger)))
                    || (_shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.Left) && (GameInput.ShiftDown || GameInput.ControlDown));
            case ShopMenuKeys.MoveRightWithControl:
                return (StickDirectionPressed == ControllerDirectionEnum.Right 
                    && (GameInput.SystemGPButtonDown(Buttons.LeftTrigger) || GameInput.SystemGPButtonDown(Buttons.RightTrigger)))
                    || (_shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.Right) && (GameInput.ShiftDown || GameInput.ControlDown));
            // Tab without modifiers moves forward and Shift+Tab back; Ctrl+Tab matches neither.
            case ShopMenuKeys.NextTab:
                return GameInput.SystemGPButtonPressedAll(Buttons.RightShoulder)
                    || (_shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.Tab) && !GameInput.ShiftDown && !GameInput.ControlDown);
            case ShopMenuKeys.PreviousTab:
                return GameInput.SystemGPButtonPressedAll(Buttons.LeftShoulder)
                    || (_shopMenu.IsKeyInputFree && GameInput.SystemKeyPressed(Keys.Tab) && GameInput.ShiftDown && !GameInput.ControlDown);
            case ShopMenuKeys.ButtonX:
                // Minus, numpad subtract, comma or X here, and for ButtonY the matching plus, add,
                // period or Y keys.
                return _shopMenu.IsKeyInputFree && (GameInput.SystemKeyPressed(Keys.OemMinus) || GameInput.SystemKeyPressed(Keys.Subtract) || GameInput.SystemKeyPressed(Keys.OemComma)
                    || GameInput.SystemKeyPressed(Keys.X)) || GameInput.SystemGPButtonPressedAll(Buttons.X);
            case ShopMenuKeys.ButtonY:
                return _shopMenu.IsKeyInputFree && (GameInput.SystemKeyPressed(Keys.OemPlus) || GameInput.SystemKeyPressed(Keys.Add) || GameInput.SystemKeyPressed(Keys.OemPeriod)
                    || GameInput.SystemKeyPressed(Keys.Y)) || GameInput.SystemGPButtonPressedAll(Buttons.Y);
            default:
                return false;
        }
    }
}
