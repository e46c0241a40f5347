// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using System;
using AetherDebugViewFlags = nkast.Aether.Physics2D.Diagnostics.DebugViewFlags;

namespace FarseerPhysics
{
    /// <summary>
    /// What the debug view draws; the values are Aether's.
    /// </summary>
    [Flags]
    public enum DebugViewFlags
    {
        Shape = (int)AetherDebugViewFlags.Shape,
        AABB = (int)AetherDebugViewFlags.AABB,
        CenterOfMass = (int)AetherDebugViewFlags.CenterOfMass,
        DebugPanel = (int)AetherDebugViewFlags.DebugPanel,
        PerformanceGraph = (int)AetherDebugViewFlags.PerformanceGraph
    }
}
