// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using Microsoft.Xna.Framework;
using AetherRopeJoint = nkast.Aether.Physics2D.Dynamics.Joints.RopeJoint;

namespace FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// A rope: keeps two anchors no further apart than a length. Anchors are in simulation units.
    /// </summary>
    public class RopeJoint : Joint
    {
        internal RopeJoint(AetherRopeJoint joint) : base(joint)
        {
        }

        public Vector2 LocalAnchorA => ((AetherRopeJoint)Aether).LocalAnchorA;

        public Vector2 LocalAnchorB => ((AetherRopeJoint)Aether).LocalAnchorB;
    }
}
