/*
 * Shows an editor panel where the user edits the event values of one behavior event node, with one
 * input row per event type that the node's object and its child parts offer. SetCurrentEventNode
 * or SetSelectedEventNode clears the panel and rebuilds it through SetEventNode. SetEventNode sets
 * the title, widens the panel, lays out the fields in tree order and then fits the height.
 * UpdateValues runs on every Update and binds each field to the matching entry in the node's
 * EventList, or marks the field grey when no entry matches. The difficulty fields do not use
 * EventList and write straight into CurrentEventNode.DifficultyRange.
 */
using System;
using SyreVel.Script;
using Microsoft.Xna.Framework;
namespace SyreVel.Editor
{
    public class PanelBeaviorEvent : Panel
    {
        private const int LINE_H = 36;
        private const int TEXT_X = 4;
        private const int TEXT_Y = 4;

        public BehaviorEventNode CurrentEventNode;
        public BehaviorEventNode SelectedEventNode;
        private TextField _textFieldDifficultyFrom;
        private TextField _textFieldDifficultyTo;
        public PanelBeaviorEvent(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height)
        {
        }
        
        public override void Update(float elapsedTime)
        {
            // The panel hides itself while neither a current nor a selected node is set, and it
            // then skips both value syncing and base update.
            IsOff = (CurrentEventNode == null && SelectedEventNode == null);
            if(IsEnabled == false || IsOff == true) return;

            UpdateValues();
            base.Update(elapsedTime);
        }
        
        /// <summary>
        /// Width only grows, because each event name is compared with the existing Width. A name
        /// that measures 100 pixels makes Width at least 112. The walk covers the whole child tree,
        /// so every field created later fits the widest name.
        /// </summary>
        private void SetWidthByEventList(GameObject go)
        {
            if (go.PartData != null && go.PartData.AvailableEventTypes != null)
            {
                foreach (var ev in go.PartData.AvailableEventTypes.Values)
                {
                    Width = Math.Max(Width, Editor.Font.GetTextWidth(ev.Name) + 12);
                }
            }
            go.ChildObjectListFront?.ForEach(child => { SetWidthByEventList(child); });
            go.ChildObjectListBack?.ForEach(child => { SetWidthByEventList(child); });
        }
        /// <summary>
        /// lineNumber is passed by ref so that rows keep counting through the recursion. The order
        /// is this object's events, then front children, then back children, then the difficulty
        /// row if this is the main part. A row's y is 4 + lineNumber*36 + TitleBarHeight, so row 2
        /// sits at 76 + TitleBarHeight.
        /// </summary>
        private void SetEventsByObject(GameObject go, ref int lineNumber)
        {
            if (go.PartData != null && go.PartData.AvailableEventTypes != null)
            {
                foreach (var ev in go.PartData.AvailableEventTypes.Values)
                {
                    var position = new Vector2(TEXT_X, TEXT_Y + lineNumber * LINE_H + TitleBarHeight);
                    if(ev.Type == BehaviorEventTypeEnum.State)
                    {
                        var cb = new ComboBox(this);
                        cb.Width = Width - 8;
                        cb.Position = position;
                        cb.Label = ev.Name;
                        cb.LabelPosition = LabelPosition.Top;
                        // The empty-value first item lets a state event be shown as unset.
                        cb.AddItem("", "(none)");
                        if (go.PartData != null && !Utils.IsNullOrEmpty(go.PartData.PartStates))
                        {
                            foreach(var st in go.PartData.PartStates.Values)
                            {
                                // A null ListedStateSet means every part state is offered;
                                // otherwise only the states it contains are offered.
                                if(go.PartData.ListedStateSet == null || go.PartData.ListedStateSet.Contains(st.Id))
                                {
                                    string stateName = st.Id;
                                    // The "idle" state keeps its id as the value but is shown
                                    // under the part's default state name when one is set.
                                    if(go.PartData.DefaultStateName != null && st.Id == "idle") stateName = go.PartData.DefaultStateName;
                                    cb.AddItem(st.Id, stateName);
                                }
                            }
                        }
                    }
                    else
                    {
                        var tf = new TextField(this);
                        tf.Width = Width - 8;
                        tf.Position = position;
                        tf.Label = ev.Name;
                        tf.LabelPosition = LabelPosition.Top;
                    }
                    lineNumber++;
                }

            }

            if (Utils.IsNullOrEmpty(go.ChildObjectListFront) == false)
            {
                foreach (var ch in go.ChildObjectListFront)
                {
                    SetEventsByObject(ch, ref lineNumber);
                }
            }
            if (Utils.IsNullOrEmpty(go.ChildObjectListBack) == false)
            {
                foreach (var ch in go.ChildObjectListBack)
                {
                    SetEventsByObject(ch, ref lineNumber);
                }
            }

            if(go.IsMainPart)
            {
                // The two difficulty fields share the width left after margins and the gap. With
                // Width 200, n is 88 and the To field starts at x 96.
                int n = (Width - 24) / 2;

                _textFieldDifficultyFrom = new TextField(this);
                _textFieldDifficultyFrom.Width = n;
                _textFieldDifficultyFrom.Position = new Vector2(TEXT_X, TEXT_Y + lineNumber * LINE_H + TitleBarHeight);
                _textFieldDifficultyFrom.Label = "Difficulty";
                _textFieldDifficultyFrom.LabelPosition = LabelPosition.Top;
                _textFieldDifficultyFrom.SetLimits(0, 999, 0, 0);
                _textFieldDifficultyFrom.VariableType = VariableTypeEnum.Int;
                _textFieldDifficultyFrom.OnValueChanged += OnDifficultyFromChanged;

                _textFieldDifficultyTo = new TextField(this);
                _textFieldDifficultyTo.Width = n;
                // The To field is moved down by its LabelHeight because the From field's label
                // sits above it and pushes its input lower. The shift lines the two inputs up.
                _textFieldDifficultyTo.Position = new Vector2(TEXT_X + n + 4, TEXT_Y + lineNumber * LINE_H + TitleBarHeight + _textFieldDifficultyTo.LabelHeight);
                _textFieldDifficultyTo.LabelWidth = 12;
                _textFieldDifficultyTo.Label = "-";
                _textFieldDifficultyTo.SetLimits(0, 999, 999, 999);
                _textFieldDifficultyTo.VariableType = VariableTypeEnum.Int;
                _textFieldDifficultyTo.OnValueChanged += OnDifficultyToChanged;

                lineNumber++;
            }
        }
        /// <summary>
        /// Edits always go to CurrentEventNode, even while a different selected node is displayed.
        /// </summary>
        private void OnDifficultyFromChanged(TextField component, float delta)
        {
            if (CurrentEventNode != null)
            {
                CurrentEventNode.DifficultyRange.From = (int)component.GetFloatValue(0, true);
            }
        }
        private void OnDifficultyToChanged(TextField component, float delta)
        {
            if (CurrentEventNode != null)
            {
                CurrentEventNode.DifficultyRange.To = (int)component.GetFloatValue(0, true);
            }
        }
        public void SetCurrentEventNode(GameObject go, BehaviorEventNode eventNode)
        {
            CurrentEventNode = eventNode;
            SetEventNode(go, eventNode);
        }
        /// <summary>
        /// The panel is rebuilt only when the selection changes. Clearing the selection with null
        /// shows the current node again.
        /// </summary>
        public void SetSelectedEventNode(GameObject go, BehaviorEventNode eventNode)
        {
            if (eventNode != SelectedEventNode)
            {
                SelectedEventNode = eventNode;
                SetEventNode(go, eventNode ?? CurrentEventNode);
            }
        }
        private void SetEventNode(GameObject go, BehaviorEventNode eventNode)
        {
            // All fields are removed before being rebuilt, so the difficulty field references are
            // replaced as well.
            _componentList.Clear();
            
            BehaviorTimeLine eventTimeLine;
            // The node's own object timeline is preferred. Otherwise the editor's current timeline
            // is used, and then its selected one.
            if (eventNode != null && eventNode.MyObject != null && eventNode.MyObject.CurrentTimeLine != null) eventTimeLine = eventNode.MyObject.CurrentTimeLine;
            else eventTimeLine = Editor.ToolTimeLine.CurrentTimeLine ?? Editor.ToolTimeLine.SelectedTimeLine;

            if (eventNode != null)
            {
                if (eventNode.IsOnTimeLine == true && eventTimeLine != null)
                {
                    TitleBarTextColor = new Microsoft.Xna.Framework.Color(100, 200, 255);
                    // The title shows the node's 1-based position in its list. A node missing from
                    // the list shows 0 because IndexOf returns -1.
                    if (eventTimeLine.EventNodeList != null) TitleText = string.Format("Time events [{0}/{1}]", eventTimeLine.EventNodeList.IndexOf(eventNode) + 1, eventTimeLine.EventNodeList.Count);
                    else TitleText = "Time events [0/0]";
                }
                else if (go != null && go.MyPath != null)
                {
                    TitleBarTextColor = new Microsoft.Xna.Framework.Color(100, 255, 100);
                    TitleText = string.Format("Path events [{0}/{1}]", go.MyPath.EventNodeList.IndexOf(eventNode) + 1, go.MyPath.EventNodeList.Count);
                }
                else
                {
                    TitleBarTextColor = new Microsoft.Xna.Framework.Color(255, 100, 100);
                    TitleText = "No node";
                }
            }

            // When go or eventNode is null, no fields are built and Height keeps its old value, so
            // Draw shows the empty message.
            int lineNumber = 0;
            if (go != null && eventNode != null)
            {
                SetWidthByEventList(go);
                SetEventsByObject(go, ref lineNumber);
                // With 3 rows, Height becomes 128 + TitleBarHeight.
                Height = 20 + lineNumber * LINE_H + TitleBarHeight;
            }

            UpdateValues();
        }

        /// <summary>
        /// Uses the selected node when there is one, otherwise the current node.
        /// </summary>
        public void UpdateValues()
        {
            var eventNode = SelectedEventNode ?? CurrentEventNode;
            if (eventNode != null && eventNode.MyObject != null)
            {
                foreach (var component in _componentList)
                {
                    var fieldComponent = component as FieldComponent;
                    // The focused field is skipped so that a value being typed is not overwritten.
                    // The difficulty fields are skipped because they read DifficultyRange instead
                    // of EventList.
                    if (fieldComponent != null && Editor.FocusComponent != fieldComponent && fieldComponent != _textFieldDifficultyFrom && fieldComponent != _textFieldDifficultyTo)
                    {
                        string eventName;
                        // The label encodes the binding. "a/b/c" looks up child "a" deep in the
                        // node's object and uses event name "c". "a/b", or any label with 4 or
                        // more parts, uses the second part as the name on the node's own object. A
                        // label without '/' is left unbound.
                        var labelSplit = fieldComponent.Label.Split('/');
                        GameObject eventObject = null;
                        if (labelSplit.Length == 3)
                        {
                            eventName = labelSplit[2];
                            eventObject = eventNode.MyObject.GetChildByIdDeep(labelSplit[0]);
                        }
                        else if (labelSplit.Length > 1)
                        {
                            eventName = labelSplit[1];
                            eventObject = eventNode.MyObject;
                        }
                        else continue;

                        var be = eventNode.EventList.Find(o => o.Name == eventName && o.MyObject == eventObject);
                        if (be != null)
                        {
                            // A matched TextField shows ValueInt as an Int. Any other field type
                            // is treated as a ComboBox and selects ValueString.
                            if (fieldComponent.GetType() == typeof(TextField))
                            {
                                ((TextField)fieldComponent).VariableType = VariableTypeEnum.Int;
                                ((TextField)fieldComponent).UpdateValue(be.ValueInt);
                            }
                            else
                            {
                                ((ComboBox)fieldComponent).ChooseByValue(be.ValueString);
                            }

                            fieldComponent.LabelColor = new Microsoft.Xna.Framework.Color(100, 230, 255);
                            fieldComponent.ValueColor = new Microsoft.Xna.Framework.Color(120, 255, 100);
                            fieldComponent.BindedData = be;
                        }
                        else
                        {
                            // An unmatched field is greyed and bound to the node itself instead of
                            // an event.
                            if (fieldComponent.GetType() == typeof(TextField)) ((TextField)fieldComponent).VariableType = VariableTypeEnum.String;
                            else if (fieldComponent.GetType() == typeof(ComboBox)) ((ComboBox)fieldComponent).UnchooseAll();

                            fieldComponent.LabelColor = new Microsoft.Xna.Framework.Color(160, 160, 160);
                            fieldComponent.ValueColor = new Microsoft.Xna.Framework.Color(180, 180, 180, 200);
                            fieldComponent.BindedData = eventNode;
                        }
                    }
                }

                // The difficulty values are refreshed only while nothing has focus, so typing into
                // either field is not overwritten.
                if(Editor.FocusComponent == null)
                {
                    _textFieldDifficultyFrom.SetValue(eventNode.DifficultyRange.From, false);
                    _textFieldDifficultyTo.SetValue(eventNode.DifficultyRange.To, false);
                }
            }
        }
        public override void Draw()
        {
            if (IsEnabled == false || IsOff == true) return;

            // A teal background shows that the panel displays a selected node other than the
            // current one; green shows the current node.
            if(SelectedEventNode != null && SelectedEventNode != CurrentEventNode)
            {
                BackgroundColor = new Color(40, 80, 80, 200);
                TitleBarBackgroundColor = new Color(20, 60, 60, 220);
            }
            else
            {
                BackgroundColor = new Color(40, 100, 50, 220);
                TitleBarBackgroundColor = new Color(30, 80, 40, 220);
            }

            base.Draw();
            if (IsMinimized == true) return;

            DrawBegin();

            // The empty message is drawn when SetEventNode built no fields.
            if (Utils.IsNullOrEmpty(_componentList) == true)
            {
                Editor.Font.Write(Editor.SpriteBatch, "- No events -", Position.X + Width / 2, Position.Y + TitleBarHeight + 1, new Microsoft.Xna.Framework.Color(200, 255, 200, 255), TextAlign.Center, Width - 10);
            }

            DrawEnd();
        }
    }
}
