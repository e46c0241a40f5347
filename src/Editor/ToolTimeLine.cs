/*
 * Edits the behavior timelines of game objects. Each timeline is shown as a horizontal track at 80
 * pixels per second above its object, with one marker per event node. Update clears the selection
 * for the frame, then runs UpdateTimeLine for the visible objects, or only for the current object,
 * to hover, select, delete and drag nodes, and then lets T add a node at the cursor time.
 * ParseInput steps through the current timeline's nodes with comma and period, wrapping at both
 * ends, and SetCurrentEventNode keeps the current node in step with the editor. Draw renders the
 * track, link lines and node markers colored by state.
 */
using System;
using System.Linq;
using SyreVel.Script;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
    public class ToolTimeLine
    {
        /// <summary>
        /// Timeline under the cursor in this frame; cleared at the start of each Update.
        /// </summary>
        public BehaviorTimeLine SelectedTimeLine;
        /// <summary>
        /// Timeline being edited; set when a node is clicked or dragged, and cleared when the
        /// current node is set to null.
        /// </summary>
        public BehaviorTimeLine CurrentTimeLine;
        /// <summary>
        /// Node under the cursor in this frame; reset by each Update and by SetCurrentEventNode.
        /// </summary>
        public BehaviorEventNode SelectedEventNode;

        Editor _editor;
        /// <summary>
        /// Node chosen for editing; only this node follows the mouse during a drag.
        /// </summary>
        BehaviorEventNode _currentNode;
        SpriteRenderer _spriteRenderer;
        SpriteBatch _spriteBatch;

        /// <summary>
        /// Pixels per second of timeline time, so a node at 1.5 s sits 120 pixels right of the
        /// start of the track.
        /// </summary>
        const float _oneSecondLength = 80.0f;

        public ToolTimeLine(Editor editor)
        {
            _editor = editor;
            SpriteAtlas atlas = GameCore.GlobalContent.GetSpriteAtlas("editor_bezier_path");
            _spriteRenderer = new SpriteRenderer(atlas, null);
            _spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
        }

        /// <summary>
        /// Passes the node on to the editor, but a null is forwarded only when a node was current;
        /// the hover selection is cleared in every case.
        /// </summary>
        public void SetCurrentEventNode(BehaviorEventNode node)
        {
            if (node == null)
            {
                CurrentTimeLine = null;
                if (_currentNode != null)
                {
                    _editor.SetCurretEventNode(null);
                }
            }
            else
            {
                _editor.SetCurretEventNode(node);
            }

            _currentNode = node;
            SelectedEventNode = null;
        }

        public void ParseInput()
        {
            // Keyboard stepping needs a current timeline with nodes and a current editor node that
            // lies on a timeline.
            if (CurrentTimeLine != null && 
                !Utils.IsNullOrEmpty(CurrentTimeLine.EventNodeList) &&
                _editor.CurrentEventNode != null && _editor.CurrentEventNode.IsOnTimeLine)
            {
                // Comma moves to the previous node; from the first node, or from a node not in
                // this list (index -1), it wraps to the last.
                if (_editor.KeyPressed(Keys.OemComma))
                {
                    if (_editor.CurrentEventNode == null)
                    {
                        SetCurrentEventNode(CurrentTimeLine.EventNodeList[CurrentTimeLine.EventNodeList.Count - 1]);
                    }
                    else
                    {
                        int nodeIndex = CurrentTimeLine.EventNodeList.IndexOf(_editor.CurrentEventNode);
                        if (nodeIndex <= 0)
                        {
                            SetCurrentEventNode(CurrentTimeLine.EventNodeList[CurrentTimeLine.EventNodeList.Count - 1]);
                        }
                        else
                        {
                            SetCurrentEventNode(CurrentTimeLine.EventNodeList[nodeIndex - 1]);
                        }
                    }
                }

                // Period moves to the next node and wraps from the last to the first; a node not
                // in the list gives index -1 and so moves to index 0.
                if (_editor.KeyPressed(Keys.OemPeriod))
                {
                    if (_editor.CurrentEventNode == null)
                    {
                        SetCurrentEventNode(CurrentTimeLine.EventNodeList[0]);
                    }
                    else
                    {
                        int nodeIndex = CurrentTimeLine.EventNodeList.IndexOf(_editor.CurrentEventNode);
                        if (nodeIndex >= CurrentTimeLine.EventNodeList.Count - 1)
                        {
                            SetCurrentEventNode(CurrentTimeLine.EventNodeList[0]);
                        }
                        else
                        {
                            SetCurrentEventNode(CurrentTimeLine.EventNodeList[nodeIndex + 1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the track's screen position for Draw and for the T shortcut, then handles
        /// hovering and dragging of its nodes; the offset lifts the track away from the object.
        /// </summary>
        public void UpdateTimeLine(Vector2 screenPos, BehaviorTimeLine timeLine, float elapsedTime, Vector2 offset)
        {
            // While the path tool is dragging a node, that node's timeline becomes current.
            if (_editor.ToolPath.DraggedEventNode != null)
            {
                CurrentTimeLine = _editor.ToolPath.DraggedEventNode.TimeLine;
            }

            Vector2 pos = screenPos + offset;

            timeLine.ScreenPosition = pos;
            // -1 means the cursor is not over the track in this frame; Draw shows the cursor
            // marker only for values of 0 or more.
            timeLine.CursorTime = -1f;

            if (timeLine.EventNodeList == null)
                return;

            float maxTime = timeLine.GetMaxTime();

            if (_editor.IsDragAvailable)
            {
                // The hover band is 16 pixels tall, centered on the track, and as wide as the
                // largest time, so maxTime 2.5 gives 200 pixels; a cursor 60 pixels right of the
                // start reads as 0.75 s.
                if (_editor.Cursor.IsInRect(pos.X, pos.Y-8, (int)(maxTime * _oneSecondLength), 16))
                {
                    float t = (_editor.Cursor.Position.X - pos.X) / _oneSecondLength;
                    _editor.SelectedDragAction = DragAction.MoveTimeNode;
                    timeLine.CursorTime = t;
                    SelectedTimeLine = timeLine;
                }
            }

            if (CurrentTimeLine != null)
            {
                // Shows the time at which T would add a node, clamped to 0 when the cursor is left
                // of the track.
                float cursorTime = Math.Max(0.0f, (_editor.Cursor.Position.X - pos.X) / _oneSecondLength);
                _editor.Cursor.Text = string.Format("<T> to add time event at {0} / {1}sec", Utils.FormatFloat2(cursorTime), Utils.FormatFloat2(maxTime));
            }

            // Walks backwards; where hit boxes overlap, later iterations overwrite the selection,
            // so the node with the lowest index ends up selected.
            for (int i = timeLine.EventNodeList.Count - 1; i >= 0; i--)
            {
                BehaviorEventNode node = timeLine.EventNodeList[i];
                Vector2 nodePos = pos + new Vector2(_oneSecondLength * node.Time, 0);

                if (_editor.IsDragAvailable || _editor.SelectedDragAction == DragAction.MoveTimeNode)
                {
                    // The hit box of each node is 11 by 30 pixels, centered on its marker.
                    if (_editor.Cursor.IsInRect(nodePos.X-5, nodePos.Y-15, 11, 30))
                    {
                        SelectedEventNode = node;
                        _editor.SetSelectedEventNode(node);
                        _editor.SelectedDragAction = DragAction.MoveTimeNode;

                        _editor.Cursor.Text = string.Format("Select node t = {0} sec", Utils.FormatFloat2(node.Time));

                        // Delete removes the hovered node and clears the editor's current node if
                        // it was that one.
                        if (_editor.KeyPressed(Keys.Delete))
                        {
                            timeLine.RemoveEventNode(node);
                            if (node == _editor.CurrentEventNode)
                            {                                
                                _editor.SetCurretEventNode(null);
                            }
                        }
                        else if (GameInput.MousePressed(GameInput.MouseButton.Left))
                        {
                            // Clicking a node on another object's timeline makes that object
                            // current first.
                            if (_editor.CurrentObject != timeLine.MyObject)
                            {
                                _editor.SetCurrentObject(timeLine.MyObject);
                            }

                            CurrentTimeLine = timeLine;
                            SetCurrentEventNode(node);
                                                        
                            _editor.DragAction = DragAction.MoveTimeNode;
                            // The offset between the marker and the cursor keeps the node from
                            // jumping to the cursor when the drag starts.
                            _editor.DragOffset = nodePos - _editor.Cursor.Position;
                        }
                    }
                }

                // While dragging, the node time follows the cursor plus the grab offset, clamped
                // at 0; with the track at x = 100, the cursor at 260 and no offset, it becomes 160
                // / 80 = 2.0 s.
                if (_currentNode == node && GameInput.MouseDown(GameInput.MouseButton.Left) && _editor.DragAction == DragAction.MoveTimeNode)
                {
                    float oldNodeTime = _currentNode.Time;
                    _currentNode.Time = Math.Max(0.0f, (_editor.Cursor.Position.X - pos.X + _editor.DragOffset.X) / _oneSecondLength);

                    // With Shift held, every node after this one in the list moves by the same
                    // delta, so the whole block behind it shifts together.
                    if (GameInput.ShiftDown)
                    {
                        _editor.Cursor.Text = string.Format("Move node block t = {0} sec", Utils.FormatFloat2(_currentNode.Time));

                        float diff = _currentNode.Time - oldNodeTime;
                        for (int j = i + 1; j < timeLine.EventNodeList.Count; j++)
                        {
                            timeLine.EventNodeList[j].Time += diff;
                        }
                    }
                    else
                    {
                        _editor.Cursor.Text = string.Format("Move node t = {0} sec", Utils.FormatFloat2(_currentNode.Time));
                    }

                    timeLine.ReorderNodes();
                }
                
            }
        }

        /// <summary>
        /// The selection fields are cleared first, so afterwards they hold only what the cursor
        /// touched in this frame.
        /// </summary>
        public void Update(float elapsedTime)
        {
            SelectedEventNode = null;
            SelectedTimeLine = null;

            if (_editor.IsShowPathEnabled)
            {
                // With paths shown, the timelines of the visible objects are checked in turn,
                // stopping at the first one where a node is hovered so that only one node gets
                // selected.
                foreach (GameObject obj in _editor.CurrentLayer.VisibleGameObjectList)
                {
                    if (obj.MyTimeLine != null)
                    {
                        // The hit boxes use this -25 offset, so markers line up with them only
                        // when they are drawn with the same offset.
                        UpdateTimeLine(obj.GetScreenPos(), obj.MyTimeLine, elapsedTime, new Vector2(0, -25));
                        if (SelectedEventNode != null) break;
                    }
                }
            }
            else if (_editor.CurrentObject != null && _editor.CurrentObject.MyTimeLine != null)
            {
                UpdateTimeLine(_editor.CurrentObject.GetScreenPos(), _editor.CurrentObject.MyTimeLine, elapsedTime, new Vector2(0, -25));
            }
            
            // T adds to the hovered timeline if there is one, otherwise to the current one, at the
            // cursor time measured from the position recorded in UpdateTimeLine; the new node gets
            // the timeline's object and becomes current.
            BehaviorTimeLine currentTimeLine = SelectedTimeLine ?? CurrentTimeLine;
            if (_editor.KeyPressed(Keys.T) && currentTimeLine != null)
            {
                float cursorTime = Math.Max(0.0f, (_editor.Cursor.Position.X - currentTimeLine.ScreenPosition.X) / _oneSecondLength);
                BehaviorEventNode node = currentTimeLine.AddEventNode(cursorTime);
                node.SetObject(currentTimeLine.MyObject);
                SetCurrentEventNode(node);
            }           
        }

        /// <summary>
        /// Draws one timeline; currTime is the playback time, and its marker is shown only when it
        /// is above 0.
        /// </summary>
        public void Draw(Vector2 screenPos, BehaviorTimeLine timeLine, float currTime, Vector2 offset)
        {
            if (timeLine.EventNodeList == null)
                return;

            Vector2 pos = screenPos + offset;

            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            for (int i = timeLine.EventNodeList.Count - 1; i >= 0; i--)
            {
                BehaviorEventNode node = timeLine.EventNodeList[i];
                Vector2 nodePos = pos + new Vector2(_oneSecondLength * node.Time, 0);

                // On the first pass, which handles the last node in the list, draws the track line
                // from the start to that node, plus a connector from the object when an offset is
                // used; it is bright blue for the current timeline and faint otherwise.
                if (i == timeLine.EventNodeList.Count - 1)
                {
                    _editor.LineBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
                    Color color;
                    if (timeLine == CurrentTimeLine)
                    {
                        color = new Color(50, 100, 255);
                    }
                    else
                    {
                        color = new Color(80, 100, 150, 100);
                    }
                    _editor.LineBatch.DrawLine(pos, nodePos, color);
                    if (offset != Vector2.Zero)
                    {
                        _editor.LineBatch.DrawLine(screenPos, screenPos + offset, color);
                    }
                    _editor.LineBatch.End();
                }

                // Cyan lines join the node to each object it links, converting their world
                // positions to the screen.
                if (node.LinkedObjectList != null)
                {
                    _editor.LineBatch.Begin(BlendState.NonPremultiplied, Matrix.Identity);
                    foreach (GameObject dstObj in node.LinkedObjectList)
                    {
                        Vector2 dstPos = GameCore.CurrentLevel.Camera.CurrentLayerPosToScreen(dstObj.WorldPosition);
                        _editor.LineBatch.DrawLine(nodePos, dstPos, new Color(70, 240, 240, 150));
                    }
                    _editor.LineBatch.End();
                }
                
                _spriteRenderer.Frame = 3;
                Transformation transform = Transformation.CreateByPosition(nodePos);
                // Marker style priority: errors (red, enlarged), then hover, then the current
                // node, then nodes already passed during play (grey), then the default; nodes at
                // time 0 get larger markers in yellow tones, and nodes with no events are grey.
                if (node.ErrorCount > 0)
                {
                    transform.Scale *= 1.2f;
                    _spriteRenderer.Color = new Color(255, 0, 0, 255);
                }
                else if (node == SelectedEventNode)
                {
                    if (node.Time == 0.0f)
                    {
                        transform.Scale *= 1.75f;
                        _spriteRenderer.Color = new Color(255, 255, 150, 255);
                    }
                    else
                    {
                        transform.Scale *= 1.5f;
                        _spriteRenderer.Color = new Color(0, 255, 255, 230);
                    }
                }
                else if (node == _currentNode)
                {
                    if (node.Time == 0.0f)
                    {
                        transform.Scale = new Vector2(1.25f, 1.5f);
                        _spriteRenderer.Color = new Color(255, 255, 100, 255);
                    }
                    else
                    {
                        transform.Scale = new Vector2(1.25f);
                        _spriteRenderer.Color = new Color(70, 255, 180, 255);
                    }
                }
                else if (!GameCore.IsEditorEnabled && node.Time <= currTime)
                {
                    _spriteRenderer.Color = new Color(100, 100, 100, 150);
                }
                else
                {
                    if (node.Time == 0.0f)
                    {
                        transform.Scale = new Vector2(1.25f);
                    }

                    if (Utils.IsNullOrEmpty(node.EventList))
                    {
                        _spriteRenderer.Color = new Color(150, 150, 150, 200);
                    }
                    else
                    {
                        if (node.Time == 0.0f)
                        {
                            _spriteRenderer.Color = new Color(255, 255, 0, 220);
                        }
                        else
                        {
                            _spriteRenderer.Color = new Color(0, 255, 0, 200);
                        }
                    }
                }

                // Markers are dimmed to alpha 100 unless the path tool is active and this is the
                // current timeline.
                if (_editor.CurrentTool != EditorToolEnum.Path || timeLine != CurrentTimeLine)
                {
                    _spriteRenderer.Color.A = 100;
                }

                _spriteRenderer.Draw(transform, _spriteBatch, BlendModeEnum.Normal);
            }

            if (currTime > 0.0f)
            {
                Transformation transform = Transformation.CreateByPosition(pos + new Vector2(currTime * _oneSecondLength, 0));
                _spriteRenderer.Color = new Color(200, 150, 255);
                _spriteRenderer.Draw(transform, _spriteBatch, BlendModeEnum.Default);
            }

            // The marker at the hovered time appears only while the cursor is over the track and
            // no drag is in progress.
            if (timeLine.CursorTime >= 0.0f && _editor.SelectedDragAction == DragAction.MoveTimeNode && _editor.DragAction == DragAction.None)
            {
                Transformation transform = Transformation.CreateByPosition(pos + new Vector2(timeLine.CursorTime * _oneSecondLength, 0));
                transform.Scale = new Vector2(0.75f);
                _spriteRenderer.Color = new Color(255, 150, 200);
                _spriteRenderer.Draw(transform, _spriteBatch, BlendModeEnum.Default);
            }
                        
            _spriteBatch.End();
        }
    }
}
