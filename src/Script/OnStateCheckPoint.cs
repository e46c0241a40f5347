using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    /// <summary>
    /// Save Current Checkpoint at own object location.
    /// </summary>
    public class OnStateCheckPoint: BehaviorScript
    {
        public override void RegisterEvents()
        {
            // Saves this object's world position as the current checkpoint.
            GameJnG.CheckpointInfo.Save(MyObject.WorldPosition);
        }
    }
}
