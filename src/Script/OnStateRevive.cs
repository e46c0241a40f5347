/*
 * Revives its own object when the state registers, and does nothing when no object is set.
 */
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Revive own GameObject
    /// </summary>
    public class OnStateRevive: BehaviorScript
    {
        public override void RegisterEvents()
        {
            if (MyObject != null)
            {
                MyObject.Revive();
            }
        }
    }
}
