// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using Microsoft.Xna.Framework;
using AetherRevoluteJoint = nkast.Aether.Physics2D.Dynamics.Joints.RevoluteJoint;

namespace FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// A pin joint: both bodies turn about a shared point. Anchors are in simulation units.
    /// </summary>
    public class RevoluteJoint : Joint
    {
        internal RevoluteJoint(AetherRevoluteJoint joint) : base(joint)
        {
        }

        private AetherRevoluteJoint Revolute => (AetherRevoluteJoint)Aether;

        public Vector2 LocalAnchorA
        {
            get => Revolute.LocalAnchorA;
            set => Revolute.LocalAnchorA = value;
        }

        public Vector2 LocalAnchorB
        {
            get => Revolute.LocalAnchorB;
            set => Revolute.LocalAnchorB = value;
        }

        public Vector2 WorldAnchorA
        {
            set => Revolute.WorldAnchorA = value;
        }

        public Vector2 WorldAnchorB
        {
            set => Revolute.WorldAnchorB = value;
        }
    }
}
