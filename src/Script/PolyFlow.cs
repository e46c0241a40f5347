/*
 * Scrolls a polygon renderer's texture and sets vertex alpha to fade its edges. Init reads the
 * flow speed, the fade mode and a random starting offset. RegisterEvents hooks the update handlers
 * and colors the vertices once, and each update adds speed times elapsed time to the texture
 * offset. In the editor the vertex colors are rebuilt every frame.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class PolyFlow : BehaviorScript
    {
        private Vector2 _flowSpeed;
        private int _fadeMode;

        #region Events

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += OnUpdate;

            if (_doInEditor && GameCore.IsEditorEnabled)
            {
                MyObject.OnEditorUpdate += OnEditorUpdate;
            }

            SetupVertices();
        }

        #endregion  // Events

        #region Init
        public override void Init()
        {
            base.Init();

            // Speed is given in percent and negated, e.g. the default (100, 100) becomes (-1, -1)
            // per unit of time.
            _flowSpeed = ParamVector2("flow_speed", 100, 100) / -100.0f;

            _fadeMode = ParamInt("fade_mode", 1);

            MyObject.PolygonRenderer.TextureFlowOffset = ParamRandomVector2Range("flow_start_offset") / 100.0f;
        }

        #endregion  // Init

        #region Logic

        private void SetupVertices()
        {
            // Mode 1 makes the first two vertices transparent, mode 2 the first two and the last
            // two, and mode 3 ramps alpha along vertex pairs; any other value leaves the colors as
            // they are.
            switch (_fadeMode)
            {
                case 1:
                    for (int i = 0; i < MyObject.PolygonRenderer.VertexList.Count; i++)
                    {
                        var vertex = MyObject.PolygonRenderer.VertexList[i];

                        if (i == 0 || i == 1)
                        {
                            vertex.Color = new Color(1f, 1f, 1f, 0f);
                        }
                        else
                        {
                            vertex.Color = Color.White;
                        }
                    }
                    break;

                case 2:
                    for (int i = 0; i < MyObject.PolygonRenderer.VertexList.Count; i++)
                    {
                        var vertex = MyObject.PolygonRenderer.VertexList[i];

                        if (i == 0 || i == 1 || i == MyObject.PolygonRenderer.VertexList.Count - 1 || i == MyObject.PolygonRenderer.VertexList.Count - 2)
                        {
                            vertex.Color = new Color(1f, 1f, 1f, 0f);
                        }
                        else
                        {
                            vertex.Color = Color.White;
                        }
                    }
                    break;

                case 3:
                    for (int i = 0; i < MyObject.PolygonRenderer.VertexList.Count; i++)
                    {
                        var vertex = MyObject.PolygonRenderer.VertexList[i];

                        // Integer division puts each pair of vertices on the same step: pair index
                        // over last pair index, e.g. 6 vertices give 0, 0, 0.5, 0.5, 1, 1.
                        float percent = (float)(i / 2) / (float)((MyObject.PolygonRenderer.VertexList.Count - 2) / 2);

                        vertex.Color = new Color(1f, 1f, 1f, percent);
                    }
                    break;
            }
        }

        private void OnUpdate(float elapsedTime)
        {
            MyObject.PolygonRenderer.TextureFlowOffset += _flowSpeed * elapsedTime;
        }

        private void OnEditorUpdate(float elapsedTime)
        {
            // Rebuilding the colors every editor frame lets vertices added or moved in the editor
            // take the fade pattern.
            SetupVertices();

            MyObject.PolygonRenderer.TextureFlowOffset += _flowSpeed * elapsedTime;
        }

        #endregion  // Logic
    }
}
