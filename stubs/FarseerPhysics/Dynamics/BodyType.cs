// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using AetherBodyType = nkast.Aether.Physics2D.Dynamics.BodyType;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// The body types the game uses; the values are Aether's.
    /// </summary>
    public enum BodyType
    {
        Static = (int)AetherBodyType.Static,
        Dynamic = (int)AetherBodyType.Dynamic
    }
}
