/*
 * Property panel that shows and edits the transform, colour, z-order, trigger mode, difficulty
 * range, game-mode list and player count of the editor's current object. The constructor lays the
 * controls out in rows LINE_H pixels apart and wires each one to a handler. Handlers write the
 * control's value into Editor.CurrentObject and, when a group is selected, copy it to every object
 * in CurrentObject.ChildObjectListFront. Update runs the other way, pulling the object's values
 * back into every control that lacks focus each frame. The object therefore decides what is shown,
 * while the user's typing is left untouched.
 */
using SyreVel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace SyreVel.Editor {
  public class PanelGameObject : Panel {
    TextField _textFieldPositionX;
    TextField _textFieldPositionY;
    TextField _textFieldScaleX;
    TextField _textFieldScaleY;
    TextField _textFieldRotation;
    TextField _textFieldColorR;
    TextField _textFieldColorG;
    TextField _textFieldColorB;
    TextField _textFieldColorA;
    TextField _textFieldZOrder;
    TextField _textFieldDifficultyMin;
    TextField _textFieldDifficultyMax;
    TextField _textFieldGameMode;
    ComboBox _comboTriggerMode;
    ComboBox _comboPlayerCount;
    ColorShifter _colorShifter;

    /// <summary>
    /// Hides the base class constant with the row spacing this panel uses.
    /// </summary>
    new private const int LINE_H = 21;

    /// <summary>
    /// Reads the editor's flag on every access, so the panel keeps no copy of the group state of
    /// its own.
    /// </summary>
    public bool IsGroupSelected {
      get { return Editor.IsGroupSelected; }
    }

    public PanelGameObject(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height) {
      // row and col are the layout cursor in panel coordinates; each row of controls advances row
      // by LINE_H, and col returns to 8 at the start of a row.
      int row = 27;
      int col = 8;

      _textFieldPositionX = new TextField(this);
      _textFieldPositionX.Position.X = col;
      _textFieldPositionX.Position.Y = row;
      _textFieldPositionX.Label = "Pos:";
      _textFieldPositionX.LabelWidth = 55;
      _textFieldPositionX.Width = 65;
      _textFieldPositionX.Tooltip = "Position X";
      _textFieldPositionX.OnValueChanged += OnPositionXChanged;
      _textFieldPositionY = new TextField(this);
      // The second field of a pair has no label and sits at a fixed x of 83 beside the first.
      _textFieldPositionY.Position.X = 83;
      _textFieldPositionY.Position.Y = row;
      _textFieldPositionY.Width = 65;
      _textFieldPositionY.Tooltip = "Position Y";
      _textFieldPositionY.OnValueChanged += OnPositionYChanged;
      row += LINE_H;

      _textFieldScaleX = new TextField(this);
      _textFieldScaleX.Position.X = col;
      _textFieldScaleX.Position.Y = row;
      _textFieldScaleX.Label = "Scale:";
      _textFieldScaleX.LabelWidth = 55;
      _textFieldScaleX.Width = 65;
      // Scale is edited in percent: Update shows Scale*100 and the handlers divide by 100.
      _textFieldScaleX.SetLimits(-999, null, 10, 100);
      _textFieldScaleX.Tooltip = "Scale X";
      _textFieldScaleX.OnValueChanged += OnScaleXChanged;
      _textFieldScaleY = new TextField(this);
      _textFieldScaleY.Position.X = 83;
      _textFieldScaleY.Position.Y = row;
      _textFieldScaleY.Width = 65;
      _textFieldScaleY.SetLimits(-999, null, 10, 100);
      _textFieldScaleY.Tooltip = "Scale Y";
      _textFieldScaleY.OnValueChanged += OnScaleYChanged;
      // The X and Y scale fields are registered with each other through AddSharedField in both
      // directions.
      _textFieldScaleX.AddSharedField(_textFieldScaleY);
      _textFieldScaleY.AddSharedField(_textFieldScaleX);
      row += LINE_H;

      _textFieldRotation = new TextField(this);
      _textFieldRotation.Position.X = col;
      _textFieldRotation.Position.Y = row;
      _textFieldRotation.Label = "Angle:";
      _textFieldRotation.LabelWidth = 55;
      _textFieldRotation.Width = 65;
      _textFieldRotation.SetLimits(-360, 360, 0, 0);
      _textFieldRotation.Tooltip = "Rotation";
      _textFieldRotation.OnValueChanged += OnRotationChanged;
      row += LINE_H;

      _textFieldColorR = new TextField(this);
      _textFieldColorR.Position.X = col;
      _textFieldColorR.Position.Y = row;
      _textFieldColorR.Label = "RGB:";
      _textFieldColorR.LabelWidth = 55;
      _textFieldColorR.Width = 35;
      _textFieldColorR.SetLimits(0, 255);
      _textFieldColorR.Tooltip = "Color red";
      _textFieldColorR.OnValueChanged += OnColorRChanged;
      // The colour fields are packed left to right: col advances by each field's width with label
      // plus a 4 pixel gap.
      col += _textFieldColorR.WidthWithLabel + 4;
      _textFieldColorG = new TextField(this);
      _textFieldColorG.Position.X = col;
      _textFieldColorG.Position.Y = row;
      _textFieldColorG.Width = 35;
      _textFieldColorG.LabelWidth = 0;
      _textFieldColorG.SetLimits(0, 255);
      _textFieldColorG.Tooltip = "Color green";
      _textFieldColorG.OnValueChanged += OnColorGChanged;
      col += _textFieldColorG.WidthWithLabel + 4;
      _textFieldColorB = new TextField(this);
      _textFieldColorB.Position.X = col;
      _textFieldColorB.Position.Y = row;
      _textFieldColorB.Width = 35;
      _textFieldColorB.LabelWidth = 0;
      _textFieldColorB.SetLimits(0, 255);
      _textFieldColorB.Tooltip = "Color blue";
      _textFieldColorB.OnValueChanged += OnColorBChanged;
      // Each of R, G and B is registered as shared with the other two.
      _textFieldColorR.AddSharedField(_textFieldColorG);
      _textFieldColorR.AddSharedField(_textFieldColorB);
      _textFieldColorG.AddSharedField(_textFieldColorR);
      _textFieldColorG.AddSharedField(_textFieldColorB);
      _textFieldColorB.AddSharedField(_textFieldColorR);
      _textFieldColorB.AddSharedField(_textFieldColorG);
      _colorShifter = new ColorShifter(this);
      _colorShifter.Position = _textFieldColorB.Position;
      _colorShifter.Position.X += _textFieldColorB.WidthWithLabel + 2;
      _colorShifter.OnValueChanged += OnColorShifterChanged;
      row += LINE_H;
      col = 8;

      _textFieldColorA = new TextField(this);
      _textFieldColorA.Position.X = col;
      _textFieldColorA.Position.Y = row;
      _textFieldColorA.Label = "Alpha:";
      _textFieldColorA.LabelWidth = 55;
      _textFieldColorA.Width = 35;
      _textFieldColorA.SetLimits(0, 255);
      _textFieldColorA.Tooltip = "Color alpha";
      _textFieldColorA.OnValueChanged += OnColorAChanged;
      row += LINE_H;
      col = 8;

      _textFieldZOrder = new TextField(this);
      _textFieldZOrder.Position.X = col;
      _textFieldZOrder.Position.Y = row;
      _textFieldZOrder.Label = "Z-ord:";
      _textFieldZOrder.LabelWidth = 55;
      _textFieldZOrder.Width = 50;
      _textFieldZOrder.SetLimits(-100, 100, 0);
      _textFieldZOrder.Tooltip = "Z order";
      _textFieldZOrder.OnValueChanged += OnZorderChanged;
      _comboTriggerMode = new ComboBox(this);
      // The trigger-mode combo shares the z-order row, offset 110 pixels from the row start.
      _comboTriggerMode.Position.X = col + 110;
      _comboTriggerMode.Position.Y = row;
      _comboTriggerMode.Label = "TM:";
      _comboTriggerMode.LabelWidth = 30;
      _comboTriggerMode.Width = 50;
      _comboTriggerMode.Tooltip = "Trigger mode";
      _comboTriggerMode.AddItem(0, "Normal");
      _comboTriggerMode.AddItem(1, "Hidden");
      _comboTriggerMode.OnValueChanged += OnTriggerModeChanged;
      col = 8; row += LINE_H;

      _textFieldDifficultyMin = new TextField(this);
      _textFieldDifficultyMin.Position.X = col;
      _textFieldDifficultyMin.Position.Y = row;
      _textFieldDifficultyMin.Label = "Diff:";
      _textFieldDifficultyMin.LabelWidth = 55;
      _textFieldDifficultyMin.Width = 50;
      _textFieldDifficultyMin.SetLimits(0, 999, 0);
      _textFieldDifficultyMin.Tooltip = "Difficulty (min)";
      _textFieldDifficultyMin.OnValueChanged += OnDifficultyChanged;
      col += (_textFieldDifficultyMin.WidthWithLabel + 4);
      _textFieldDifficultyMax = new TextField(this);
      _textFieldDifficultyMax.Position.X = col;
      _textFieldDifficultyMax.Position.Y = row;
      _textFieldDifficultyMax.LabelWidth = 0;
      _textFieldDifficultyMax.Width = 50;
      _textFieldDifficultyMax.SetLimits(0, 999, 0);
      _textFieldDifficultyMax.Tooltip = "Difficulty (max)";
      // Both difficulty fields use one handler, which rereads both values whichever one changed.
      _textFieldDifficultyMax.OnValueChanged += OnDifficultyChanged;
      col = 8; row += LINE_H;

      _textFieldGameMode = new TextField(this);
      _textFieldGameMode.Position.X = col;
      _textFieldGameMode.Position.Y = row;
      // This field holds text: a comma-separated list of game-mode numbers, or nothing.
      _textFieldGameMode.VariableType = VariableTypeEnum.String;
      _textFieldGameMode.Label = "GM:";
      _textFieldGameMode.LabelWidth = 55;
      _textFieldGameMode.Width = 134;
      _textFieldGameMode.SetLimits(0, 999, 0);
      _textFieldGameMode.Tooltip = "Game mode (list or empty)";
      _textFieldGameMode.OnValueChanged += OnGameModeChanged;

      col = 8; row += LINE_H;
      _comboPlayerCount = new ComboBox(this);
      _comboPlayerCount.Position.X = col;
      _comboPlayerCount.Position.Y = row;
      _comboPlayerCount.Label = "Playrs:";
      _comboPlayerCount.LabelWidth = 55;
      _comboPlayerCount.Width = 50;
      _comboPlayerCount.Tooltip = "For which player count is object active";
      _comboPlayerCount.AddItem(0, "Both");
      _comboPlayerCount.AddItem(1, "One");
      _comboPlayerCount.AddItem(2, "Two");
      _comboPlayerCount.OnValueChanged += OnPlayerCountChanged;
    }

    /// <summary>
    /// Handlers receive the field and a delta; for scale the absolute field value is used and the
    /// delta is ignored.
    /// </summary>
    void OnScaleXChanged(TextField field, float delta) {
      // The field value is a percentage, so 150 becomes scale 1.5, and the other axis keeps its
      // current scale.
      Editor.CurrentObject.SetScale(field.GetFloatValue() / 100, Editor.CurrentObject.Scale.Y);
    }

    void OnScaleYChanged(TextField field, float delta) {
      Editor.CurrentObject.SetScale(Editor.CurrentObject.Scale.X, field.GetFloatValue() / 100);
    }

    void OnPositionXChanged(TextField field, float delta) {
      // Position goes through Editor.MoveObject rather than a direct setter, and the other
      // coordinate is kept.
      Editor.MoveObject(Editor.CurrentObject, new Vector2(field.GetFloatValue(), Editor.CurrentObject.Position.Y));
    }

    void OnPositionYChanged(TextField field, float delta) {
      Editor.MoveObject(Editor.CurrentObject, new Vector2(Editor.CurrentObject.Position.X, field.GetFloatValue()));
    }

    void OnRotationChanged(TextField field, float delta) {
      // The field is in degrees; the object stores radians.
      Editor.CurrentObject.SetRotation(Utils.DegToRad(field.GetFloatValue()));
    }

    void OnZorderChanged(TextField field, float delta) {
      // The value is truncated to int and clamped to ±1000 here, apart from the field's own
      // limits; in a group every child gets the parent's clamped value.
      Editor.CurrentObject.ZOrder = (int)field.GetFloatValue();
      if (Editor.CurrentObject.ZOrder > 1000) Editor.CurrentObject.ZOrder = 1000;
      else if (Editor.CurrentObject.ZOrder < -1000) Editor.CurrentObject.ZOrder = -1000;

      if (IsGroupSelected) {
        foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
          obj.ZOrder = Editor.CurrentObject.ZOrder;
        }
      }
    }

    void OnTriggerModeChanged(ComboBox combo) {
      // Combo item values 0 and 1 are cast straight to TriggerPointModeEnum.
      Editor.CurrentObject.TriggerPointMode = (TriggerPointModeEnum)combo.GetIntValue();
      if (IsGroupSelected) {
        foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
          obj.TriggerPointMode = Editor.CurrentObject.TriggerPointMode;
        }
      }
    }

    void OnDifficultyChanged(TextField field, float delta) {
      // From and To are both written from their fields and copied to group children, so editing
      // either one keeps the pair in step.
      Editor.CurrentObject.DifficultyRange.From = (int)_textFieldDifficultyMin.GetFloatValue();
      if (IsGroupSelected) {
        foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
          obj.DifficultyRange.From = Editor.CurrentObject.DifficultyRange.From;
        }
      }
      Editor.CurrentObject.DifficultyRange.To = (int)_textFieldDifficultyMax.GetFloatValue();
      if (IsGroupSelected) {
        foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
          obj.DifficultyRange.To = Editor.CurrentObject.DifficultyRange.To;
        }
      }
    }

    void OnGameModeChanged(TextField field, float delta) {
      // An empty string sets the list to null on the object and its children. Otherwise the text
      // must parse as integers, with the bounds 0 and 99 passed to TryGetIntArray, and on failure
      // nothing changes.
      if (_textFieldGameMode.ValueString.Length > 0) {
        int[] list; if (!Utils.TryGetIntArray(_textFieldGameMode.ValueString, 0, 99, out list) || list == null) return;
        Editor.CurrentObject.GameModeList = new List<int>(list);
        if (IsGroupSelected) {
          foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
            // Each child receives its own List copy, so a later edit to one object's list does not
            // affect another.
            obj.GameModeList = new List<int>(list);
          }
        }
      } else {
        Editor.CurrentObject.GameModeList = null;
        if (IsGroupSelected) {
          foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
            obj.GameModeList = null;
          }
        }
      }
    }

    void OnPlayerCountChanged(ComboBox combo) {
      // The combo's item value is stored as is: 0 Both, 1 One, 2 Two.
      Editor.CurrentObject.ForPlayerCount = combo.GetIntValue();
      if (IsGroupSelected) {
        foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
          obj.ForPlayerCount = Editor.CurrentObject.ForPlayerCount;
        }
      }
    }

    void OnColorRChanged(TextField field, float delta) {
      // A zero delta means a typed value: the channel is set absolutely, clamped to 0–255, and
      // children copy the parent's resulting channel. A nonzero delta is a step change applied to
      // each object through ChangeColor, so children keep their own offsets; e.g. parent R 100 and
      // child R 40 with delta +10 end at 110 and 50.
      if (delta == 0) {
        Editor.CurrentObject.SetColor((byte)MathHelper.Clamp(field.GetFloatValue(), 0, 255));
        if (IsGroupSelected) {
          foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
            obj.SetColor(Editor.CurrentObject.Color.R);
          }
        }
      } else {
        Editor.CurrentObject.ChangeColor((int)delta);
        if (IsGroupSelected) {
          foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
            obj.ChangeColor((int)delta);
          }
        }
      }
    }

    void OnColorGChanged(TextField field, float delta) {
      if (delta == 0) {
        // SetColor takes channels in R, G, B, A order; null is passed for the channels before the
        // one being set.
        Editor.CurrentObject.SetColor(null, (byte)MathHelper.Clamp(field.GetFloatValue(), 0, 255));
        if (IsGroupSelected) {
          foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
            obj.SetColor(null, Editor.CurrentObject.Color.G);
          }
        }
      } else {
        Editor.CurrentObject.ChangeColor(0, (int)delta);
        if (IsGroupSelected) {
          foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
            obj.ChangeColor(0, (int)delta);
          }
        }
      }
    }

    void OnColorBChanged(TextField field, float delta) {
      if (delta == 0) {
        Editor.CurrentObject.SetColor(null, null, (byte)MathHelper.Clamp(field.GetFloatValue(), 0, 255));
        if (IsGroupSelected) {
          foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
            obj.SetColor(null, null, Editor.CurrentObject.Color.B);
          }
        }
      } else {
        Editor.CurrentObject.ChangeColor(0, 0, (int)delta);
        if (IsGroupSelected) {
          foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
            obj.ChangeColor(0, 0, (int)delta);
          }
        }
      }
    }

    void OnColorAChanged(TextField field, float delta) {
      if (delta == 0) {
        // Alpha follows the same absolute-or-delta rule as R, G and B, passing null for the three
        // colour channels.
        Editor.CurrentObject.SetColor(null, null, null, (byte)MathHelper.Clamp(field.GetFloatValue(), 0, 255));
        if (IsGroupSelected) {
          foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
            obj.SetColor(null, null, null, Editor.CurrentObject.Color.A);
          }
        }
      } else {
        Editor.CurrentObject.ChangeColor(0, 0, 0, (int)delta);
        if (IsGroupSelected) {
          foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
            obj.ChangeColor(0, 0, 0, (int)delta);
          }
        }
      }
    }

    void OnColorShifterChanged(ColorShifter shifter) {
      if (Editor.CurrentObject != null) {
        // RGB comes from the shifter while each object keeps its own alpha; unlike the other
        // handlers, this one checks for a missing current object first.
        Editor.CurrentObject.SetColor(shifter.Value, Editor.CurrentObject.Color.A);
        if (Editor.IsGroupSelected) {
          foreach (var obj in Editor.CurrentObject.ChildObjectListFront) {
            obj.SetColor(shifter.Value, obj.Color.A);
          }
        }
      }
    }

    public override void Update(float elapsedTime) {
      if (!IsEnabled || IsOff) return;
      // The background colour tells a group selection apart from a single-object selection.
      if (IsGroupSelected) {
        BackgroundColor = new Color(10, 40, 80, 230);
      } else {
        BackgroundColor = new Color(60, 10, 80, 230);
      }
      // The base update runs before the minimized check, so a minimized panel still runs base
      // logic but skips the field refresh.
      base.Update(elapsedTime);
      if (IsMinimized) return;
      if (Editor.CurrentObject != null) {
        GameObject obj = Editor.CurrentObject;
        // A field with focus is skipped so the object's value does not overwrite what the user is
        // typing.
        if (!_textFieldPositionX.HasFocus) _textFieldPositionX.UpdateValue(obj.Position.X);
        if (!_textFieldPositionY.HasFocus) _textFieldPositionY.UpdateValue(obj.Position.Y);
        if (!_textFieldScaleX.HasFocus) _textFieldScaleX.UpdateValue(obj.Scale.X * 100);
        if (!_textFieldScaleY.HasFocus) _textFieldScaleY.UpdateValue(obj.Scale.Y * 100);
        // Rotation is shown in degrees, converted back from the object's radians.
        if (!_textFieldRotation.HasFocus) _textFieldRotation.UpdateValue(Utils.RadToDeg(obj.Rotation));
        if (!_textFieldColorR.HasFocus) _textFieldColorR.UpdateValue(obj.Color.R);
        if (!_textFieldColorG.HasFocus) _textFieldColorG.UpdateValue(obj.Color.G);
        if (!_textFieldColorB.HasFocus) _textFieldColorB.UpdateValue(obj.Color.B);
        if (!_textFieldColorA.HasFocus) _textFieldColorA.UpdateValue(obj.Color.A);
        // The shifter and both combo boxes have no focus check and are reset from the object every
        // frame.
        _colorShifter.Value = obj.Color;
        if (!_textFieldZOrder.HasFocus) _textFieldZOrder.UpdateValue(obj.ZOrder);
        _comboTriggerMode.ChooseIntValue((int)obj.TriggerPointMode);
        if (!_textFieldDifficultyMin.HasFocus) _textFieldDifficultyMin.UpdateValue(obj.DifficultyRange.From);
        if (!_textFieldDifficultyMax.HasFocus) _textFieldDifficultyMax.UpdateValue(obj.DifficultyRange.To);
        string str = "";
        // Game modes are joined with commas, so [1, 4] becomes "1,4"; a null or empty list yields
        // an empty field.
        if (!_textFieldGameMode.HasFocus) {
          if (!Utils.IsNullOrEmpty(obj.GameModeList)) {
            for (int i = 0; i < obj.GameModeList.Count; i++) {
              if (i > 0) str += ",";
              str += obj.GameModeList[i];
            }
          }
          _textFieldGameMode.SetStringValue(str);
        }
        _comboPlayerCount.ChooseIntValue(obj.ForPlayerCount);

        // The panel title shows the object's Id and is cleared when nothing is selected.
        if (obj != null) TitleText = obj.Id;
      } else {
        TitleText = "";
      }
    }

    public override void Draw() {
      // Hidden or disabled panels draw nothing.
      if (!IsEnabled || IsOff) return;
      base.Draw();
    }
  }
}
