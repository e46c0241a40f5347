/*
 * Provides a drop-down picker for editor panels; each item pairs an id with display text, and the
 * value is the comma-joined ids of the chosen items. A left press on the field focuses it, and a
 * following left release or Enter opens the list, which UpdateTop and DrawTop then drive.
 * Releasing over a row or pressing Enter commits the hovered item and rebuilds Value. When bound,
 * a commit also creates, updates or removes a BehaviorEvent before raising OnValueChanged. Losing
 * focus closes the list on the next Update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SyreVel;
using SyreVel.Script;

namespace SyreVel.Editor
{
    public class ComboItem
    {
        public const int Height = 20;

        public string Id;
        public string Text;

        /// <summary>
        /// IsSelected marks the row under the cursor while the list is open, and IsChoosen marks
        /// rows that make up the current value. Position is the row's screen origin, recomputed by
        /// UpdateSelection and reused by DrawSelection.
        /// </summary>
        public bool IsSelected;
        public bool IsChoosen;
        public Vector2 Position;


        public ComboItem(string id, string text)
        {
            Id = id;
            Text = text;

            IsSelected = false;
            IsChoosen = false;
            Position = Vector2.Zero;
        }
    }

    public class ComboBox : FieldComponent
    {
        public delegate void OnValueChangedHandler(ComboBox component);
        public event OnValueChangedHandler OnValueChanged = null;

        public VariableTypeEnum VariableType;

        /// <summary>
        /// Holds the last committed or directly chosen id string. It can lag behind the IsChoosen
        /// flags, because ChooseByValue and UnchooseAll leave it unchanged.
        /// </summary>
        public string Value { get; private set; }
        /// <summary>
        /// Total footprint: with Width 50 and LabelWidth 50, a left label gives 100 and a top label
        /// gives 50.
        /// </summary>
        public int WidthWithLabel
        {
            get
            {
                if (LabelPosition == LabelPosition.Left)
                    return Width + LabelWidth;
                else
                    return Width;
            }
        }

        private List<ComboItem> ItemList;

        private Vector2 SelectionPosition;
        private int SelectionHeight;
        /// <summary>
        /// True while the list is open; Update clears it whenever the combo has no focus.
        /// </summary>
        private bool _showSelection = false;

        public override void SetFocus(bool bIgnoreFirstInput)
        {
            base.SetFocus(bIgnoreFirstInput);
        }
        public ComboBox(Panel panel): base(panel)
        {
            LabelColor = Color.White;
            ValueColor = Color.LightSteelBlue;
            LabelWidth = 50;
            Width = 50;
            Height = 17;
            LabelHeight = 16;
            Label = "";
            IsFocusable = true;
            ItemList = new List<ComboItem>();
        }

        /// <summary>
        /// Возвращает строку значений (разделение ', ')
        /// </summary>
        /// <returns></returns>
        public string GetValue()
        {
            // Joins chosen ids in list order: with items a, b and c, choosing a and c gives "a,
            // c". With nothing chosen the result is an empty string.
            string result = "";
            foreach (ComboItem item in ItemList)
            {
                if (item.IsChoosen)
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += item.Id;
                }
            }
            return result;
        }

        /// <summary>
        /// Возвращает строку имен (разделение ', ')
        /// </summary>
        /// <returns></returns>
        public string GetText()
        {
            // Uses the same joining as GetValue but with display text; Draw shows this string in
            // the field.
            string result = "";
            foreach (ComboItem item in ItemList)
            {
                if (item.IsChoosen)
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += item.Text;
                }
            }
            return result;
        }
        

        public int GetChoosenCount()
        {
            int result = 0;
            foreach (ComboItem item in ItemList)
            {
                if (item.IsChoosen)
                    result++;
            }
            return result;
        }
        public void AddItem(string id, string text)
        {
            ComboItem item = new ComboItem(id, text);
            ItemList.Add(item);
        }
        public void AddItem(int id, string text)
        {
            ComboItem item = new ComboItem(id.ToString(), text);
            ItemList.Add(item);
        }
        private void DrawFrame()
        {
            Vector2 PosLT = Panel.Position + Position;
            if (LabelPosition == LabelPosition.Left)
                PosLT.X += LabelWidth;
            else
                PosLT.Y += LabelHeight + 1;

            Editor.LineBatch.DrawRect(PosLT, Width, Height, FrameColor,
                RectangleFrameType.Lowered);

            // The inner fill starts one pixel inside the top-left corner. A focused field gets a
            // denser fill, 0.6 of the frame color instead of 0.2.
            Vector2 PosRB = new Vector2(PosLT.X + Width - 1, PosLT.Y + Height - 1);
            if (HasFocus)
                Editor.TriangleBatch.DrawRect(PosLT + Vector2.One, PosRB, FrameColor * 0.6f);
            else
                Editor.TriangleBatch.DrawRect(PosLT + Vector2.One, PosRB, FrameColor * 0.2f);
        }
        private void ParseInput()
        {
            if (HasFocus)
            {
                // Escape drops focus, and Update then closes the list on the next frame because
                // HasFocus is false.
                if (GameInput.SystemKeyPressed(Keys.Escape))
                {
                    Editor.SetFocusComponent(null);
                }
            }
        }

        public void UnchooseAll()
        {
            foreach (ComboItem item in ItemList)
                item.IsChoosen = false;
        }

        public void ChooseByValue(string value)
        {
            // An empty value clears every choice. Otherwise choices are added to the existing ones
            // without clearing them. For example, "1, 3" splits into "1" and " 3", each part is
            // trimmed, and the first item whose id matches is chosen; unmatched parts are ignored.
            if (Utils.IsNullOrEmpty(value))
            {
                UnchooseAll();
                return;
            }
            string[] ss = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string component in ss)
            {
                foreach (ComboItem item in ItemList)
                {
                    if (Utils.Equals(item.Id, component.Trim()))
                    {
                        item.IsChoosen = true;
                        break;
                    }
                }
            }
        }
        public void ChooseValue(string value)
        {
            // Single-choice form: it clears all choices, then chooses the first matching item and
            // stores Value. With no match, nothing is chosen and Value keeps its previous content.
            UnchooseAll();
            foreach (ComboItem item in ItemList)
                if (Utils.Equals(value, item.Id))
                {
                    Value = value;
                    item.IsChoosen = true;
                    break;
                }
        }
        public void ChooseIntValue(int value)
        {
            UnchooseAll();
            string sValue = value.ToString();
            foreach (ComboItem item in ItemList)
                if (Utils.Equals(sValue, item.Id))
                {
                    Value = sValue;
                    item.IsChoosen = true;
                    break;
                }
        }
        private void UpdateSelection()
        {
            // The list opens directly under the value box, shifted right by LabelWidth for a left
            // label. Its height is 20 pixels per item plus 8 of padding, so 3 items give 68.
            SelectionPosition = Panel.Position + Position;
            if (LabelPosition == LabelPosition.Left)
                SelectionPosition.X += LabelWidth;

            SelectionHeight = ItemList.Count * ComboItem.Height + 8;
            SelectionPosition.Y += Height;

            // Hovering over the open list makes this combo the editor's selected component, which
            // other combos check in Update before reacting to hover.
            if (Editor.Cursor.IsInRect(SelectionPosition, Width, SelectionHeight))
            {
                Editor.SelectedDragAction = DragAction.OnPanel;
                Editor.SelectedComponent = this;
            }

            ComboItem hovered = null;
            int iY = 0;
            foreach (ComboItem item in ItemList)
            {
                // Row i starts 4 pixels in and 4 + 20·i pixels down. Its hit box uses the full
                // Width, so it reaches 4 pixels past the list's right edge.
                item.Position = new Vector2(SelectionPosition.X + 4,
                    SelectionPosition.Y + iY * ComboItem.Height + 4);
                if (Editor.Cursor.IsInRect(item.Position, Width, ComboItem.Height))
                {
                    item.IsSelected = true;
                    hovered = item;
                    Editor.SelectedDragAction = DragAction.OnPanelComponent;
                    Editor.SelectedComponent = this;
                    Editor.Cursor.Text = "";
                }
                else
                    item.IsSelected = false;
                iY++;
            }
            // A right click closes the list without committing and consumes the press.
            // _showSelection stays set until the next Update sees the lost focus.
            if (GameInput.MousePressed(GameInput.MouseButton.Right))
            {
                Editor.SetFocusComponent(null);
                GameInput.CancelMousePressed();
                return;
            }
            if (HasFocus)
            {
                if ((GameInput.SystemKeyPressed(Keys.Enter)) ||
                    (GameInput.MouseReleased(GameInput.MouseButton.Left)))
                {
                    Editor.DragAction = DragAction.OnPanelComponent;
                    // Choices are cleared first, so a commit leaves at most one item chosen. A
                    // hovered row with an empty id acts as a "none" entry: nothing is chosen, and
                    // OnFieldSet clears the binding. Releasing away from every row still clears
                    // the flags but skips OnFieldSet.
                    UnchooseAll();
                    if (hovered != null)
                    {
                        if (Utils.IsNullOrEmpty(hovered.Id) == false)
                            hovered.IsChoosen = true;
                        OnFieldSet();
                    }
                    Editor.SetFocusComponent(null);
                    GameInput.CancelMousePressed();
                    _showSelection = false;
                }
            }
        }
        public override void Update(float elapsedTime)
        {
            IsSelected = false;

            if (!HasFocus)
                _showSelection = false;

            // Hover is tested only when no other component has claimed the editor's selection and
            // this combo is on the selected panel. While the list is open, the field itself is not
            // hover-tested.
            if (Editor.SelectedComponent == null || (Editor.SelectedComponent == this))
            {
                if (Editor.SelectedPanel == Panel)
                {
                    if (_showSelection == false)
                    {
                        if (LabelPosition == LabelPosition.Left)
                            IsSelected = (Editor.Cursor.IsInRect(ScreenX + LabelWidth, ScreenY, Width, Height));
                        else
                            IsSelected = (Editor.Cursor.IsInRect(ScreenX, ScreenY + LabelHeight, Width, Height));
                    }
                    if (IsSelected)
                    {
                        Editor.SelectedDragAction = DragAction.OnPanelComponent;
                        if (Tooltip != null)
                            Editor.Cursor.Text = Tooltip;
                        else
                            Editor.Cursor.Text = "Choose value";
                        // A left press on the field takes focus and records the cursor as the drag
                        // center. The list opens later, on a release or Enter while focused.
                        if (GameInput.MousePressed(GameInput.MouseButton.Left))
                        {
                            Editor.DragAction = DragAction.OnPanelComponent;
                            Editor.DragCenter = Editor.Cursor.Position;
                            SetFocus(false);
                        }
                    }
                }
            }
            if (HasFocus)
            {
                if ((GameInput.MouseReleased(GameInput.MouseButton.Left))||
                    (GameInput.SystemKeyPressed(Keys.Enter)))
                {
                    _showSelection = true;
                    GameInput.CancelKeyPressed();
                }
            }
            if ((!HasFocus)&&(IsSelected))
            {
                // Delete over an unfocused, hovered field empties the choice and passes it through
                // OnFieldSet, which clears any bound event.
                if (Editor.KeyPressed(Keys.Delete))
                {
                    UnchooseAll();
                    OnFieldSet();
                }
            }
            ParseInput();
        }
        public override void UpdateTop(float elapsedTime)
        {
            if (_showSelection)
                UpdateSelection();
        }
        private void OnFieldSet()
        {
            // Value becomes the joined chosen ids. With a binding and zero choices, the bound
            // event is removed and the current object's zero-time events run again.
            Value = GetValue();
            if (BindedData != null)
            {
                if (GetChoosenCount() == 0)
                {
                    OnFieldClear();
                    if (Editor.CurrentObject != null)
                        Editor.CurrentObject.DoZeroEvents();
                }
                else
                {
                    BehaviorEvent e = null;
                    // An exact BehaviorEventNode binding gets a new event built from the
                    // slash-separated Label: "A/B/C" gives AddEvent("A","B","C",0) and "B/C" gives
                    // AddEvent(null,"B","C",0). The event then replaces the node in BindedData, so
                    // later commits update it instead of adding another.
                    if (BindedData.GetType() == typeof(BehaviorEventNode))
                    {
                        BehaviorEventNode node = (BehaviorEventNode)BindedData;
                        string[] ss = Label.Split('/');
                        if (ss.Length == 3)
                            e = node.AddEvent(ss[0], ss[1], ss[2], 0);
                        else
                            e = node.AddEvent(null, ss[0], ss[1], 0);
                        e.SetObject(Editor.CurrentObject);
                        BindedData = e;
                    }
                    else
                        e = (BehaviorEvent)BindedData;

                    e.ValueString = Value;

                    // An event at time zero or earlier takes effect at once by rerunning zero-time
                    // events on the event's own object.
                    if ((e != null)&&(e.Time <= 0))
                        e.MyObject.DoZeroEvents();
                }
            }
            if (OnValueChanged != null)
                OnValueChanged(this);
        }

        public void OnFieldClear()
        {
            if (BindedData != null)
            {
                // Only an exact BehaviorEvent is removed from its node's list. Any binding is then
                // dropped, so later commits change only Value and fire OnValueChanged until new
                // data is bound.
                if (BindedData.GetType() == typeof(BehaviorEvent))
                {
                    BehaviorEvent e = (BehaviorEvent)BindedData;
                    e.EventNode.EventList.Remove(e);
                }
                BindedData = null;
            }
        }

        public void ClearValue()
        {
        }

        public int GetIntValue()
        {
            int result;
            // Returns 0 when Value is null or not an integer, for example a multi-id string like
            // "1, 3".
            if (!int.TryParse(Value, out result))
                return 0;
            return result;
        }
        private void DrawSelection()
        {
            Color BGcolor = new Color(80, 40, 40, 255);
            // Shape batches are flushed and the sprite batch is ended so that queued sprites are
            // submitted before the list's shadow, background and border. The batch is restarted
            // afterwards so the item texts draw over the list, and it is left begun for the
            // caller.
            Editor.TriangleBatch.Flush();
            Editor.LineBatch.Flush();
            
            Editor.SpriteBatch.End();

            Editor.TriangleBatch.DrawRect(SelectionPosition.X + 8, SelectionPosition.Y + 8, Width, SelectionHeight,
                new Color(0, 0, 0, 100));

            Editor.TriangleBatch.DrawRect(
                SelectionPosition.X, SelectionPosition.Y, Width, SelectionHeight,
                BGcolor);
            
            Editor.LineBatch.DrawRect(SelectionPosition, Width, SelectionHeight, BGcolor, RectangleFrameType.Raised);
            
            Editor.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            int iY = 0;
            foreach (ComboItem item in ItemList)
            {
                Color tc;
                if (item.IsSelected)
                    tc = new Color(255, 255, 20);
                else if (item.IsChoosen)
                    tc = new Color(20, 255, 20);
                else
                    tc = new Color(200, 220, 200);
                Editor.Font.Write(Editor.SpriteBatch, item.Text, item.Position, tc, TextAlign.Left, Width - 8);
                iY++;
            }
        }
        public override void Draw()
        {
            base.Draw();
            DrawFrame();

            Color VC;
            // Value text is yellow when hovered, light green while focused, and otherwise
            // ValueColor.
            if (IsSelected)
                VC = Color.Yellow;
            else if (HasFocus)
                VC = new Color(100, 255, 100);
            else
                VC = ValueColor;

            // With a left label, the label and value share one row, and the value starts
            // LabelWidth + 2 to the right. With a top label, the value sits LabelHeight + 1 below,
            // matching DrawFrame.
            if (LabelPosition == LabelPosition.Left)
            {
                Editor.Font.Write(Editor.SpriteBatch, Label, ScreenX, ScreenY, LabelColor);
                Editor.Font.Write(Editor.SpriteBatch, GetText(), ScreenX + LabelWidth + 2, ScreenY, VC            );
            }
            else
            {
                Editor.Font.Write(Editor.SpriteBatch, Label, ScreenX, ScreenY, LabelColor, TextAlign.Left, Panel.Width - 10);
                Editor.Font.Write(Editor.SpriteBatch, GetText(), ScreenX + 2, ScreenY + LabelHeight + 1, VC,
                    TextAlign.Left, Width - 8);
            }
        }
        public override void DrawTop()
        {
            base.DrawTop();
            if (_showSelection)
                DrawSelection();
        }
    }
}
