/*
 * Drops the object's path and makes it movable. The velocity is read before the path is cleared
 * and restored afterwards.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Remove path from own GameObject
    /// </summary>
    public class OnStateRemovePath: BehaviorScript
    {
        public override void RegisterEvents()
        {
            Vector2 oldVelocity = MyObject.Velocity;
            MyObject.MyPath = null;
            MyObject.IsMovable = true;
            MyObject.SetVelocity(oldVelocity);
        }
    }
}
