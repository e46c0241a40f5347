/*
 * An editor input field that edits a string, int or float value by typing, by +/- and page keys,
 * by the mouse wheel and by double clicks, and that can bind its value to a behavior event. Each
 * frame Update works out hover and focus from the cursor and then calls ParseInput, which changes
 * the value and raises OnValueChanged through OnFieldSet, OnFieldIncrease or OnFieldEnter. The
 * value is held twice: FloatValue stores the number and ValueString holds the text being edited;
 * SetValue writes the text as the number times ValueRoundFactor, and text parsing divides by it.
 * Shared fields take the same set value when Control is held and the same step when Alt is held.
 * Draw renders the frame, the label, the value in a state color and a blinking cursor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SyreVel.Script;
using System;
using System.Collections.Generic;

namespace SyreVel.Editor
{

	public class TextField : FieldComponent
	{
		/// <summary>
		/// String allows letters and punctuation and turns off +/-/wheel stepping; Float allows one
		/// decimal point; OnFieldClear resets an unbound field to String.
		/// </summary>
		public VariableTypeEnum VariableType;
		public string? ValueString { get; protected set; }
		public float FloatValue { get; protected set; }

		/// <summary>
		/// Optional hard limits: GetFloatValue clamps to them, IncreaseValue clamps the stepped
		/// result, Enter snaps the value into range, and Draw paints an out-of-range value red.
		/// </summary>
		public float? MinValue;
		public float? MaxValue;

		/// <summary>
		/// Optional preferred endpoints that Home, End and the double-click reset use ahead of
		/// MinValue/MaxValue.
		/// </summary>
		public float? DefaultValueMin;
		public float? DefaultValueMax;

		/// <summary>
		/// When set, a double click writes this text instead of cycling through the numeric
		/// defaults.
		/// </summary>
		public string? DefaultTextValue;

		/// <summary>
		/// Plain keys and the wheel use the small step, Shift the medium one and Control the big
		/// one, with Shift taking precedence; PageUp/PageDown use medium, or big with Control.
		/// </summary>
		public float ValueStepSmall = 1f;
		public float ValueStepMedium = 10f;
		public float ValueStepBig = 50f;
		/// <summary>
		/// Example: with a factor of 100, SetValue(0.25) shows "25", and typing "50" stores 0.5.
		/// </summary>
		public float ValueRoundFactor = 1f; // result value is divided by this

		/// <summary>
		/// Created by the first AddSharedField call.
		/// </summary>
		private List<TextField>? _shareFieldList;

		/// <summary>
		/// Set by SetFocus and cleared at the end of every Update, so the frame that gave focus
		/// skips ParseInput.
		/// </summary>
		private bool _ignoreFirstInput; // first mouse input to switch off "clearValueOnInput" field start
		/// <summary>
		/// Set only when focus arrives with bIgnoreFirstInput, and cleared by the first key press
		/// whether or not that key cleared the text.
		/// </summary>
		private bool _clearValueOnInput; // set text to be empty after mouse input
		private float _cursorTimer;
		/// <summary>
		/// Kept within 0..ValueString.Length; ParseInput pulls it back when the text has shrunk.
		/// </summary>
		private int _cursorPos; // pos after char

		/// <summary>
		/// Stays false after a double click that applied DefaultTextValue, which blocks the
		/// click-to-focus on the following release; every left release while hovered resets it to
		/// true.
		/// </summary>
		private bool _bCanClickSetFocus = true;

		public event OnValueChangedHandler? OnValueChanged;
		public event OnMousePressedHandler? OnMousePressed;
		public event OnMouseOverHandler? OnMouseOver;

		/// <summary>
		/// A label on the left adds LabelWidth; a label on top sits above the box and adds nothing.
		/// </summary>
		public int WidthWithLabel => LabelPosition == LabelPosition.Left ? Width + LabelWidth : Width;

		public TextField(Panel panel)
			: base(panel)
		{
			LabelColor = Color.White;
			LabelWidth = 50;
			Width = 50;
			Height = 17;
			LabelHeight = 16;
			Label = "";
			ValueString = "";
			IsFocusable = true;
		}

		/// <summary>
		/// GetFormattedValue is read before base.SetFocus; once HasFocus is true it returns
		/// ValueString itself, so this is where the rounded Int or formatted Float text becomes the
		/// editable text. The cursor starts at its end.
		/// </summary>
		public override void SetFocus(bool bIgnoreFirstInput)
		{
			ValueString = GetFormattedValue();
			base.SetFocus(bIgnoreFirstInput);
			_cursorPos = ValueString.Length;
			_ignoreFirstInput = bIgnoreFirstInput;
			if (_ignoreFirstInput)
				_clearValueOnInput = true;
		}

		public override void CancelFocus()
		{
			// Leaving focus with empty text unbinds the field through OnFieldClear.
			if (ValueString!.Length == 0)
				OnFieldClear();
		}

		public void SetLimits(float? min, float? max, float? defaultValueMin = null, float? defaultValueMax = null)
		{
			// A null min or max leaves that side unbounded; the defaults go back to null unless
			// they are passed.
			MinValue = min;
			MaxValue = max;
			DefaultValueMin = defaultValueMin;
			DefaultValueMax = defaultValueMax;
		}

		public void SetSteps(float smallStep, float mediumStep, float bigStep)
		{
			ValueStepSmall = smallStep;
			ValueStepMedium = mediumStep;
			ValueStepBig = bigStep;
		}

		/// <summary>
		/// The link runs one way: the added field follows this one, not the reverse.
		/// </summary>
		public void AddSharedField(TextField textField)
		{
			_shareFieldList ??= new List<TextField>();
			_shareFieldList.Add(textField);
		}

		/// <summary>
		/// Runs once per frame from Update. The first block needs only hover and handles stepping,
		/// Home/End jumps and clicks for non-string fields; the second block needs focus and edits
		/// the text.
		/// </summary>
		private void ParseInput()
		{
			float delta = 0;
			if (IsSelected && VariableType != VariableTypeEnum.String)
        {
				// +/- increse/descrese
				if (GameInput.SystemKeyPressed(Keys.OemPlus) || GameInput.SystemKeyPressed(Keys.Add))
        {
					if (GameInput.ShiftDown)
						delta = ValueStepMedium;
					else
						delta = GameInput.ControlDown ? ValueStepBig : ValueStepSmall;
				}
				else if (Editor.KeyPressed(Keys.OemMinus) || Editor.KeyPressed(Keys.Subtract))
				{
					if (GameInput.ShiftDown)
						delta = -ValueStepMedium;
					else
						delta = -(GameInput.ControlDown ? ValueStepBig : ValueStepSmall);
				}
				else if (GameInput.SystemKeyPressed(Keys.PageUp))
				{
					delta = GameInput.ControlDown ? ValueStepBig : ValueStepMedium;
				}
				else if (GameInput.SystemKeyPressed(Keys.PageDown))
				{
					delta = -(GameInput.ControlDown ? ValueStepBig : ValueStepMedium);
				}
				else if (GameInput.SystemKeyPressed(Keys.Home))
				{
					// Home jumps to DefaultValueMin, or else to MinValue; with neither set it does
					// nothing.
					if (DefaultValueMin != null)
						SetValue(DefaultValueMin!.Value);
					else if (MinValue != null)
						SetValue(MinValue!.Value);
				}
				else if (GameInput.SystemKeyPressed(Keys.End))
				{
					if (DefaultValueMax != null)
						SetValue(DefaultValueMax!.Value);
					else if (MaxValue != null)
						SetValue(MaxValue!.Value);
				}
				// mouse wheel up/down
				else if (GameInput.GetMouseWheelDelta() > 0)
				{
					if (GameInput.ShiftDown)
						delta = ValueStepMedium;
					else
						delta = GameInput.ControlDown ? ValueStepBig : ValueStepSmall;
				}
				else if (GameInput.GetMouseWheelDelta() < 0)
				{
					if (GameInput.ShiftDown)
						delta = -ValueStepMedium;
					else
						delta = -(GameInput.ControlDown ? ValueStepBig : ValueStepSmall);
				}
				// mouse double click -> limit max/min/default or set OnMousePressed event callback
				if (GameInput.MousePressed(GameInput.MouseButton.Left))
        {
					// A double click drops focus and cycles the value: below DefaultValueMax it
					// goes there; otherwise above DefaultValueMin it goes there; otherwise at or
					// above MaxValue it wraps to MinValue; otherwise it goes to MaxValue. Example:
					// with defaults 0..1, 0.5 becomes 1, and the next double click turns 1 into 0.
					if (GameInput.DoubleClick)
          {
						Editor.SetFocusComponent(null);
						_bCanClickSetFocus = false;
						if (DefaultTextValue != null)
            {
							SetStringValue(DefaultTextValue);
						}
						else
            {
							// reset text field
							_bCanClickSetFocus = true;
							if (DefaultValueMax != null && GetFloatValue() < DefaultValueMax)
								SetValue(DefaultValueMax.Value);
							else if (DefaultValueMin != null && GetFloatValue() > DefaultValueMin)
								SetValue(DefaultValueMin!.Value);
							else if (MaxValue != null && GetFloatValue() >= MaxValue && MinValue != null)
								SetValue(MinValue!.Value);
							else if (MaxValue != null)
								SetValue(MaxValue.Value);
						}
					}
					else
						OnMousePressed?.Invoke(this, GameInput.MouseButton.Left);
				}

				// increase/descrease delta
				if (delta != 0)
        {
					// IncreaseValue clamps the result and raises OnValueChanged with the step;
					// focus is dropped afterwards.
					IncreaseValue(delta);
					Editor.SetFocusComponent(null);
				}
			}

			// workaround, in the rare case of text modifications outside the object (f.e. in same frame as instant copy/paste)
			if (_cursorPos > ValueString!.Length)
				_cursorPos = ValueString.Length;
			if (HasFocus)
			{
				string? addC = null;
				// While Control is held no text is edited this frame.
				if (GameInput.ControlDown)
					return;
				// Escape or any function key ends focus and skips the rest of this frame's text
				// handling, including Enter.
				if (GameInput.SystemKeyPressed(Keys.Escape) ||
					GameInput.SystemKeyPressed(Keys.F1) ||
					GameInput.SystemKeyPressed(Keys.F2) ||
					GameInput.SystemKeyPressed(Keys.F3) ||
					GameInput.SystemKeyPressed(Keys.F4) ||
					GameInput.SystemKeyPressed(Keys.F5) ||
					GameInput.SystemKeyPressed(Keys.F6) ||
					GameInput.SystemKeyPressed(Keys.F7) ||
					GameInput.SystemKeyPressed(Keys.F8) ||
					GameInput.SystemKeyPressed(Keys.F9) ||
					GameInput.SystemKeyPressed(Keys.F10) ||
					GameInput.SystemKeyPressed(Keys.F11) ||
					GameInput.SystemKeyPressed(Keys.F12))
				{
					Editor.SetFocusComponent(null);
					return;
				}
				// The first key after click-focus replaces the whole text, except navigation keys,
				// Backspace, Enter and Shift/Alt, which keep it.
				if (_clearValueOnInput && GameInput.SystemGetPressedKey(true) != 0)
        {
					// clear value on first keyDown event
					if (!GameInput.SystemKeyPressed(Keys.Left) &&
						!GameInput.SystemKeyPressed(Keys.Right) &&
						!GameInput.SystemKeyPressed(Keys.Up) &&
						!GameInput.SystemKeyPressed(Keys.Down) &&
						!GameInput.SystemKeyPressed(Keys.Back) &&
						!GameInput.SystemKeyPressed(Keys.Home) &&
						!GameInput.SystemKeyPressed(Keys.End) &&
						!GameInput.SystemKeyPressed(Keys.Enter) &&
						!GameInput.SystemKeyPressed(Keys.LeftShift) &&
						!GameInput.SystemKeyPressed(Keys.RightShift) &&
						!GameInput.SystemKeyPressed(Keys.LeftAlt) &&
						!GameInput.SystemKeyPressed(Keys.RightAlt))
          {
						SetStringValue("", false);
						_cursorPos = 0;
					}
					_clearValueOnInput = false;
				}
				
				// standart keys
				for (var i = 0; i < 10; i++)
        {
					// Top-row and numpad digits are accepted for every type; if several are
					// pressed, the highest digit wins.
					if (GameInput.SystemKeyPressed(Keys.NumPad0 + i) || GameInput.SystemKeyPressed(Keys.D0 + i))
						addC = i.ToString();
				}
				if (VariableType == VariableTypeEnum.String)
        {
					// Letters follow Shift for case; the Keys enum names give the uppercase
					// letter.
					for (var key = Keys.A; key <= Keys.Z; key++)
						if (GameInput.SystemKeyPressed(key))
        {
							if (GameInput.ShiftDown)
								addC = key.ToString();
							else
								addC = key.ToString().ToLower();
						}
					if (GameInput.SystemKeyPressed(Keys.Multiply))
						addC = "*";
					else if (GameInput.SystemKeyPressed(Keys.OemComma))
						addC = ",";
					else if (GameInput.SystemKeyPressed(Keys.Decimal) || GameInput.SystemKeyPressed(Keys.OemPeriod))
						addC = ".";
				}
				// float
				if (GameInput.SystemKeyPressed(Keys.Decimal) || GameInput.SystemKeyPressed(Keys.OemComma) || GameInput.SystemKeyPressed(Keys.OemPeriod))
        {
					// For Int fields the decimal key adds nothing; a String field keeps the '.' or
					// ',' chosen above because this inner test fails.
					if (VariableType == VariableTypeEnum.Float && !ValueString!.Contains("."))
						addC = ".";
				}
				// negative value (not for strings)
				else if (GameInput.SystemKeyPressed(Keys.OemMinus) || GameInput.SystemKeyPressed(Keys.Subtract))
        {
					// Strings may take any number of '-', numbers only one, at any cursor
					// position; Shift gives '_' instead.
					if (VariableType == VariableTypeEnum.String || !ValueString!.Contains("-"))
          {
						if (GameInput.ShiftDown)
							addC = "_"; // allow single minus
						else
							addC = "-";
					}
				}
				if (addC != null)
        {
					// set chars
					if (_cursorPos < ValueString!.Length)
						ValueString = ValueString.Insert(_cursorPos, addC);
					else
						ValueString += addC;
					_cursorPos++;
					// While focused, OnFieldSet reparses the whole text into FloatValue and raises
					// OnValueChanged with 0.
					OnFieldSet();
				}
				if (GameInput.SystemKeyPressed(Keys.Back))
        {
					if (_cursorPos > 0) // remove char
          {
						ValueString = ValueString!.Remove(_cursorPos - 1, 1);
						_cursorPos--;
						OnFieldSet();
					}
				}
				else if (GameInput.SystemKeyPressed(Keys.Delete))
        {
					if (_cursorPos < ValueString!.Length)
          {
						ValueString = ValueString!.Remove(_cursorPos, 1);
						OnFieldSet();
					}
				}
				else if (GameInput.SystemKeyPressed(Keys.Left))
        {
					if (_cursorPos > 0)
						_cursorPos--;
				}
				else if (GameInput.SystemKeyPressed(Keys.Right) && _cursorPos < ValueString!.Length)
        {
					_cursorPos++;
				}

				// Home and End return early, so Enter pressed in the same frame is not handled.
				if (GameInput.SystemKeyPressed(Keys.Home))
        {
					_cursorPos = 0;
					return;
				}
				if (GameInput.SystemKeyPressed(Keys.End))
        {
					_cursorPos = ValueString!.Length;
					return;
				}
				// Enter - Set
				if (GameInput.SystemKeyPressed(Keys.Enter))
        {
					// Enter commits through OnFieldEnter, which clamps to the range and runs
					// zero-time events, before focus is dropped.
					OnFieldEnter();
					Editor.SetFocusComponent(null);
				}
			}
		}


		#region Value

		public void UpdateValue(float value)
		{
			// Refreshes from outside data without raising events, and leaves alone any text the
			// user is typing.
			if (!HasFocus)
				SetValue(value, false);
		}

		public void SetValue(float value, bool bCallEvents = true)
		{
			FloatValue = value;
			// Callers pass the stored value; the text holds it times ValueRoundFactor, which
			// SetStringValue and OnFieldSet divide back out.
			ValueString = (value * ValueRoundFactor).ToString(Utils.FloatFI);
			if (bCallEvents)
			{
				OnFieldSet();
				// Shared fields are set without events, so their own shared lists are not
				// followed; each then raises its own OnFieldSet.
				if (GameInput.ControlDown && _shareFieldList != null)
				{
					foreach (var sf in _shareFieldList)
					{
						sf.SetValue(value, false);
						sf.OnFieldSet();
					}
				}
			}
		}

		public void SetStringValue(string? value, bool bCallEvents = true)
		{
			ValueString = value;
			// The text is kept as given; the number is parsed by Utils.StringToFloat with 0 passed
			// as its default and then divided by the factor. Example: factor 10 and "35" store
			// 3.5.
			FloatValue = Utils.StringToFloat(ValueString, 0) / ValueRoundFactor;
			if (bCallEvents)
				OnFieldSet();
		}

		public void ClearValue()
		{
			OnFieldClear();
		}

		/// <summary>
		/// Return Min/Max Float Value
		/// </summary>
		public float GetFloatValue(float defaultValue = 0f, bool bClamp = true)
		{
			// Only the returned copy is clamped; FloatValue itself can stay out of range, which
			// Draw shows in red.
			var v = FloatValue;
			if (bClamp)
			{
				if (MinValue != null && v < MinValue)
					v = (float) MinValue;
				else if (MaxValue != null && v > MaxValue)
					v = (float) MaxValue;
			}
			return v;
		}

		public void IncreaseValue(float delta, bool bCallEvents = true)
		{
			// Steps from the clamped value and then clamps the result. The reported step is the
			// requested delta even when the clamp absorbed it. Example: range 0..10, value 12,
			// delta +1 gives cv 10 and cv2 11; FloatValue becomes 10 and OnFieldIncrease receives
			// 1.
			float cv = GetFloatValue(); // may be default value
			float cv2 = cv + delta;
			FloatValue = Utils.Clamp(cv2, MinValue ?? cv2, MaxValue ?? cv2);
			ValueString = FloatValue.ToString(Utils.FloatFI);
			if (bCallEvents)
			{
				OnFieldIncrease(cv2 - cv);
				// increase shared fields
				if (GameInput.AltDown && !Utils.IsNullOrEmpty(_shareFieldList))
        {
					// Each shared field steps by the same delta from its own value, without
					// following its own shared list.
					foreach (var sf in _shareFieldList!)
          {
						float sv = sf.GetFloatValue(); // may be default value // value before
						float sv2 = sv + delta;
						sf.IncreaseValue(delta, false);
						sf.OnFieldIncrease(sv2 - sv);
					}
				}
			}
		}

		#endregion

		#region Events

		private void OnFieldSet()
		{
			// The text is reparsed only while focused, because SetValue has already set FloatValue
			// from a number.
			if (HasFocus)
				FloatValue = Utils.StringToFloat(ValueString, 0) / ValueRoundFactor;
			// On a node binding, the first call creates the event; each call then writes the
			// clamped value, truncated to int, into the event.
			var bhdata = GetBindedBehaviorEvent();
			if (bhdata != null)
				bhdata.ValueInt = (int) GetFloatValue();
			OnValueChanged?.Invoke(this, 0);
		}

		public void OnFieldClear()
		{
			// An event binding (exact BehaviorEvent type) is removed from its node's list; any
			// binding then turns the field back into a String field and is dropped.
			if (BindedData != null)
			{
				// remove bhData
				if (BindedData.GetType() == typeof(BehaviorEvent))
        {
					var bhData = (BehaviorEvent) BindedData;
					bhData.EventNode!.EventList.Remove(bhData);
				}
				VariableType = VariableTypeEnum.String;
				BindedData = null;
			}
		}

		public void OnFieldEnter()
		{
			// Because OnFieldClear runs first, an emptied field creates no event below. The text
			// is then reparsed without events and snapped into range, and OnValueChanged fires
			// once.
			if (ValueString!.Length == 0)
				OnFieldClear();
			SetStringValue(ValueString, false);
			CheckValueRange(); // update

			// execute zero events immediately
			var bhData = GetBindedBehaviorEvent();
			if (bhData != null)
      {
				// An event whose Time is zero or less runs its object's zero events right away.
				if (bhData.Time <= 0)
          bhData.MyObject.DoZeroEvents();
      }
			
			OnValueChanged?.Invoke(this, 0);
		}

		public void OnFieldIncrease(float delta)
		{
			if (BindedData != null)
      {
				var bhData = GetBindedBehaviorEvent();
				if (bhData != null)
					bhData.ValueInt = (int) GetFloatValue();
			}
			// Listeners get the step size here, where OnFieldSet and OnFieldEnter pass 0.
			OnValueChanged?.Invoke(this, delta);
		}

		#endregion


		// return event and update shared data if value isn't null
		private BehaviorEvent? GetBindedBehaviorEvent()
		{
			BehaviorEvent bhData;
			// On first use a node binding is replaced by an event added to that node, named from
			// Label split on '/': three parts fill all three names; otherwise null is passed
			// first, followed by the first two parts. Example: "a/b/c" adds ("a", "b", "c",
			// value). Later calls cast the stored event directly.
			if (BindedData != null && BindedData.GetType() == typeof(BehaviorEventNode))
			{
				var node = (BehaviorEventNode) BindedData;
				string[] split = Label!.Split('/');
				if (split.Length == 3)
					bhData = node.AddEvent(split[0], split[1], split[2], (int) GetFloatValue());
				else
					bhData = node.AddEvent(null, split[0], split[1], (int) GetFloatValue());
				BindedData = bhData;
				bhData.SetObject(Editor.CurrentObject);
			}
			else
				bhData = (BehaviorEvent) BindedData!;

			return bhData;
		}

		private void CheckValueRange()
		{
			bool changed = false;
			// Compares the unclamped value; for example, min 0 and a typed "-3" resets to 0 and
			// moves the cursor to the end of the new text.
			if (MinValue != null && GetFloatValue(0, false) < MinValue)
			{
				SetValue(MinValue.Value, false);
				changed = true;
			}
			if (MaxValue != null && GetFloatValue(0, false) > MaxValue)
			{
				SetValue(MaxValue.Value, false);
				changed = true;
			}
			if (changed)
			{
				_cursorPos = ValueString!.Length;
				OnValueChanged?.Invoke(this, 0);
			}
		}

		public override void Update(float elapsedTime)
		{
			if (!IsVisible)
				return;
			base.Update(elapsedTime);

			// Hover is tracked only while no other component holds the selection and this field's
			// panel is selected; the value box lies right of the label or below it.
			if (Editor.SelectedComponent == null || Editor.SelectedComponent == this)
      {
				if (Editor.SelectedPanel == Panel)
        {
					bool wasSelected = IsSelected;
					if (LabelPosition == LabelPosition.Left)
						IsSelected = Editor.Cursor.IsInRect(ScreenX + LabelWidth, ScreenY, Width, Height);
					else
						IsSelected = Editor.Cursor.IsInRect(ScreenX, ScreenY + LabelHeight, Width, Height);
					if (IsSelected)
          {
						Editor.SelectedDragAction = DragAction.OnPanelComponent;
						Editor.SelectedComponent = this;
						Editor.SelectedPanel = Panel;
						Editor.Cursor.Text = Tooltip ?? "Change value " + GetFormattedValue();
						// drag component
						if (GameInput.MousePressed(GameInput.MouseButton.Left))
            {
							Editor.DragAction = DragAction.OnPanelComponent;
							Editor.DragCenter = Editor.Cursor.Position;
						}
						// drop focus
						if (GameInput.MouseReleased(GameInput.MouseButton.Left))
            {
							// A release without dragging focuses the field and skips its input for
							// that frame; a release after dragging drops focus.
							if (!IsMoved && _bCanClickSetFocus)
            {
								SetFocus(true);
								GameInput.CancelMousePressed();
							}
							else // released from dragging
								Editor.SetFocusComponent(null);
							_bCanClickSetFocus = true;
						}
						// mouse over callback
						if (!wasSelected)
							OnMouseOver?.Invoke(this);
						// reset value (if not changing value via keyboard "backspace/del")
						if (!HasFocus && Editor.KeyPressed(Keys.Delete))
            {
							ValueString = "";
							OnFieldEnter();
						}
					}
				}
			}

			if (HasFocus && GameInput.MouseReleased(GameInput.MouseButton.Left))
				Editor.SetFocusComponent(null);
			// remove focus (INPUT can exit focus first)
			if (HasFocus && GameInput.MousePressed(GameInput.MouseButton.Right))
      {
				Editor.SetFocusComponent(null);
				GameInput.CancelMousePressed();
			}
      if (!_ignoreFirstInput)
				ParseInput();
			_ignoreFirstInput = false;
		}

		private void DrawFrame()
		{
			Vector2 p1 = Panel.Position + Position;
			if (LabelPosition == LabelPosition.Left)
				p1.X += LabelWidth;
			else
				p1.Y += LabelHeight + 1;

			// outer
			Editor.LineBatch.DrawRect(p1, Width, Height, FrameColor, RectangleFrameType.Lowered);

			// inner
			Vector2 p2 = new(p1.X + Width - 1, p1.Y + Height - 1);
			// The inner fill is brighter while the field is focused.
			if (HasFocus)
				Editor.TriangleBatch.DrawRect(p1 + Vector2.One, p2, FrameColor * 0.6f);
			else
				Editor.TriangleBatch.DrawRect(p1 + Vector2.One, p2, FrameColor * 0.2f);
			Editor.TriangleBatch.End();
		}

		private void DrawCursor()
		{
			// The blink phase advances with frame time; the alpha of 155 + 100·sin swings between
			// 55 and 255.
			_cursorTimer += GameCore.FrameTime * 4;

			Vector2 p = Panel.Position + Position;
			// pox x = num of char
			p.X += _cursorPos * Editor.Font!.GetCharWidth(32) + 2;
			p.Y += 2;
			if (LabelPosition == LabelPosition.Top)
				p.Y += LabelHeight;
			else
				p.X += LabelWidth;
			var clr = ValueColorSelected;
			Editor.LineBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
			clr.A = (byte) (155 + Math.Sin(_cursorTimer) * 100);
			Editor.LineBatch.DrawLine(p, p + new Vector2(0, Height - 4), clr);
			Editor.LineBatch.End();
		}

		public string GetFormattedValue()
		{
			string value;
			// While focused, or for strings, the raw text is shown; otherwise the number times
			// ValueRoundFactor, truncated for Int or formatted by FormatFloat2. Example: factor
			// 100 and 0.257 show "25" for Int.
			if (VariableType == VariableTypeEnum.String || HasFocus)
				value = ValueString!;
			else if (VariableType == VariableTypeEnum.Int)
				value = ((int) (FloatValue * ValueRoundFactor)).ToString();
			else
				value = Utils.FormatFloat2(FloatValue * ValueRoundFactor);
			return value;
		}

		public override void Draw()
		{
			if (!IsVisible)
				return;
			base.Draw();
			DrawFrame();

			Color valueColor;
			// Red for an out-of-range value wins over the focus colors; while focused, blue means
			// the next key clears the text and green means normal editing.
			if ((MinValue != null && GetFloatValue(0, false) < MinValue) ||
				(MaxValue != null && GetFloatValue(0, false) > MaxValue))
				valueColor = new Color(255, 0, 0); // out of limits value
			else if (HasFocus)
				valueColor = _clearValueOnInput ? new Color(60, 120, 255) : new Color(100, 255, 100);
			else if (IsSelected)
				valueColor = ValueColorSelected;
			else
				valueColor = ValueColor;

			// draw label
			if (LabelPosition == LabelPosition.Left)
      {
				Editor.Font!.Write(Editor.SpriteBatch, Label!, ScreenX, ScreenY, LabelColor);
				Editor.Font!.Write(Editor.SpriteBatch, GetFormattedValue(), ScreenX + LabelWidth + 2, ScreenY, valueColor);
			}
			else
      {
				Editor.Font!.Write(Editor.SpriteBatch, Label!, ScreenX, ScreenY, LabelColor, TextAlign.Left, Panel.Width - 10);
				Editor.Font!.Write(Editor.SpriteBatch, GetFormattedValue(), ScreenX + 2, ScreenY + LabelHeight + 1, valueColor, TextAlign.Left, Width - 8);
			}

			// text field cursor pos
			if (HasFocus)
				DrawCursor();
		}

		/// <summary>
		/// The delta is 0 for sets and commits and the step size for increments.
		/// </summary>
		public delegate void OnValueChangedHandler(TextField component, float delta);

		public delegate void OnMousePressedHandler(TextField component, GameInput.MouseButton mouseButton);

		public delegate void OnMouseOverHandler(TextField component);
	}
}
