/*
 * Scrolls each top surface of a polygon renderer at its own speed. Init reads a list of speeds,
 * and RegisterEvents hooks the update only when both speeds and surfaces exist.
 */
namespace SyreVel.Script
{
    public class PolySurfaceFlow : BehaviorScript
    {
        private float[] _flowSpeedArray;

        #region Events

        public override void RegisterEvents()
        {
            if(_flowSpeedArray != null && _flowSpeedArray.Length > 0 && MyObject.PolygonRenderer != null && MyObject.PolygonRenderer.TopSurfaceInfoArray != null && MyObject.PolygonRenderer.TopSurfaceInfoArray.Length > 0)
            {
                MyObject.OnUpdate += OnUpdate;

                if (_doInEditor && GameCore.IsEditorEnabled)
                {
                    MyObject.OnEditorUpdate += OnUpdate;
                }
            }
        }

        #endregion  // Events

        #region Init
        public override void Init()
        {
            base.Init();

            // Each speed is scaled by -1/100, e.g. 50 becomes -0.5 offset per unit of time.
            _flowSpeedArray = ParamArrayMultiply("flow_speed", -1.0f / 100.0f);
        }

        #endregion  // Init

        #region Logic
        private void OnUpdate(float elapsedTime)
        {
            // Stops at the shorter array, so surfaces without a speed stay still and extra speeds
            // are ignored.
            for(int i = 0; i < MyObject.PolygonRenderer.TopSurfaceInfoArray.Length && i < _flowSpeedArray.Length; i++)
            {
                MyObject.PolygonRenderer.TopSurfaceInfoArray[i].FlowOffset += _flowSpeedArray[i] * elapsedTime;
            }
        }

        #endregion  // Logic
    }
}
