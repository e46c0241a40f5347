// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using AetherSettings = nkast.Aether.Physics2D.Settings;

namespace FarseerPhysics
{
    /// <summary>
    /// Engine settings, read from Aether's.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The most vertices a polygon shape may have.
        /// </summary>
        public static int MaxPolygonVertices => AetherSettings.MaxPolygonVertices;
    }
}
