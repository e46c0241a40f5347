using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Editor
{
    /// <summary>
    /// Tool or editing polygon
    /// </summary>
    public class ToolPolygon
    {
        /// <summary>
        /// Vertex that pickers cursor
        /// </summary>
        public int SelectedVertexIndex;
        /// <summary>
        /// Currently dragged vertex
        /// </summary>
        public int CurrentVertexIndex;

        GameObject _currentObject;
        GameObject _selectedObject;
        Editor _editor;
        LineBatch _lineBatch;

        public ToolPolygon(Editor editor)
        {
            _editor = editor;
            _lineBatch = new LineBatch(GameCore.GraphicsDeviceStatic);
        }

        public void Begin()
        {
            SelectedVertexIndex = -1;
            _selectedObject = null;
        }

        public void Update(GameObject go, float elapsedTime)
        {
            if(go == null || go.PolygonRenderer == null)
            {
                return;
            }

            // Picking vertex
            for (int i = go.PolygonRenderer.VertexList.Count - 1; i >= 0; i--)
            {
                if(i % 2 == 0 && i > 0 && i != go.PolygonRenderer.VertexList.Count - 2 && go.PolygonRenderer.IsTopEdgeOnly)
                {
                    go.PolygonRenderer.VertexList[i].Position = go.PolygonRenderer.TopVertexList[i + 1];
                    continue;
                }

                Microsoft.Xna.Framework.Vector2 pos = _editor.CurrentLayer.MyLevel.Camera.CurrentLayerPosToScreen(Microsoft.Xna.Framework.Vector2.Transform(go.PolygonRenderer.VertexList[i].Position, go.WorldMatrix));
                float dist = Microsoft.Xna.Framework.Vector2.Distance(pos, _editor.Cursor.Position);
                if (_editor.IsDragAvailable && dist < 8)
                {
                    SelectedVertexIndex = i;
                    _selectedObject = go;
                    _editor.Cursor.Text = string.Format("Select vertex {0}", i);
                    _editor.SelectedDragAction = DragAction.MoveVertex;
                    break;
                }
            }

            

            // Sub operation with selected object
            if (go == _selectedObject)
            {
                // Switch top/bottom edge
                if(GameInput.SystemKeyPressed(Microsoft.Xna.Framework.Input.Keys.E))
                {
                    if(SelectedVertexIndex % 2 == 0)
                    {
                     
                        go.PolygonRenderer.IsBottomEnabled = !go.PolygonRenderer.IsBottomEnabled;
                        if (go.PolygonRenderer.IsBottomEnabled)
                        {
                            go.PolygonRenderer.RecalculateData();
                        }
                    }
                    else
                    {
                        go.PolygonRenderer.IsTopEnabled = !go.PolygonRenderer.IsTopEnabled;
                        if (go.PolygonRenderer.IsTopEnabled)
                        {
                            go.PolygonRenderer.RecalculateData();
                        }
                    }
                   
                }

                // Remove pair of vertex
                if (SelectedVertexIndex >= 0 && ((GameInput.SystemKeyPressed(Microsoft.Xna.Framework.Input.Keys.Delete)) || (GameInput.SystemKeyPressed(Microsoft.Xna.Framework.Input.Keys.V) && GameInput.ControlDown)) && go.PolygonRenderer.VertexList.Count > 4)
                {
                    int rg = SelectedVertexIndex;
                    if(rg %2 == 0)
                    {
                        rg += 1;
                    }

                    if(rg > 0 && rg <= go.PolygonRenderer.VertexList.Count -1)
                    {
                        go.PolygonRenderer.RemoveVertex(rg);
                        go.PolygonRenderer.RemoveVertex(rg - 1);
                        go.PolygonRenderer.RecalculateData();
                        SelectedVertexIndex = -1;
                        CurrentVertexIndex = -1;
                    }
                }
                // Add new pair of vertex
                else if (SelectedVertexIndex >= 0 && ((GameInput.SystemKeyPressed(Microsoft.Xna.Framework.Input.Keys.Insert)) || GameInput.SystemKeyPressed(Microsoft.Xna.Framework.Input.Keys.V) && GameInput.ControlDown == false))
                {
                    int rg = SelectedVertexIndex;
                    if (rg % 2 == 0)
                    {
                        rg += 1;
                    }

                    if (rg > 0 && rg < go.PolygonRenderer.VertexList.Count - 1)
                    {
                        Microsoft.Xna.Framework.Vector2 a = go.PolygonRenderer.VertexList[rg].Position + (go.PolygonRenderer.VertexList[rg + 2].Position - go.PolygonRenderer.VertexList[rg].Position) / 2;
                        Microsoft.Xna.Framework.Vector2 b = go.PolygonRenderer.VertexList[rg - 1].Position + (go.PolygonRenderer.VertexList[rg + 1].Position - go.PolygonRenderer.VertexList[rg - 1].Position) / 2;
                        
                        go.PolygonRenderer.AddVertex(a, rg + 1);
                        go.PolygonRenderer.AddVertex(b, rg + 1);
                        go.PolygonRenderer.RecalculateData();
                    }
                    else if(rg >= go.PolygonRenderer.VertexList.Count -1)
                    {
                        if(go.PolygonRenderer.VertexList.Count >= 4)
                        {
                            Microsoft.Xna.Framework.Vector2 a = go.PolygonRenderer.VertexList[rg].Position + (go.PolygonRenderer.VertexList[rg].Position - go.PolygonRenderer.VertexList[rg - 2].Position);
                            Microsoft.Xna.Framework.Vector2 b = go.PolygonRenderer.VertexList[rg - 1].Position + (go.PolygonRenderer.VertexList[rg - 1].Position - go.PolygonRenderer.VertexList[rg - 3].Position);

                            go.PolygonRenderer.AddVertex(b, -1);
                            go.PolygonRenderer.AddVertex(a, -1);
                        }
                        else
                        {
                            go.PolygonRenderer.AddVertex(go.PolygonRenderer.VertexList[rg - 1].Position + new Microsoft.Xna.Framework.Vector2(100, 0), -1);
                            go.PolygonRenderer.AddVertex(go.PolygonRenderer.VertexList[rg].Position + new Microsoft.Xna.Framework.Vector2(100, 0), -1);
                        }
                        

                        go.PolygonRenderer.RecalculateData();
                    }
                }
            }

            // Grag op
            if(GameInput.MouseDown(GameInput.MouseButton.Left))
            {
                if(go == _selectedObject && SelectedVertexIndex >= 0 && GameInput.MousePressed(GameInput.MouseButton.Left))
                {
                    CurrentVertexIndex = SelectedVertexIndex;
                    _currentObject = go;
                }


            }
            else
            {
                CurrentVertexIndex = -1;
            }

            if (CurrentVertexIndex >= 0 && go == _currentObject)
            {
                
                // Move vertex
                _editor.DragAction = DragAction.MoveVertex;
                Microsoft.Xna.Framework.Vector2 pos = _currentObject.GetRelativePosition(_editor.Cursor.GetCurrentLayerPosition()) - _currentObject.PolygonRenderer.VertexList[CurrentVertexIndex].Position;
                
                if(GameInput.ShiftDown)
                {
                    if(CurrentVertexIndex % 2 == 0)
                    {
                        // Move vertices on top
                        _editor.Cursor.Text = string.Format("Move top line by vertex {0}", CurrentVertexIndex);
                        for (int i = 0; i < _currentObject.PolygonRenderer.VertexList.Count; i+=2)
                        {
                            _currentObject.PolygonRenderer.VertexList[i].ChangePosition(pos);
                        }
                    }
                    else
                    {
                        // Move vertieces on bottom
                        _editor.Cursor.Text = string.Format("Move bottom line by vertex {0}", CurrentVertexIndex);
                        for (int i = 1; i < _currentObject.PolygonRenderer.VertexList.Count; i += 2)
                        {
                            _currentObject.PolygonRenderer.VertexList[i].ChangePosition(pos);
                        }
                    }
                    
                }
                else if(GameInput.ControlDown)
                {
                    // Спаренный drag
                    _editor.Cursor.Text = string.Format("Move vertex pair {0}", CurrentVertexIndex);
                    if(CurrentVertexIndex % 2 == 0)
                    {
                        _currentObject.PolygonRenderer.VertexList[CurrentVertexIndex + 1].ChangePosition(pos);
                    }
                    else
                    {
                        _currentObject.PolygonRenderer.VertexList[CurrentVertexIndex - 1].ChangePosition(pos);
                    }
                    _currentObject.PolygonRenderer.VertexList[CurrentVertexIndex].ChangePosition(pos);
                }
                else
                {
                    // Обычный drag
                    _editor.Cursor.Text = string.Format("Move vertex {0}", CurrentVertexIndex);
                    _currentObject.PolygonRenderer.VertexList[CurrentVertexIndex].ChangePosition(pos);
                }
                go.PolygonRenderer.RecalculateData();
                go.UpdateVisibilityRect();
                go.CreateRigidBodyByPoygonRenderer();
                go.MyLayer.MyLevel.PhysWorld.ProcessChanges();
            }
                
                
        }

        public void Draw(GameObject go)
        {
            if (go == null || go.PolygonRenderer == null)
            {
                return;
            }


            // Draw lines betweeb vertices
            _editor.ObjectTransformGizmoRenderer.Frame = 5;

            // Minimal gizmo mode off
            if (_editor.MinimalGizmoMode == false)
            {
                _lineBatch.Begin(BlendState.Additive, Microsoft.Xna.Framework.Matrix.Identity);
                for (int i = 0; i < go.PolygonRenderer.VertexList.Count; i++)
                {

                    if (i % 2 == 0 && i > 0 && i != go.PolygonRenderer.VertexList.Count - 2 && go.PolygonRenderer.IsTopEdgeOnly)
                    {
                        continue;
                    }

                    Microsoft.Xna.Framework.Vector2 a = go.PolygonRenderer.VertexList[i].Position;
                    Microsoft.Xna.Framework.Vector2 b;
                    if (i < go.PolygonRenderer.VertexList.Count - 1)
                    {
                        b= go.PolygonRenderer.VertexList[i + 1].Position;
                    }
                    else
                    {
                        b = a;
                    }
                    Microsoft.Xna.Framework.Vector2 arel = _editor.CurrentLayer.MyLevel.Camera.CurrentLayerPosToScreen(Microsoft.Xna.Framework.Vector2.Transform(a, go.WorldMatrix));
                    Microsoft.Xna.Framework.Vector2 brel = _editor.CurrentLayer.MyLevel.Camera.CurrentLayerPosToScreen(Microsoft.Xna.Framework.Vector2.Transform(b, go.WorldMatrix));
                    Microsoft.Xna.Framework.Color col;
                    if(i % 2 == 0)
                    {
                        if(i == 0)
                        {
                            col = Microsoft.Xna.Framework.Color.Green;
                        }
                        else if(i == go.PolygonRenderer.VertexList.Count - 2)
                        {
                            col = Microsoft.Xna.Framework.Color.Red;
                        }
                        else if (go.PolygonRenderer.TextureMappingMode == PolygonTextureMappingModeEnum.RelativeToPivot)
                        {
                            col = new Microsoft.Xna.Framework.Color(100, 100, 255, 200);
                        }
                        else
                        {
                            col = new Microsoft.Xna.Framework.Color(255, 220, 50, 200);
                        }
                        
                    }
                    else
                    {
                        col = new Microsoft.Xna.Framework.Color(200, 200, 200, 50);
                    }
                    if(!go.PolygonRenderer.IsTopEdgeOnly || i == 0 || i == go.PolygonRenderer.VertexList.Count - 2)
                    {
                        _lineBatch.DrawLine(arel, brel, col);
                    }
                   

                    if (i < go.PolygonRenderer.VertexList.Count - 2)
                    {
                        b = go.PolygonRenderer.VertexList[i + 2].Position;
                    }
                    else
                    {
                        b = a;
                    }
                    brel = _editor.CurrentLayer.MyLevel.Camera.CurrentLayerPosToScreen(Microsoft.Xna.Framework.Vector2.Transform(b, go.WorldMatrix));

                    if (go.PolygonRenderer.IsTopEdgeOnly)
                    {
                        if(i == 0)
                        {
                            continue;
                        }
                        col = new Microsoft.Xna.Framework.Color(255, 100, 0, 150);
                    }
                    else
                    {
                        col = new Microsoft.Xna.Framework.Color(200, 200, 200, 50);
                    }
                    _lineBatch.DrawLine(arel, brel, col);
                }
                _lineBatch.End();
            }
           

            
            _editor.SpriteDrawEnd();
            _editor.SpriteDrawBegin();

            // Draw gizmo
            for (int i = 0; i < go.PolygonRenderer.VertexList.Count; i++)
            {
                if(i % 2 == 0 && i > 0 && i != go.PolygonRenderer.VertexList.Count - 2 && go.PolygonRenderer.IsTopEdgeOnly)
                {
                    continue;
                }

                Microsoft.Xna.Framework.Vector2 a = go.PolygonRenderer.VertexList[i].Position;
                Microsoft.Xna.Framework.Vector2 arel = _editor.CurrentLayer.MyLevel.Camera.CurrentLayerPosToScreen(Microsoft.Xna.Framework.Vector2.Transform(a, go.WorldMatrix));

                if (_currentObject == go && CurrentVertexIndex == i)
                {
                    _editor.ObjectTransformGizmoRenderer.Color = Microsoft.Xna.Framework.Color.Green;
                }
                else if(_selectedObject == go && SelectedVertexIndex == i)
                {
                    _editor.ObjectTransformGizmoRenderer.Color = Microsoft.Xna.Framework.Color.Yellow;
                }
                else if(i == 0)
                {
                    _editor.ObjectTransformGizmoRenderer.Color = new Microsoft.Xna.Framework.Color(0,200,0);
                }
                else if (i == go.PolygonRenderer.VertexList.Count - 2)
                {
                    _editor.ObjectTransformGizmoRenderer.Color = new Microsoft.Xna.Framework.Color(200, 0, 0);
                }
                else
                {
                    _editor.ObjectTransformGizmoRenderer.Color = Microsoft.Xna.Framework.Color.Gray;
                }

                _editor.ObjectTransformGizmoRenderer.Draw(Transformation.CreateByPosition(arel), _editor.SpriteBatch, BlendModeEnum.Additive);
            }

           
        }
    }
}
