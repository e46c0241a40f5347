/*
 * Base for exit scripts timed by object lifetime. On registration it draws the exit time from
 * _exitTimeRange, outside the editor or when editor action is enabled.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public abstract class OnLifeTimeBehavior: ExitStateBehavior
    {
        protected FloatRange _exitTimeRange;
        protected float _exitTime;

        public override void RegisterEvents()
        {
            if (GameCore.IsEditorEnabled == false || _doInEditor)
            {
                _exitTime = _exitTimeRange.GetRandom();
            }
            
        }

    }
}
