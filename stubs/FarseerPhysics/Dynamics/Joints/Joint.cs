// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using AetherJoint = nkast.Aether.Physics2D.Dynamics.Joints.Joint;
using AetherJointType = nkast.Aether.Physics2D.Dynamics.Joints.JointType;

namespace FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// The joint types the game uses; the values are Aether's.
    /// </summary>
    public enum JointType
    {
        Revolute = (int)AetherJointType.Revolute,
        Distance = (int)AetherJointType.Distance,
        Weld = (int)AetherJointType.Weld,
        Rope = (int)AetherJointType.Rope
    }

    /// <summary>
    /// A joint between two bodies: a Farseer face on an Aether joint, whose Tag points back here.
    /// </summary>
    public class Joint
    {
        internal readonly AetherJoint Aether;

        internal Joint(AetherJoint joint)
        {
            Aether = joint;
            joint.Tag = this;
        }

        public JointType JointType => (JointType)Aether.JointType;

        public Body BodyA => (Body)Aether.BodyA.Tag;

        public Body BodyB => (Body)Aether.BodyB.Tag;

        /// <summary>
        /// Whether the two joined bodies still collide with each other.
        /// </summary>
        public bool CollideConnected
        {
            get => Aether.CollideConnected;
            set => Aether.CollideConnected = value;
        }
    }
}
