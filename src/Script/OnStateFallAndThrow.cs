using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// emulate part falling, emulate acceleration to throw from wall.
    /// </summary>
    public class OnStateFallAndThrow: FallAndThrowBehavior
    {
        public override void RegisterEvents()
        {
            // Runs the fall and throw once, when the state starts.
            FallAndThrow();
        }
    }
}
