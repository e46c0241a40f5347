/*
 * Single-line text input widget in the shop menu's style, positioned through the Transformation it
 * derives from. With the mouse, hovering over its box selects it. Pressing Select on a selected
 * field enters edit mode with all text selected and the caret at the end. While editing, Update
 * handles caret moves, Backspace and Delete, typed characters, a timed key repeat and the keys
 * that leave edit mode. Draw renders the frame, the text, a blinking caret, the selection
 * highlight and the label above the field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using SyreVel.JnG;

namespace SyreVel.Menu
{
    internal class TextField : Transformation
    {
        public string Text;
        public string Label;
        public bool IsInputEnabled = true;

        /// <summary>
        /// IsSelected marks the focused field. IsEdited means it is capturing keyboard input.
        /// Unselect clears both.
        /// </summary>
        public bool IsSelected, IsEdited;
        public Color TextColor;

        /// <summary>
        /// Size of the mouse hit box, whose top-left corner lies 110 px left of and 21 px above
        /// WorldPosition.
        /// </summary>
        public const int WIDTH = 244;
        public const int HEIGHT = 42;

        public int PaddingLeft = 10;
        public Vector2 LabelScale = ShopMenu.FONT_SCALE_BUTTON;
        public Vector2 TextScale = ShopMenu.FONT_SCALE_BUTTON;

        private ShopMenu _shopMenu;

        /// <summary>
        /// Phase of the caret blink. It grows by 10 per second and feeds a sine in Draw.
        /// </summary>
        private float _cursorAlpha;
        /// <summary>
        /// Seconds left until the held key repeats: 0.5 s before the first repeat, then 0.075 s
        /// between repeats.
        /// </summary>
        private float _keyRepeatTimer;

        private Keys _lastPressedKey;

        /// <summary>
        /// Caret index from 0 to Text.Length. Typed characters are inserted before this index.
        /// </summary>
        private int _cursorPos;
        /// <summary>
        /// Inclusive character range. It counts as a selection only when From &lt; To, so From ==
        /// To means nothing is selected.
        /// </summary>
        private IntRange _selectionRange;

        public TextField(ShopMenu shopMenu)
        {
            _shopMenu = shopMenu;
            TextColor = new Color(255, 255, 20);
        }

        public void Select()
        {
            if (!IsSelected)
            {
                IsSelected = true;
                GameCore.PlaySound("menu_button_select");
            }
        }

        public void Unselect()
        {
            IsEdited = false;
            IsSelected = false;

        }

        /// <summary>
        /// Removes the characters From..To inclusive and puts the caret at From. For "hello" with
        /// From 1 and To 3, the result is "ho" with the caret at 1. It then collapses the range and
        /// returns false when there was nothing to delete.
        /// </summary>
        private bool DeleteSelection()
        {
            if (_selectionRange.From < _selectionRange.To)
            {
                Text = Text.Substring(0, _selectionRange.From) +
                       (_selectionRange.To < Text.Length - 1 ? Text.Substring(_selectionRange.To + 1, Text.Length - _selectionRange.To - 1) : "");
                _cursorPos = Math.Min(_selectionRange.From, Text.Length);
                _selectionRange.From = _selectionRange.To;
                return true;
            }
            return false;
        }

        public void Update(float elapsedTime)
        {
            // Inherited from Transformation. It runs before WorldPosition is read for the hit test
            // below.
            ResetPrecalculations();
            if (!_shopMenu.IsAnyPopupMenuVisible && _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
            {
                if (!IsEdited && IsInputEnabled && _shopMenu.Cursor.IsInRect(WorldPosition.X - 110, WorldPosition.Y - 21, WIDTH, HEIGHT))
                {
                    Select();
                }
                else
                {
                    // When the mouse is outside the box, or the field is being edited, the field
                    // loses IsSelected even though IsEdited stays set.
                    IsSelected = false;
                }
            }

            if (!_shopMenu.IsAnyPopupMenuVisible)
            {
                if (IsEdited)
                {
                    Keys key = GameInput.SystemGetPressedKey();
                    // A newly pressed key restarts the repeat delay.
                    if (_lastPressedKey != key && key != Keys.None)
                    {
                        _keyRepeatTimer = 0.5f;
                        _lastPressedKey = key;
                    }

                    if (GameInput.SystemKeyDown(_lastPressedKey))
                    {
                        _keyRepeatTimer -= elapsedTime;
                        // After the initial 0.5 s hold, the previous keyboard state is cleared
                        // every 0.075 s. This is what lets the pressed-key checks below fire
                        // repeatedly while the key is held.
                        if (_keyRepeatTimer <= 0)
                        {
                            GameInput.ClearLastKeyboadState();
                            _keyRepeatTimer = 0.075f;
                        }
                    }
                    else
                    {
                        _keyRepeatTimer = 0.5f;
                    }

                    _cursorAlpha += 10 * elapsedTime;
                    // Cancel, Select, Enter or Escape leave edit mode with the field still
                    // focused, unless the console is open.
                    if ((_shopMenu.KeyPressed(ShopMenuKeys.CancelSelection) || _shopMenu.KeyPressed(ShopMenuKeys.Select) || _shopMenu.KeyPressed(ShopMenuKeys.CancelAll, false) ||
                    GameInput.SystemKeyPressed(Keys.Enter) || GameInput.SystemKeyPressed(Keys.Escape)) && !GameCore.Console.IsActive)
                    {
                        IsEdited = false;
                        IsSelected = true;
                        GameCore.PlaySound("menu_yesno_hide");
                    }
                    else if (GameInput.SystemKeyPressed(Keys.Home))
                    {
                        // Home, End, Left and Right drop the selection by setting both ends to 0,
                        // which DeleteSelection treats as empty.
                        _selectionRange.To = _selectionRange.From = 0;
                        _cursorPos = 0;
                    }
                    else if (GameInput.SystemKeyPressed(Keys.End))
                    {
                        _selectionRange.To = _selectionRange.From = 0;
                        _cursorPos = Text.Length;
                    }
                    else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft))
                    {
                        _selectionRange.To = _selectionRange.From = 0;
                        if (_cursorPos > 0) _cursorPos--;
                    }
                    else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight))
                    {
                        _selectionRange.To = _selectionRange.From = 0;
                        if (_cursorPos < Text.Length) _cursorPos++;
                    }
                    else if (GameInput.SystemKeyPressed(Keys.Back))
                    {
                        // Backspace deletes the selection if there is one, otherwise the character
                        // before the caret.
                        if (!DeleteSelection())
                        {
                            if (_cursorPos > 0)
                            {
                                Text = Text.Remove(_cursorPos - 1, 1);
                                _cursorPos--;
                            }
                        }
                    }
                    else if (GameInput.SystemKeyPressed(Keys.Delete))
                    {
                        // Delete deletes the selection if there is one, otherwise the character at
                        // the caret, which stays in place.
                        if (!DeleteSelection())
                        {
                            if (_cursorPos < Text.Length)
                            {
                                Text = Text.Remove(_cursorPos, 1);
                            }
                        }
                    }
                    else if (_shopMenu.FontDefault.MeasureFont(Text, 0, -1).X * ShopMenu.FONT_SCALE_ITEM_NAME.X < 200)
                    {
                        // Typing is accepted only while the text measures under 200 px at the
                        // item-name scale and has fewer than 30 characters. A typed character
                        // replaces any selection.
                        if (GameInput.TryConvertKeyboardInput(out char c) && Text.Length < 30)
                        {
                            DeleteSelection();

                            if (_cursorPos < Text.Length)
                            {
                                Text = Text.Insert(_cursorPos, c.ToString());
                            }
                            else
                            {
                                Text += c.ToString();
                            }
                            _cursorPos++;
                        }
                    }
                }
                else if (IsSelected && _shopMenu.KeyPressed(ShopMenuKeys.Select))
                {
                    IsEdited = true;
                    if (Text == null) Text = "";
                    // Entering edit mode selects every character (0..Length-1) and puts the caret
                    // at the end. For empty text To becomes -1, so nothing is selected.
                    _selectionRange.From = 0;
                    _selectionRange.To = Text.Length - 1;
                    _cursorPos = Text.Length;
                    GameCore.PlaySound("menu_yesno_show");
                }
            }

            if (IsEdited)
            {
                _shopMenu.CursorType = CursorTypeEnum.Selected;
            }
            else if (IsSelected)
            {
                _shopMenu.CursorType = CursorTypeEnum.Select;
            }
        }

        /// <summary>
        /// Expects the lit shop batch to be open on entry. It draws the field frame into that
        /// batch, ends it and reopens it, and opens and closes the unlit batch for the highlight,
        /// text, caret and label.
        /// </summary>
        public void Draw()
        {
            _shopMenu.AtlasOptionsElement.DrawFrame(_shopMenu.SpriteBatchLight, 1, Color, Transformation.CreateByPosition(WorldPosition), BlendModeEnum.Default);
            _shopMenu.SpriteBatchEnd(true);
            _shopMenu.SpriteBatchBegin(true);
            _shopMenu.SpriteBatchBegin(false);

            if (IsSelected || IsEdited)
            {
                _shopMenu.AtlasSymbol.DrawFrame(_shopMenu.SpriteBatchNoLight, 7, Color, Transformation.CreateByPosition(WorldPosition), BlendModeEnum.Additive);
            }

            float alphaF = Color.A / 255.0f;

            if (Text != null)
            {
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, Text, WorldPosition.X - 122 + PaddingLeft, WorldPosition.Y - 11 * Options.FontScale,
                    TextScale * Options.FontScale, TextColor, TextAlign.Left, 230, alphaF);
                if (IsEdited)
                {
                    // The caret's x position is the measured width of the text before the caret,
                    // scaled like the text.
                    Vector2 cursorSize = _shopMenu.FontDefault.MeasureFont(Text.Substring(0, _cursorPos)) * TextScale * Options.FontScale;
                    _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, "|", WorldPosition.X - 122 + PaddingLeft + cursorSize.X, WorldPosition.Y - 11 * Options.FontScale, 
                        TextScale * Options.FontScale, new Color(255, 255, 20, (int)(255 * (1 + Math.Sin(_cursorAlpha) * 0.5 * alphaF))), TextAlign.Left);

                    if (_selectionRange.To > _selectionRange.From)
                    {
                        // The unlit batch is flushed first so the translucent rectangle is drawn
                        // over the text written so far.
                        _shopMenu.SpriteBatchEnd(false);
                        _shopMenu.SpriteBatchBegin(false);

                        int prefixWidth = (int)(_shopMenu.FontDefault.MeasureFont(Text.Substring(0, _selectionRange.From)).X * TextScale.X * Options.FontScale);
                        // The width covers characters From..To inclusive, with To clamped to the
                        // last character.
                        int selectionWidth = (int)(_shopMenu.FontDefault.MeasureFont(Text.Substring(_selectionRange.From, Math.Min(_selectionRange.To, Text.Length - 1) + 1 - _selectionRange.From)).X * TextScale.X * Options.FontScale);

                        // Starts 2 px left of the first selected character and is 3 px wider than
                        // the selection, so the highlight slightly overlaps both ends.
                        Rectangle rect = new Rectangle((int)WorldPosition.X - 122 + PaddingLeft - 2 + prefixWidth, (int)WorldPosition.Y - 12, selectionWidth + 3, 21);
                        _shopMenu.TriangleBatch.DrawRect(rect, new Color(0, 100, 255, 70));
                        _shopMenu.TriangleBatch.Flush();
                    }

                }
            }

            if (Label != null)
            {
                // The label sits 46 px above the field's centre line.
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, Label, WorldPosition.X - 120, WorldPosition.Y - 46,
                    LabelScale * Options.FontScale, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 0, alphaF);
            }

            _shopMenu.SpriteBatchEnd(false);
        }
    }
}
