// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;
using AetherDistanceJoint = nkast.Aether.Physics2D.Dynamics.Joints.DistanceJoint;
using AetherRevoluteJoint = nkast.Aether.Physics2D.Dynamics.Joints.RevoluteJoint;
using AetherRopeJoint = nkast.Aether.Physics2D.Dynamics.Joints.RopeJoint;
using AetherWeldJoint = nkast.Aether.Physics2D.Dynamics.Joints.WeldJoint;

namespace FarseerPhysics.Factories
{
    /// <summary>
    /// Joins two bodies; Aether builds and solves the joints. Anchors are local to each body
    /// unless useWorldCoordinates is set. During a step the joint is added after it.
    /// </summary>
    public static class JointFactory
    {
        public static RevoluteJoint CreateRevoluteJoint(World world, Body bodyA, Body bodyB, Vector2 anchorA,
            Vector2 anchorB, bool useWorldCoordinates = false)
        {
            var joint = new RevoluteJoint(new AetherRevoluteJoint(bodyA.Aether, bodyB.Aether, anchorA, anchorB,
                useWorldCoordinates));
            world.Aether.AddAsync(joint.Aether);
            return joint;
        }

        /// <summary>
        /// Farseer returns a DistanceJoint here, but this stub returns a plain Joint, so the
        /// joint's length and spring settings can't be reached through it.
        /// </summary>
        public static Joint CreateDistanceJoint(World world, Body bodyA, Body bodyB, Vector2 anchorA,
            Vector2 anchorB, bool useWorldCoordinates = false)
        {
            var joint = new Joint(new AetherDistanceJoint(bodyA.Aether, bodyB.Aether, anchorA, anchorB,
                useWorldCoordinates));
            world.Aether.AddAsync(joint.Aether);
            return joint;
        }

        /// <summary>
        /// Farseer returns a WeldJoint here, but this stub returns a plain Joint.
        /// </summary>
        public static Joint CreateWeldJoint(World world, Body bodyA, Body bodyB, Vector2 anchorA,
            Vector2 anchorB, bool useWorldCoordinates = false)
        {
            var joint = new Joint(new AetherWeldJoint(bodyA.Aether, bodyB.Aether, anchorA, anchorB,
                useWorldCoordinates));
            world.Aether.AddAsync(joint.Aether);
            return joint;
        }

        public static RopeJoint CreateRopeJoint(World world, Body bodyA, Body bodyB, Vector2 anchorA,
            Vector2 anchorB, bool useWorldCoordinates = false)
        {
            var joint = new RopeJoint(new AetherRopeJoint(bodyA.Aether, bodyB.Aether, anchorA, anchorB,
                useWorldCoordinates));
            world.Aether.AddAsync(joint.Aether);
            return joint;
        }
    }
}
