/*
 * Lets the level editor build and edit Bezier paths attached to game objects: hover and drag
 * control points, insert or split curves, place and slide event nodes along a path, turn per-node
 * angle handles, and draw paths, nodes and trigger points. Each frame, Update caches the cursor's
 * world position and runs UpdatePaths, which hit-tests paths through GetPathSelected and applies
 * any point drag. DrawPath samples the current path and writes the nearest path time into
 * _nearestNodeTime. The following Update reads that value to insert curves or move and add event
 * nodes, then resets it to -1. Most coordination happens through fields shared with the Editor,
 * such as the current object, event node, drag actions and cursor text, rather than through return
 * values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SyreVel.Script;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel.Editor
{
    //Edit path tool: add nodes, check path data, etc...
    public class ToolPath
    {        
        /// <summary>
        /// Angle events whose ValueInt equals this value are skipped by both angle-handle finders,
        /// so such nodes show no angle handle.
        /// </summary>
        private const int NODE_ANGLE_DEFAULT = -999;
        /// <summary>
        /// Sampling step used along non-current paths, and also the accumulated distance that must
        /// pass before a new line segment is emitted in DrawPath.
        /// </summary>
        private const float PATH_DRAW_OFFSET = 20.0f;
        /// <summary>
        /// World-space distance within which a path sample counts as the nearest node position,
        /// unless an event node is being dragged.
        /// </summary>
        private const float NEAREST_NODE_RADIUS = 20.0f;

        /// <summary>
        /// Path under the cursor this frame. UpdatePaths clears it before hit-testing, so it never
        /// carries over from a previous frame.
        /// </summary>
        public BezierPath SelectedPath
        {
            get;
            private set;
        }
        /// <summary>
        /// Controls which elements GetPathSelected hit-tests and DrawPath draws. Event nodes
        /// respond in Events or ControlPointsAndEvents, and control points respond in ControlPoints
        /// or ControlPointsAndEvents.
        /// </summary>
        public ToolPathModeEnum Mode;
        /// <summary>
        /// Path being edited. Only this path is sampled finely, shows its tangent handles, and
        /// feeds the nearest-time search.
        /// </summary>
        public BezierPath CurrentPath;
        /// <summary>
        /// Event node whose Time follows _nearestNodeTime while the left button is held. Update
        /// clears it as soon as the button is released.
        /// </summary>
        public BehaviorEventNode DraggedEventNode;
        public BehaviorEventNode SelectedEventNode;
        /// <summary>
        /// Angle event whose handle is hovered this frame. It is reset in UpdatePaths and set again
        /// in UpdateNodeAngleControl.
        /// </summary>
        public BehaviorEvent SelectedAngleEvent;
        public BehaviorEvent DraggedAngleEvent;
        /// <summary>
        /// Path time between 0 and 1 of the current-path sample nearest the cursor, or -1 when
        /// there is none. DrawPath writes it and Update resets it after use.
        /// </summary>
        private float _nearestNodeTime;
        /// <summary>
        /// Index of the hovered control point, or -1. GetPathSelected resets it at the start of
        /// each call.
        /// </summary>
        private int _selectedPathControlPoint;
        /// <summary>
        /// Index of the control point being dragged. It is set to -1 whenever the left button is
        /// up.
        /// </summary>
        private int _draggedPathControlPoint;
        //
        private Editor _editor;
        /// <summary>
        /// Cursor position in the current layer's world space, refreshed at the start of Update
        /// before any hit-testing uses it.
        /// </summary>
        private Vector2 _cursorWorldPos;
        private SpriteRenderer _pathSpriteRenderer;
        private SpriteBatch _spriteBatch;

        //
        public ToolPath(Editor editor)
        {
            _editor = editor;
            _spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
            // The atlas frames used here are 0 for control handles, trigger points and markers, 1
            // for end points, 2 for event nodes and 5 for the angle arrow.
            SpriteAtlas atlas = GameCore.GlobalContent.GetSpriteAtlas("editor_bezier_path");
            _pathSpriteRenderer = new SpriteRenderer(atlas, null);
        }
        //toggle
        public void ToggleMode()
        {
            // The toggle only flips between ControlPoints and Events. From ControlPointsAndEvents
            // it falls into the else branch and lands on ControlPoints.
            if (Mode == ToolPathModeEnum.ControlPoints)
            {
                Mode = ToolPathModeEnum.Events;
            }
            else
            {
                Mode = ToolPathModeEnum.ControlPoints;
            }
        }
        //find selected path
        private void GetPathSelected(BezierPath path)
        {
            // The hovered point index is cleared for every path tested, so a stale index from an
            // earlier path can't stay selected.
            _selectedPathControlPoint = -1;

            if (Mode == ToolPathModeEnum.Events
                || Mode == ToolPathModeEnum.ControlPointsAndEvents)
            {
                //get time-line's state
                foreach (BehaviorEventNode node in path.EventNodeList)
                {
                    // Node positions come from the path parameter Time and are hit-tested in
                    // screen space, so the pixel radii below don't depend on zoom.
                    Vector2 point = path.GetPosition(node.Time);
                    Vector2 screenPoint = GameCore.CurrentLevel.Camera.CurrentLayerPosToScreen(point);
                    //
                    if (node.TimeLine != null)
                    {
                        // Timeline widgets get updated and hit-tested first, so a hovered time
                        // node can block path-node selection in the check below.
                        _editor.ToolTimeLine.UpdateTimeLine(screenPoint, node.TimeLine, 0, Vector2.Zero);
                    }
                    //
                    UpdateNodeAngleControl(node, screenPoint);
                    //select path node
                    if (_editor.SelectedDragAction != DragAction.MoveTimeNode
                        && _editor.DragAction != DragAction.MoveTimeNode
                        && _editor.Cursor.IsInCircle(screenPoint, 12))
                    {
                        // Every node inside the 12-pixel circle overwrites the previous one, so
                        // when nodes overlap the last one in EventNodeList wins.
                        SelectedEventNode = node;
                        _editor.SetSelectedEventNode(node);
                        SelectedPath = path;
                        _editor.Cursor.Text = "Select node "
                            + "(" + Utils.FormatFloat2(SelectedEventNode.Time * 100) + " %)";
                        _selectedPathControlPoint = -1;
                        _editor.SelectedDragAction = DragAction.MovePathNode;
                        //
                        if (GameInput.MousePressed(GameInput.MouseButton.Left))
                        {
                            // A press makes the node current and the dragged node. DragOffset
                            // keeps the gap between the node and the cursor so the node doesn't
                            // jump to the cursor.
                            SetCurrentPathEventNode(path, node);
                            //
                            _editor.DragOffset = point - _editor.CursorWorldPos;
                            _editor.DragAction = DragAction.MovePathNode;
                        }
                    }
                }
                //
                if (SelectedAngleEvent != null || DraggedAngleEvent != null)
                {
                    // Angle-handle text is written after the node loop, so it replaces any node
                    // hover text.
                    BehaviorEvent behEvent = SelectedAngleEvent ?? DraggedAngleEvent;
                    _editor.Cursor.Text = "Angle: " + behEvent.ValueInt;
                }
            }

            if (Mode == ToolPathModeEnum.ControlPoints
                || Mode == ToolPathModeEnum.ControlPointsAndEvents)
            {
                //find node to select
                int nodeCount = path.ControlPointList.Count;
                for (int i = 0; i < nodeCount; i++)
                {
                    // Points are grouped in threes per curve. Callers use i / 3 as the curve or
                    // end-point index, so index 7 belongs to curve 2.
                    PathPointType pointType = path.GetPointType(i);
                    //
                    if (_editor.IsDragAvailable
                        && _editor.Cursor.IsInCircle(
                            pos: GameCore.CurrentLevel.Camera.CurrentLayerPosToScreen(path.ControlPointList[i]),
                            radius: 24))
                    {
                        // End points can be picked on any path, but tangent handles only on
                        // CurrentPath, which is the only path whose handles are drawn.
                        if (pointType == PathPointType.EndPoint
                            || path == CurrentPath
                            )
                        {
                            SelectedPath = path;
                            _selectedPathControlPoint = i;
                            _editor.Cursor.Text = "Move"
                                + "[" + (i).ToString() + "] "
                                + Utils.FormatFloat2(path.ControlPointList[i].X)
                                + ", " + Utils.FormatFloat2(path.ControlPointList[i].Y);
                            //
                            if (GameInput.MousePressed(GameInput.MouseButton.Left))
                            {
                                _editor.SetDragAction(DragAction.MovePathPoint);
                                SetCurrentPathEventNode(path, null);
                                //
                                _editor.DragOffset = path.ControlPointList[i] - _cursorWorldPos;
                                _draggedPathControlPoint = i;
                            }
                            //
                            if (GameInput.SystemKeyPressed(Keys.Delete))
                            {
                                // Ctrl+Delete empties the whole path. Plain Delete removes only
                                // the curve that holds this point, for example curve 2 for point
                                // 7.
                                if (GameInput.ControlDown)
                                {
                                    path.Clear();
                                }
                                else
                                {
                                    path.RemoveCurve(i / 3);
                                }
                                // The key press is used up here so the editor doesn't also delete
                                // the object. The loop is left because the point list has just
                                // changed and nodeCount is stale.
                                _editor.DeleteObjectAllowed = false;
                                break;
                            }
                            _editor.SelectedDragAction = DragAction.MovePathPoint;
                        }
                    }
                }
            }
        }

        //event object selection
        public bool ParseLinkInput()
        {
            // With no current event node or no selected object there is nothing to link, and false
            // tells the caller the input was not handled.
            if (_editor.CurrentEventNode == null
                || _editor.SelectedObject == null)
            {
                return false;
            }
            //
            if (_editor.CurrentEventNode.LinkedObjectList != null
                && _editor.CurrentEventNode.LinkedObjectList.Contains(_editor.SelectedObject))
            {
                // Clicking an object already linked to the current node unlinks it, and clicking
                // any other object links it.
                _editor.CurrentEventNode.RemoveLinkedbject(_editor.SelectedObject);
            }
            else
            {
                _editor.CurrentEventNode.AddLinkedbject(_editor.SelectedObject);
            }
            return true;
        }

        //drag/sel
        public void SetCurrentPathEventNode(BezierPath path, BehaviorEventNode node)
        {
            // Passing a null path clears CurrentPath but leaves the editor's current object
            // unchanged. The event node is passed to the editor either way, even when it is null.
            CurrentPath = path;
            DraggedEventNode = node;
            if (CurrentPath != null)
            {
                _editor.SetCurrentObject(CurrentPath.MyObject);
            }
            //
            _editor.SetCurretEventNode(node);
        }

        //move endpoint
        private void MoveEndPoint(BezierPath path, int pointNumber, Vector2 offset)
        {
            // Moves the end point together with its neighbours, the handles on either side, so the
            // curve's tangents keep their shape. Indices are clamped to the list, so for point 0
            // only indices 0 and 1 move.
            for (int i = pointNumber - 1; i <= pointNumber + 1; i++)
            {
                if (i >= 0)
                {
                    if (i >= path.ControlPointList.Count)
                    {
                        break;
                    }
                    path.ControlPointList[i] = Vector2.Transform(path.ControlPointList[i], Matrix.CreateTranslation(offset.X, offset.Y, 0));
                }
            }
            // Path length is recomputed because sampling and node timing in DrawPath depend on it.
            path.CalculateLength();
        }

        //related to moving points
        private void UpdatePaths()
        {
            // Hover state is rebuilt from scratch every frame, and the early return below leaves
            // it empty.
            SelectedPath = null;
            SelectedEventNode = null;
            SelectedAngleEvent = null;
            //
            if (_editor.CurrentLayer == null
              || _editor.SelectedDragAction == DragAction.OnPanel //don't check panel
              || _editor.SelectedDragAction == DragAction.MoveTimeNode)
            {
                return; //skip
            }
            //
            if (_editor.IsShowPathEnabled)
            {
                foreach (GameObject o in _editor.CurrentLayer.GameObjectList)
                {
                    //active if is current 
                    if (o.MyPath != null)
                    {
                        GetPathSelected(o.MyPath);
                        if (SelectedPath == o.MyPath)
                        {
                            //
                            if (GameInput.MousePressed(GameInput.MouseButton.Left))
                            { 
                                // Clicking a hovered path also makes its owning object current.
                                _editor.SetCurrentObject(o);
                            }
                            break;
                        }
                    }
                }
            }
            else if (_editor.CurrentObject != null
               && _editor.CurrentObject.MyPath != null)
            {
                GetPathSelected(_editor.CurrentObject.MyPath);
                if (SelectedPath == _editor.CurrentObject.MyPath
                    && GameInput.MousePressed(GameInput.MouseButton.Left))
                {
                    _editor.SetCurrentObject(_editor.CurrentObject);

                }
            }
            //
            if (SelectedPath != null && SelectedPath.ControlPointList.Count == 0)
            {
                if (SelectedPath == CurrentPath)
                {
                    CurrentPath = null;
                }
                if (SelectedPath.MyObject != null)
                {
                    SelectedPath.MyObject.MyPath = null;
                }
                SelectedPath = null;
            }
            if (CurrentPath != null && CurrentPath.ControlPointList.Count == 0)
            {
                if (CurrentPath.MyObject != null)
                {
                    CurrentPath.MyObject.MyPath = null;
                }
                CurrentPath = null;
            }

            // A right click deselects the current event node. The press is then cancelled so later
            // handlers in the same frame don't act on it.
            if (GameInput.MousePressed(GameInput.MouseButton.Right)
                && _editor.CurrentEventNode != null)
            {
                SetCurrentPathEventNode(CurrentPath, null);
                //something deselected
                GameInput.CancelMousePressed();
            }

            //insert point
            if (_editor.CurrentObject != null && _editor.IsDragAvailable)
            {
                // The Insert hint is shown only when no timeline or angle handle is taking the
                // cursor.
                if (_editor.IsDragAvailable
                    && _editor.ToolTimeLine.CurrentTimeLine == null
                    && SelectedAngleEvent == null
                    )
                {
                    _editor.Cursor.Text = "<INS> to add path node";
                }
                //
                if (GameInput.SystemKeyPressed(Keys.Insert))
                {
                    // Inserting points requires control-point editing, so Events mode is switched
                    // to ControlPoints. ControlPointsAndEvents is left as it is.
                    if (Mode == ToolPathModeEnum.Events)
                    {
                        Mode = ToolPathModeEnum.ControlPoints;
                    }
                    // An object without a path gets a new one on its first Insert, which also
                    // becomes the current path.
                    if (_editor.CurrentObject.MyPath == null)
                    {
                        CurrentPath = _editor.CurrentObject.CreatePath();
                        _editor.CurrentObject.MyPath = CurrentPath;
                    }
                    // When the cursor is near the current path, the value from the previous
                    // DrawPath is positive and the curve is split there. Otherwise, including a
                    // time of exactly 0, a new curve is appended at the cursor.
                    if (_nearestNodeTime > 0)
                    {
                        CurrentPath.SplitAt(_nearestNodeTime);
                    }
                    else
                    {
                        CurrentPath.AddCurve(_cursorWorldPos, true, _editor.CurrentObject.Rotation);
                    }
                }
            }

            //move point
            if (GameInput.MouseDown(GameInput.MouseButton.Left))
            {
                if (CurrentPath != null
                    && _editor.DragAction == DragAction.MovePathPoint)
                {
                    // This is how far the point must move to sit at the cursor plus the grab
                    // offset. For example, a point at (100,50) grabbed with offset (0,0) and a
                    // cursor at (105,50) gives (5,0).
                    Vector2 offset = _cursorWorldPos -
                        CurrentPath.ControlPointList[_draggedPathControlPoint]
                        + _editor.DragOffset;
                    //
                    if (GameInput.ShiftDown)
                    {                        
                        // Holding Shift moves the whole path by the offset. A zero offset is
                        // skipped so the path isn't touched when the cursor hasn't moved.
                        if (offset != Vector2.Zero)
                        {
                            CurrentPath.Move(offset);
                        }
                    }
                    else
                    {
                        PathPointType pointType = CurrentPath.GetPointType(_draggedPathControlPoint);
                        // End points move together with their handles unless Ctrl is held. With
                        // Ctrl the end point falls into the handle branch, which has no pair for
                        // it and moves it alone.
                        if (pointType == PathPointType.EndPoint && !GameInput.ControlDown)
                        {
                            MoveEndPoint(CurrentPath, _draggedPathControlPoint, offset);
                        }
                        else if (!GameInput.AltDown)
                        {
                            // A ControlPoint1 at index k mirrors the ControlPoint2 at k-2 through
                            // the end point at k-1, and a ControlPoint2 at k mirrors k+2 through
                            // k+1. The bounds checks skip pairs that would fall outside the list.
                            int point2Num = -1;
                            Vector2 targetPoint;
                            if (pointType == PathPointType.ControlPoint1 && _draggedPathControlPoint >= 2)
                            {
                                point2Num = _draggedPathControlPoint - 2;
                                targetPoint = CurrentPath.ControlPointList[_draggedPathControlPoint - 1];
                            }
                            else if (pointType == PathPointType.ControlPoint2 && _draggedPathControlPoint < CurrentPath.ControlPointList.Count - 2)
                            {
                                point2Num = _draggedPathControlPoint + 2;
                                targetPoint = CurrentPath.ControlPointList[_draggedPathControlPoint + 1];
                            }
                            else
                            {
                                // Handles with no opposite partner, and end points reaching this
                                // branch, are simply placed at the cursor.
                                targetPoint = default(Vector2);
                                CurrentPath.ControlPointList[_draggedPathControlPoint] = _cursorWorldPos + _editor.DragOffset;
                            }

                            if (point2Num >= 0)
                            {
                                Vector2 pointOnCurve = targetPoint - CurrentPath.ControlPointList[_draggedPathControlPoint];
                                Vector2 pointOnCurve2 = targetPoint - CurrentPath.ControlPointList[point2Num];
                                // Ratio of the opposite handle's length to the dragged handle's
                                // length, measured before the move. If the dragged handle exactly
                                // overlaps the end point, this divides by zero.
                                float length = pointOnCurve2.Length() / pointOnCurve.Length();
                                CurrentPath.ControlPointList[_draggedPathControlPoint] = _cursorWorldPos + _editor.DragOffset;
                                // A handle dropped exactly on its end point would leave a zero
                                // direction vector, so it is nudged slightly off the point.
                                if (CurrentPath.ControlPointList[_draggedPathControlPoint] == targetPoint)
                                {
                                    CurrentPath.ControlPointList[_draggedPathControlPoint] += new Vector2(0.01f, 0.01f);
                                }
                                pointOnCurve = targetPoint - CurrentPath.ControlPointList[_draggedPathControlPoint];
                                //
                                if (GameInput.ControlDown)
                                {
                                    float length2 = (targetPoint - CurrentPath.ControlPointList[point2Num]).Length();
                                    pointOnCurve.Normalize();
                                    Vector2 v2 = targetPoint + pointOnCurve * length2;
                                    CurrentPath.ControlPointList[point2Num] = v2;
                                }
                                else
                                {
                                    // Without Ctrl, the length ratio is kept. For example, handles
                                    // 10 and 20 units long give a ratio of 2, and dragging the
                                    // first to 15 units places the opposite one 30 units out on
                                    // the other side.
                                    CurrentPath.ControlPointList[point2Num] = targetPoint + pointOnCurve * length;
                                }
                            }
                        }
                        //move single
                        else
                        {
                            // Alt moves only the dragged point and breaks the tangent symmetry.
                            CurrentPath.ControlPointList[_draggedPathControlPoint] = _cursorWorldPos + _editor.DragOffset;
                        }
                    }
                }
            }
            else
            {
                // When the mouse is released the drag ends. DrawPath checks this -1 before it
                // shows the add-node preview.
                _draggedPathControlPoint = -1;
            }

            // The editor's selected node is cleared only when neither this tool nor the timeline
            // tool hovers a node, so a timeline hover isn't overwritten.
            if (SelectedEventNode == null && _editor.ToolTimeLine.SelectedEventNode == null)
            {
                _editor.SetSelectedEventNode(null);
            }
        }

        //
        public void ParseInput()
        {
            // Delete removes the hovered node from the hovered path, or from the current path when
            // no path is hovered. A removed node that was current is also cleared as current.
            if (SelectedEventNode != null && GameInput.SystemKeyPressed(Keys.Delete))
            {
                (SelectedPath ?? CurrentPath).EventNodeList.Remove(SelectedEventNode);
                if (_editor.CurrentEventNode == SelectedEventNode)
                {
                    SetCurrentPathEventNode(CurrentPath, null);
                }
                SelectedEventNode = null;
                _editor.SetSelectedEventNode(null);
                // The Delete press is used up so the editor doesn't delete the selected object
                // too.
                _editor.DeleteObjectAllowed = false;
            }

            if (CurrentPath != null
                && Utils.IsNullOrEmpty(CurrentPath.EventNodeList) == false)
            {
                // Comma and period step through the current path's nodes only when the current
                // node is not a timeline node.
                if (_editor.CurrentEventNode == null
                    || _editor.CurrentEventNode.IsOnTimeLine == false)
                {
                    //prev node <comma>
                    if (_editor.KeyPressed(Keys.OemComma))
                    {
                        // Clearing the timeline's node first keeps the two tools from holding
                        // different current nodes.
                        _editor.ToolTimeLine.SetCurrentEventNode(null);
                        if (_editor.CurrentEventNode == null)
                        {
                            _editor.SetCurretEventNode(CurrentPath.EventNodeList[CurrentPath.EventNodeList.Count - 1]);
                        }
                        else
                        {
                            // IndexOf returns -1 for a node from another path, so index <= 0
                            // covers that case too and wraps to the last node, as it does from the
                            // first node.
                            int index = CurrentPath.EventNodeList.IndexOf(_editor.CurrentEventNode);
                            if (index <= 0)
                            {
                                _editor.SetCurretEventNode(CurrentPath.EventNodeList[CurrentPath.EventNodeList.Count - 1]);
                            }
                            else
                            {
                                _editor.SetCurretEventNode(CurrentPath.EventNodeList[index - 1]);
                            }
                        }
                    }

                    //next node <dot>
                    if (_editor.KeyPressed(Keys.OemPeriod))
                    {
                        _editor.ToolTimeLine.SetCurrentEventNode(null);
                        if (_editor.CurrentEventNode == null)
                        {
                            _editor.SetCurretEventNode(CurrentPath.EventNodeList[0]);
                        }
                        else
                        {
                            // Period wraps from the last node to the first. For a node not in the
                            // list, index -1 + 1 gives 0, which is also the first node.
                            int index = CurrentPath.EventNodeList.IndexOf(_editor.CurrentEventNode);
                            if (index >= CurrentPath.EventNodeList.Count - 1)
                            {
                                _editor.SetCurretEventNode(CurrentPath.EventNodeList[0]);
                            }
                            else
                            {
                                _editor.SetCurretEventNode(CurrentPath.EventNodeList[index + 1]);
                            }
                        }
                    }
                }
            }
        }

        //
        public void Update(float elapsedTime)
        {
            // The cursor position has to be refreshed before UpdatePaths, which uses it for
            // picking, inserting and dragging.
            _cursorWorldPos = _editor.Cursor.GetCurrentLayerPosition();
            UpdatePaths();

            //add-dragging node
            if (CurrentPath != null && _nearestNodeTime >= 0)
            {
                _editor.Cursor.Text = "Path pos: " + Utils.FormatDecimal1(_nearestNodeTime * 100.0f) + " %";
                if (DraggedEventNode != null)
                {
                    // The dragged node snaps to the nearest sampled time instead of following the
                    // exact cursor position.
                    DraggedEventNode.Time = _nearestNodeTime;
                }
                if (_editor.IsDragAvailable
                    || _editor.SelectedDragAction == DragAction.MovePathPoint)
                {
                    //
                    if (GameInput.SystemKeyPressed(Keys.E))
                    {
                        // The E key adds an event node at the nearest path time and switches
                        // ControlPoints mode to Events so the new node can be seen and picked. The
                        // new node is then made current.
                        if (Mode == ToolPathModeEnum.ControlPoints)
                        {
                            Mode = ToolPathModeEnum.Events;
                        }

                        BehaviorEventNode node = CurrentPath.AddEventNode(_nearestNodeTime);
                        node.SetObject(_editor.CurrentObject);
                        CurrentPath.RefreshEventNodes();
                        SetCurrentPathEventNode(CurrentPath, node);
                    }
                }
            }
            //
            if (GameInput.MouseDown(GameInput.MouseButton.Left) == false)
            {
                DraggedEventNode = null;
                DraggedAngleEvent = null;
            }
            //
            if (DraggedEventNode != null)
            {
                _editor.Cursor.Text = "Move node "
                    + "(" + Utils.FormatDecimal1(DraggedEventNode.Time * 100.0f) + " %)";
            }
            //
            if (_editor.SelectedDragAction != DragAction.OnPanel
                && _editor.SelectedDragAction != DragAction.OnPanelComponent
                && _editor.SelectedDragAction != DragAction.MoveTimeNode //exception
                && _editor.DragAction != DragAction.MoveTimeNode //exception
                && _nearestNodeTime >= 0)
            {
                _editor.SelectedDragAction = DragAction.PathManipulation;
            }
            // The value is reset after use, so only the next DrawPath can set a new nearest time.
            _nearestNodeTime = -1;
        }

        public void DrawTriggerPoint(GameObject go)
        {
            // A zero trigger point means the object has none. In game mode, objects with
            // IsTriggerFree are not drawn.
            if (go.TriggerPoint == Vector2.Zero
                || (GameCore.IsEditorEnabled == false 
                    && go.IsTriggerFree))
            {
                return;
            }
            // Lines are drawn in screen space with an identity matrix, so both end points are
            // converted through the camera first.
            _editor.LineBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
            Vector2 triggerScreenPoint = go.MyLevel.Camera.CurrentLayerPosToScreen(go.TriggerPoint);
            Vector2 objPoint = go.MyLevel.Camera.CurrentLayerPosToScreen(
                   go.WorldTransformation.Position);
            _editor.LineBatch.DrawLine(objPoint, triggerScreenPoint,
                new Color(0, 200, 0, 100));
            _editor.LineBatch.DrawLine(
                triggerScreenPoint + new Vector2(0, 50),
                triggerScreenPoint + new Vector2(0, -50),
                new Color(0, 200, 0, 90)
                );
            //
            Transformation trans = Transformation.CreateByPosition(
                pos: triggerScreenPoint
                );
            //
            if (go == _editor.SelectedTriggerPointObject
                && _editor.DragAction == DragAction.MoveTriggerPoint)
            {
                // Color and scale show the state: magenta at 1.25x while dragging, orange at 1.5x
                // while hovered, green otherwise. The shared renderer's color and frame are set on
                // every call because other draws change them.
                _pathSpriteRenderer.Color = new Color(255, 50, 240);
                trans.Scale *= 1.25f;
            }
            else if (go == _editor.SelectedTriggerPointObject
                && _editor.SelectedDragAction == DragAction.MoveTriggerPoint)
            {
                _pathSpriteRenderer.Color = new Color(255, 200, 0);
                trans.Scale *= 1.5f;
            }
            else
            {
                _pathSpriteRenderer.Color = new Color(0, 255, 20);
            }
            _pathSpriteRenderer.Frame = 0;
            // The line batch is ended before the sprite batch begins, so the two batches never
            // overlap.
            _editor.LineBatch.End();
            //
            _spriteBatch.Begin(transformMatrix: null);
            _pathSpriteRenderer.Draw(trans, _spriteBatch, BlendModeEnum.Normal);
            _spriteBatch.End();
        }

        //node angle control
        private void UpdateNodeAngleControl(BehaviorEventNode node, Vector2 nodePos)
        {
            // Only a PathRider event named angle, with a value other than the default, has a
            // handle. DrawNodeAngleControl uses the same lookup so the drawn handle matches the
            // hit area.
            BehaviorEvent angleEvent = node.EventList.FindAll(o => Utils.Equals(o.BehaviorId, "PathRider"))
                .Find(p => Utils.Equals(p.Name, "angle") && p.ValueInt != NODE_ANGLE_DEFAULT);
            //
            if (angleEvent != null)
            {
                // The handle sits 100 units scaled by the camera zoom from the node, along the
                // stored angle in degrees. Its on-screen distance therefore follows the zoom.
                float angle = Utils.DegToRad(angleEvent.ValueInt);
                //
                Vector2 m = nodePos + Utils.GetVelocityVector2(100.0f * GameCore.CurrentLevel.Camera.Zoom, angle);
                //
                if (_editor.Cursor.IsInCircle(m, 20))
                {
                    SelectedAngleEvent = angleEvent;
                    if (GameInput.MousePressed(GameInput.MouseButton.Left))
                    {
                        DraggedAngleEvent = angleEvent;
                    }
                }
                //
                if (DraggedAngleEvent == angleEvent)
                {
                    // While dragging, the angle is set to the direction from the node to the
                    // cursor. It is converted to degrees and truncated to an integer, so fractions
                    // of a degree are lost.
                    angleEvent.ValueInt = (int)Utils.RadToDeg(
                        Utils.GetRotationTo(nodePos, _editor.Cursor.Position, 0f)
                        );
                }
            }
        }
        /// <summary>
        /// Draws into _spriteBatch without calling Begin, so it relies on the caller, DrawPath,
        /// having already begun that batch.
        /// </summary>
        private void DrawNodeAngleControl(BehaviorEventNode node, Vector2 nodePos)
        {
            BehaviorEvent angleEvent = node.EventList.FindAll(o => Utils.Equals(o.BehaviorId, "PathRider"))
                .Find(p => Utils.Equals(p.Name, "angle") && p.ValueInt != NODE_ANGLE_DEFAULT);
            //
            if (angleEvent != null)
            {
                float angle = Utils.DegToRad(angleEvent.ValueInt);
                //
                _editor.LineBatch.Begin(BlendState.NonPremultiplied, Matrix.Identity);
                Vector2 m = nodePos + Utils.GetVelocityVector2(100.0f * GameCore.CurrentLevel.Camera.Zoom, angle);
                Color c1, c2;
                // Orange means dragging, yellow means hovered, and blue means idle. c1 colors the
                // line and c2 colors the arrow sprite.
                if (DraggedAngleEvent == angleEvent)
                {
                    c1 = new Color(255, 100, 0, 200);
                    c2 = new Color(255, 100, 0);
                }
                else if (SelectedAngleEvent == angleEvent)
                {
                    c1 = new Color(255, 255, 50, 200);
                    c2 = new Color(255, 255, 50);
                }
                else
                {
                    c1 = new Color(50, 90, 200, 200);
                    c2 = new Color(100, 200, 255);
                }
                _editor.LineBatch.DrawLine(nodePos, m, c1);
                _editor.LineBatch.End();
                //
                Transformation trans = Transformation.CreateByPosition(m);
                // The arrow sprite is rotated to the same angle as the line, so it points away
                // from the node.
                trans.Rotation = angle;
                _pathSpriteRenderer.Frame = 5;
                _pathSpriteRenderer.Color = c2;
                _pathSpriteRenderer.Draw(trans, _spriteBatch, BlendModeEnum.Normal);
            }
        }

        //draw
        private void DrawEventNodes(BezierPath path)
        {
            //nodes
            foreach (BehaviorEventNode node in path.EventNodeList)
            {
                // The drawn position adds the object's PathOscilation, and nodes off screen are
                // skipped entirely, including their labels and links.
                Vector2 point = path.GetPosition(node.Time);
                point += path.MyObject.PathOscilation;
                if (path.MyObject.MyCamera.IsPointOnScreen(point))
                {
                    Vector2 screenPoint = GameCore.CurrentLevel.Camera.CurrentLayerPosToScreen(point);
                    // Scales are multiplied in front of the translation, so each node grows around
                    // its own center.
                    Matrix scaleMatrix = Matrix.CreateTranslation(screenPoint.X, screenPoint.Y, 0);
                    //
                    if (node.ErrorCount > 0)
                    {
                        _pathSpriteRenderer.Color = new Color(255, 0, 0, 255);
                        scaleMatrix = Matrix.CreateScale(1.2f) * scaleMatrix;
                    }
                    else if (DraggedEventNode == node)
                    {
                        if (node.Time == 0)
                        {
                            _pathSpriteRenderer.Color = new Color(240, 255, 180, 255);
                            scaleMatrix = Matrix.CreateScale(1.75f) * scaleMatrix;
                        }
                        else
                        {
                            _pathSpriteRenderer.Color = new Color(70, 255, 180, 255);
                            scaleMatrix = Matrix.CreateScale(1.5f) * scaleMatrix;
                        }
                    }
                    else if (SelectedEventNode == node)
                    {
                        if (node.Time == 0)
                        {
                            _pathSpriteRenderer.Color = new Color(255, 255, 150, 255);
                        }
                        else
                        {
                            _pathSpriteRenderer.Color = new Color(0, 255, 255, 230);
                        }
                        scaleMatrix = Matrix.CreateScale(1.5f) * scaleMatrix;
                    }
                    else if (node == _editor.CurrentEventNode)
                    {
                        if (node.Time == 0)
                        {
                            _pathSpriteRenderer.Color = new Color(255, 240, 160, 255);
                            scaleMatrix = Matrix.CreateScale(1.4f) * scaleMatrix;
                        }
                        else
                        {
                            _pathSpriteRenderer.Color = new Color(70, 240, 200, 255);
                            scaleMatrix = Matrix.CreateScale(1.25f) * scaleMatrix;
                        }
                    }
                    //passed node
                    else if (node.Time <= path.MyObject.PathTime && GameCore.IsEditorEnabled == false)
                    {
                        _pathSpriteRenderer.Color = new Color(100, 100, 100, 150);
                    }
                    else if (node.Time == 0)
                    {
                        _pathSpriteRenderer.Color = new Color(255, 255, 0, 255);
                        scaleMatrix = Matrix.CreateScale(1.25f) * scaleMatrix;
                    }
                    else if (Utils.IsNullOrEmpty(node.EventList))
                    {
                        _pathSpriteRenderer.Color = new Color(150, 150, 150, 200);
                    }
                    else
                    {
                        _pathSpriteRenderer.Color = new Color(0, 255, 0, 200);
                    }
                    //
                    if (GameCore.IsEditorEnabled == false || Mode == ToolPathModeEnum.ControlPoints)
                    {
                        scaleMatrix = Matrix.CreateScale(0.6f) * scaleMatrix;
                    }
                    //
                    _pathSpriteRenderer.Frame = 2;
                    _pathSpriteRenderer.Draw(scaleMatrix, _spriteBatch, 0, BlendModeEnum.Normal);
                    //
                    int nodeCount = path.GetEventNodeCount(node.Time);
                    if (nodeCount > 1)
                    {
                        Editor.Font.Write(
                            _spriteBatch,
                            nodeCount.ToString(), screenPoint.X + 12, screenPoint.Y - 6,
                            Color.Yellow, TextAlign.Center, 0
                            );
                    }

                    //angle control
                    if (_editor.CurrentObject != null
                        && _editor.CurrentObject.MyPath != null)
                    {
                        DrawNodeAngleControl(node, screenPoint);
                    }

                    //node.NodeTimeLine
                    if (node.TimeLine != null)
                    {
                        // In game mode, a node's timeline is hidden once the object has passed
                        // that node.
                        if (node.Time >= path.MyObject.PathTime || GameCore.IsEditorEnabled)
                        {
                            _editor.ToolTimeLine.Draw(screenPoint, node.TimeLine, 0, Vector2.Zero);
                        }
                    }
                    //linked object
                    if (node.LinkedObjectList != null)
                    {
                        // Each linked object gets a line from the node to its world position,
                        // drawn in screen space.
                        _editor.LineBatch.Begin(BlendState.NonPremultiplied, Matrix.Identity);
                        //draw linked object line
                        foreach (GameObject collObj in node.LinkedObjectList)
                        {
                            Vector2 collObjScreenPos = GameCore.CurrentLevel.Camera.CurrentLayerPosToScreen(collObj.WorldPosition);
                            _editor.LineBatch.DrawLine(screenPoint, collObjScreenPos, new Color(50, 190, 255, 150));
                        }
                        _editor.LineBatch.End();
                    }
                }
            }
        }

        //draw the path
        public void DrawPath(BezierPath path, GameObject relativeToObject)
        {
            // A path without an owning object has no oscillation or camera to draw with, so it is
            // skipped.
            if (path.MyObject == null)
            {
                return;
            }
            Color lineColor;
            // Path lines use the level matrix, so the segments below stay in world coordinates,
            // unlike the handles, which are drawn in screen space.
            _editor.LineBatch.Begin(BlendState.AlphaBlend, GameCore.LevelMatrix);
            if (GameCore.IsEditorEnabled == false)
            {
                if (path.MyObject.PathFollowMode != PathFollowModeEnum.NoMove)
                {
                    lineColor = new Color(200, 0, 200, 150);
                }
                else
                {
                    lineColor = new Color(100, 100, 100, 150);
                }
            }
            else if (_editor.CurrentTool == EditorToolEnum.Path)
            {
                if (path == CurrentPath)
                {
                    lineColor = new Color(200, 0, 200, 230);
                }
                else if (path == SelectedPath)
                {
                    lineColor = new Color(255, 10, 10, 220);
                }
                else if (_editor.IsShowPathEnabled == false)
                {
                    lineColor = new Color(110, 100, 100, 130);
                }
                else
                {
                    lineColor = new Color(190, 0, 0, 180);
                }
            }
            else if (_editor.IsShowPathEnabled)
            {
                //
                if (_editor.CurrentObject == path.MyObject)
                {
                    lineColor = new Color(150, 0, 150, 100);
                }
                else
                {
                    lineColor = new Color(120, 100, 100, 150);
                }
            }
            else
            {
                if (_editor.CurrentObject == path.MyObject)
                {
                    lineColor = new Color(150, 0, 150, 80);
                }
                else 
                {
                    lineColor = new Color(100, 80, 80, 50);
                }
            }

            float time = 0.0f;
            Vector2 v2 = Vector2.Zero;
            bool isLastSample = false;
            float nearestDistance = float.MaxValue;

            float offset;
            float lengthSinceLine = 0.0f;
            // The current path is sampled every 1 unit for a precise nearest-time search, and
            // other paths every PATH_DRAW_OFFSET. Segments are still emitted only about every
            // PATH_DRAW_OFFSET, so the current path takes about 20 samples per drawn segment.
            if (CurrentPath == path)
            {
                offset = 1.0f;
            }
            else
            {
                offset = PATH_DRAW_OFFSET;
            }

            // The iteration cap guards against a step that never reaches the end. Time is clamped
            // to 1 so the last sample lands exactly on the path end.
            for (int i = 0; i < 99999; i++)
            {
                if (time >= 1.0f)
                {
                    isLastSample = true;
                    time = 1.0f;
                }
                Vector2 point = path.GetPosition(time);
                point += path.MyObject.PathOscilation;
                lengthSinceLine += offset;
                // The first sample only sets the segment start. A segment is drawn once enough
                // distance has built up, or on the last sample.
                if (i == 0)
                {
                    v2 = point;
                }
                else if (lengthSinceLine >= PATH_DRAW_OFFSET || isLastSample)
                {
                    lengthSinceLine = 0f;
                    if (path.MyObject != null
                        && path.MyObject.MyCamera.IsPointOnScreen(point))
                    {
                        _editor.LineBatch.DrawLine(v2, point, lineColor);
                    }
                    v2 = point;
                }

                //
                if (_editor.SelectedDragAction != DragAction.OnPanel
                    && _editor.SelectedDragAction != DragAction.OnPanelComponent
                    && _editor.SelectedDragAction != DragAction.MoveTimeNode //exception
                    && _editor.DragAction != DragAction.MoveTimeNode //exception
                    && path == CurrentPath
                    && DraggedAngleEvent == null
                    )
                {
                    // While a control point is hovered, the nearest time snaps to the end-point
                    // time of its curve, index / 3.
                    if (_selectedPathControlPoint >= 0)
                    {
                        _nearestNodeTime = path.GetEndPointTime(_selectedPathControlPoint / 3);
                    }
                    else
                    {
                        float distance;
                        // While dragging a node, distance is measured from the grabbed point, so
                        // the node doesn't jump by its grab offset.
                        if (_editor.DragAction == DragAction.MovePathNode && DraggedEventNode != null)
                        {
                            distance = Vector2.Distance(_cursorWorldPos + _editor.DragOffset, point);
                        }
                        else
                        {
                            distance = Vector2.Distance(_cursorWorldPos, point);
                        }
                        if (nearestDistance > distance)
                        {
                            nearestDistance = distance;
                            // nearestDistance tracks the overall minimum. A time is accepted only
                            // within NEAREST_NODE_RADIUS, except that a dragged node takes any
                            // nearest sample.
                            if (nearestDistance < NEAREST_NODE_RADIUS || DraggedEventNode != null)
                            {
                                _nearestNodeTime = time;
                            }
                        }
                    }
                }
                else if (path == CurrentPath)
                {
                    // For the current path, blocked input clears the nearest time so nothing gets
                    // inserted or previewed.
                    _nearestNodeTime = -1f;
                }
                time = path.GetNextPositionTime(time, offset);
                if (isLastSample)
                {
                    break;
                }
            }
            _editor.LineBatch.End();
            // Nodes and handles appear only when all paths are shown, when drawing for the current
            // object, or in game mode with DebugPath turned on.
            if (_editor.IsShowPathEnabled
                || relativeToObject == _editor.CurrentObject
                || GameCore.IsEditorEnabled == false && Options.DebugPath)
            {
                // The sprite batch opens here without a matrix. DrawEventNodes and
                // DrawNodeAngleControl draw into it, and it closes at the end of this block.
                _spriteBatch.Begin();
                DrawEventNodes(path);
                //draw node
                if (GameCore.IsEditorEnabled)
                {
                    if (Mode == ToolPathModeEnum.ControlPoints
                        || Mode == ToolPathModeEnum.ControlPointsAndEvents)
                    {
                        _editor.LineBatch.Begin(BlendState.NonPremultiplied, Matrix.Identity);

                        // v2 is reused here as the previous control point, so connecting lines can
                        // be drawn between neighbours.
                        int pointCount = path.ControlPointList.Count;
                        for (int i = 0; i < pointCount; i++)
                        {
                            Vector2 nextControlPoint = path.ControlPointList[i];
                            nextControlPoint += path.MyObject.PathOscilation;

                            if (path.MyObject != null
                                && !path.MyObject.MyCamera.IsPointOnScreen(nextControlPoint))
                            {
                                // Off-screen points are not drawn but still become the previous
                                // point for the next connecting line.
                                v2 = nextControlPoint;
                            }
                            else
                            {
                                Vector2 vnextControlPointScreenPoint = GameCore.CurrentLevel.Camera.CurrentLayerPosToScreen(nextControlPoint);
                                Vector2 vCurrentControlPointScreenPoint = GameCore.CurrentLevel.Camera.CurrentLayerPosToScreen(v2);
                                PathPointType nextPointType = path.GetPointType(i);
                                // Lines run from each end point to its handles: previous to
                                // ControlPoint1 and ControlPoint2 to the end point. The
                                // ControlPoint1 to ControlPoint2 span is skipped.
                                if (i > 0 && nextPointType != PathPointType.ControlPoint2 && path == CurrentPath)
                                {
                                    _editor.LineBatch.DrawLine(
                                        vnextControlPointScreenPoint,
                                        vCurrentControlPointScreenPoint,
                                        new Color(180, 170, 150, 150));
                                }

                                // For paths of other objects, only grey end points are drawn and
                                // handles are skipped.
                                if (relativeToObject != path.MyObject)
                                {
                                    _pathSpriteRenderer.Frame = 1;
                                    _pathSpriteRenderer.Color= new Color(160, 160, 160, 200);
                                    if (nextPointType != PathPointType.EndPoint)
                                    {
                                        continue;
                                    }
                                }
                                else if (nextPointType == PathPointType.EndPoint)
                                {
                                    if (path == CurrentPath)
                                    {
                                        _pathSpriteRenderer.Color = new Color(255, 0, 255);
                                    }
                                    else
                                    {
                                        _pathSpriteRenderer.Color = new Color(255, 0, 0);
                                    }
                                    _pathSpriteRenderer.Frame = 1;
                                }
                                else
                                {
                                    if (path != CurrentPath)
                                    {
                                        continue; // relative to obj
                                    }
                                    _pathSpriteRenderer.Frame = 0;
                                    _pathSpriteRenderer.Color = new Color(255, 240, 0);
                                }
                                //
                                Matrix m = Matrix.CreateTranslation(
                                    vnextControlPointScreenPoint.X, vnextControlPointScreenPoint.Y, 0);
                                // End-point sprites are rotated to the path direction at that end
                                // point's time.
                                if (nextPointType == PathPointType.EndPoint)
                                {
                                    m = Matrix.CreateRotationZ(
                                        path.GetDirection(
                                        path.GetEndPointTime(i / 3)))
                                        * m;
                                }
                                // The hovered control point is enlarged 1.5 times.
                                if (path == SelectedPath && _selectedPathControlPoint == i)
                                {
                                    m = Matrix.CreateScale(1.5f) * m;
                                }
                                _pathSpriteRenderer.Draw(m, _spriteBatch, 0, BlendModeEnum.Normal);
                                v2 = nextControlPoint;
                            }
                        }
                        _editor.LineBatch.End();
                    }                           
                }
                // A cyan marker previews where Insert or E would act. It is shown only when no
                // node or control point is hovered or dragged.
                if (GameCore.IsEditorEnabled
                       && _nearestNodeTime >= 0
                       && SelectedEventNode == null && DraggedEventNode == null //deselect event node while adding
                       && _draggedPathControlPoint < 0 && _selectedPathControlPoint < 0 //deselect event node while adding
                       && path == CurrentPath
                       && _nearestNodeTime >= 0
                       )
                {
                    Vector2 point = path.GetPosition(_nearestNodeTime);
                    point += path.MyObject.PathOscilation;
                    //
                    Vector2 screenPoint = GameCore.CurrentLevel.Camera.CurrentLayerPosToScreen(point);
                    Matrix matrix = Matrix.CreateTranslation(screenPoint.X, screenPoint.Y, 0);
                    _pathSpriteRenderer.Color = new Color(0, 255, 255, 220);
                    _pathSpriteRenderer.Frame = 0;
                    _pathSpriteRenderer.Draw(matrix, _spriteBatch, 0, BlendModeEnum.Normal);
                }
                //game mode
                if (GameCore.IsEditorEnabled == false)
                {
                    // In game mode, a marker shows the object's current position on its path, grey
                    // when its follow mode is NoMove.
                    Vector2 point = path.GetPosition(path.MyObject.PathTime);
                    point += path.MyObject.PathOscilation;
                    //
                    Vector2 screenPoint = GameCore.CurrentLevel.Camera.CurrentLayerPosToScreen(point);
                    Matrix matrix = Matrix.CreateTranslation(screenPoint.X, screenPoint.Y, 0);
                    //
                    if (path.MyObject.PathFollowMode == PathFollowModeEnum.NoMove)
                    {
                        _pathSpriteRenderer.Color = new Color(150, 150, 150, 150);
                    }
                    else
                    {
                        _pathSpriteRenderer.Color = new Color(0, 255, 255, 220);
                    }
                    _pathSpriteRenderer.Frame = 0;
                    _pathSpriteRenderer.Draw(matrix, _spriteBatch, 0, BlendModeEnum.Normal);
                }
                _spriteBatch.End();
            }
        }
    }
}
