/*
 * Edits an ordered chain of vertices belonging to one GameObject and turns it into that object's
 * edge rigid body. EditorVertex holds a position in the object's own space and maps it to world
 * space through the object's WorldMatrix. ToolEdge owns the vertex list, handles mouse and
 * keyboard input in Update and renders the chain in Draw. Pressing Space passes the list to
 * BuildEdeBody and returns the editor to the object tool; BuildVerticesFromEdgeBody loads an
 * existing body back into the list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
    public class EditorVertex
    {
        public Vector2 Position;

        public EditorVertex(Vector2 position)
        {
            Position = position;
        }

        public Vector2 GetWorldPosition(Matrix worldMatrix)
        {
            return Vector2.Transform(Position, worldMatrix);
        }
    }

    public class ToolEdge
    {
        public List<EditorVertex> VertexList;
        public EditorVertex SelectedVertex;
        public EditorVertex CurrentVertex;

        public GameObject MyObject;

        Editor _editor;
        LineBatch _lineBatch;


        public ToolEdge(Editor editor, GameObject gameObject)
        {
            _editor = editor;
            _lineBatch = new LineBatch(GameCore.GraphicsDeviceStatic);
            MyObject = gameObject;
            VertexList = new List<EditorVertex>();
        }

        /// <summary>
        /// Ctrl-click passes toFirst, so the chain can grow from either end.
        /// </summary>
        public void AddVertex(Vector2 position, bool toFirst)
        {
            EditorVertex vertex = new EditorVertex(position);
            if (toFirst)
            {
                VertexList.Insert(0, vertex);
            }
            else
                VertexList.Add(vertex);
        }

        /// <summary>
        /// Creates the rigid body on demand, then passes positions in list order, so placement
        /// order becomes segment order.
        /// </summary>
        public void BuildEdeBody()
        {
            if(MyObject.RigidBody == null)
            {
                MyObject.CreateRigidBody();
            }

            List<Vector2> vertices = new List<Vector2>();
            foreach (var v in VertexList)
            {
                vertices.Add(v.Position);
            }

            MyObject.RigidBody.BuildEdgeBody(vertices);
        }


        /// <summary>
        /// Clears first, so a null body or one without edge vertices leaves an empty chain. Each
        /// vertex goes through MyObject.GetRelativePosition, the same conversion Update applies to
        /// cursor positions.
        /// </summary>
        public void BuildVerticesFromEdgeBody(RigidBody body)
        {
            VertexList.Clear();
            if (body == null)
                return;
            var vertices = body.GetEdgeVertexList();
            if(vertices != null)
                foreach(var v in vertices)
                    AddVertex(MyObject.GetRelativePosition(v), false);
        }

        public void Update(float elapsedTime)
        {
            Vector2 position = _editor.Cursor.GetCurrentLayerPosition();

            // Hit test runs from the last vertex backwards and stops at the first one within 6
            // units, so where vertices overlap the most recently appended one wins, and Delete
            // removes only that one.
            SelectedVertex = null;
            for (int i = VertexList.Count - 1; i >= 0; i--)
            {
                EditorVertex v = VertexList[i];
                if (Vector2.Distance(v.GetWorldPosition(MyObject.WorldMatrix), position) < 6)
                {
                    SelectedVertex = v;
                    _editor.Cursor.Text = "Select vertex";

                    if (GameInput.SystemKeyPressed(Keys.Delete))
                    {
                        VertexList.RemoveAt(i);
                    }
                    break;
                }
            }

            // A grab starts only on the frame the left button goes down over a vertex and lasts
            // until release; moving onto a vertex with the button already held does not grab it.
            if (GameInput.MouseDown(GameInput.MouseButton.Left))
            {
                if (SelectedVertex != null && GameInput.MousePressed(GameInput.MouseButton.Left))
                    CurrentVertex = SelectedVertex;
            }
            else
            {
                CurrentVertex = null;
            }

            if (CurrentVertex != null)
            {
                CurrentVertex.Position = MyObject.GetRelativePosition(position);
                _editor.DragAction = DragAction.PaintEdge;
            }
            
            // Commits the chain: the body is rebuilt from the current list, the object is flagged
            // as having an edge, its visibility rectangle is recomputed and the physics world
            // applies the changes.
            if (!GameInput.ControlDown && GameInput.SystemKeyPressed(Keys.Space))
            {
                _editor.SetTool(EditorToolEnum.Object);
                BuildEdeBody();

                MyObject.HasEdge = true;
                MyObject.UpdateVisibilityRect();

                _editor.CurrentObject = MyObject;

                GameCore.CurrentLevel.PhysWorld.ProcessChanges();
            }
            // Fallback hint, used only when nothing earlier this frame, such as hovering a vertex,
            // set the cursor text.
            if (_editor.Cursor.Text == null)
                _editor.Cursor.Text = "Add edge vertex";

            if (_editor.IsDragAvailable && GameInput.MousePressed(GameInput.MouseButton.Left))
            {
                AddVertex(MyObject.GetRelativePosition(position), GameInput.ControlDown);
                _editor.DragAction = DragAction.PaintEdge;
            }

            if (_editor.SelectedDragAction == DragAction.None)
                _editor.SelectedDragAction = DragAction.PaintEdge;
        }

        public void Draw()
        {
            EditorVertex prevVertex = null;
            // Gizmos use the sprite batch in level space while segments use the line batch in
            // viewport space; both stay open across the loop.
            _editor.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, GameCore.LevelMatrix);
            _editor.ObjectTransformGizmoRenderer.Frame = 1;

            _lineBatch.Begin(BlendState.Additive, GameCore.ViewPortMatrix);
            int i = 0;
            foreach (EditorVertex v in VertexList)
            {
                i++;
                Vector2 position = v.GetWorldPosition(MyObject.WorldMatrix);
                if (prevVertex != null)
                {
                    _lineBatch.DrawLine(prevVertex.GetWorldPosition(MyObject.WorldMatrix), position, Color.Yellow);
                }

                // Green marks the end a click would extend: the last vertex normally, the first
                // while Ctrl is held, matching AddVertex's toFirst flag.
                if ((i == VertexList.Count && !GameInput.ControlDown) || (i == 1 && GameInput.ControlDown))
                    _editor.ObjectTransformGizmoRenderer.Color = Color.Green;
                else if (SelectedVertex == v)
                {
                    _editor.ObjectTransformGizmoRenderer.Color = Color.White;
                }
                else
                {
                    _editor.ObjectTransformGizmoRenderer.Color = Color.Gray;
                }

                _editor.ObjectTransformGizmoRenderer.Draw(Transformation.CreateByPosition(position), _editor.SpriteBatch);

                prevVertex = v;
            }


            _editor.SpriteDrawEnd();
            _lineBatch.End();
        }
    }
}
