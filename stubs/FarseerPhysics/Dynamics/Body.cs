// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using AetherBody = nkast.Aether.Physics2D.Dynamics.Body;
using AetherBodyType = nkast.Aether.Physics2D.Dynamics.BodyType;
using AetherCategory = nkast.Aether.Physics2D.Dynamics.Category;
using AetherFixture = nkast.Aether.Physics2D.Dynamics.Fixture;
using AetherJointEdge = nkast.Aether.Physics2D.Dynamics.Joints.JointEdge;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// A rigid body: a Farseer face on an Aether body, whose Tag points back here. Changes Aether
    /// refuses during a step go through World.Change or World.DestroyingChange.
    /// </summary>
    public class Body
    {
        internal readonly AetherBody Aether;
        internal readonly World World;

        internal Body(World world, AetherBody body)
        {
            World = world;
            Aether = body;
            body.Tag = this;
        }

        public object UserData { get; set; }

        /// <summary>
        /// How much of the world's gravity acts on the body; World.Step applies it.
        /// </summary>
        public float GravityScale { get; set; } = 1;

        public List<Fixture> FixtureList { get; } = new List<Fixture>();

        public ContactEdge ContactList => Aether.ContactList == null ? null : new ContactEdge(Aether.ContactList);

        public AetherJointEdge JointList => Aether.JointList;

        public BodyType BodyType
        {
            get => (BodyType)Aether.BodyType;
            set => World.DestroyingChange(Aether, null, () => Aether.BodyType = (AetherBodyType)value);
        }

        public bool IsStatic
        {
            get => Aether.BodyType == AetherBodyType.Static;
            set => BodyType = value ? BodyType.Static : BodyType.Dynamic;
        }

        public bool Enabled
        {
            get => Aether.Enabled;
            set => World.DestroyingChange(Aether, null, () => Aether.Enabled = value);
        }

        public bool Awake
        {
            get => Aether.Awake;
            set => Aether.Awake = value;
        }

        public bool SleepingAllowed
        {
            get => Aether.SleepingAllowed;
            set => Aether.SleepingAllowed = value;
        }

        public bool FixedRotation
        {
            get => Aether.FixedRotation;
            set => Aether.FixedRotation = value;
        }

        public bool IsBullet
        {
            get => Aether.IsBullet;
            set => Aether.IsBullet = value;
        }

        public bool IgnoreGravity
        {
            get => Aether.IgnoreGravity;
            set => Aether.IgnoreGravity = value;
        }

        public Vector2 Position
        {
            get => Aether.Position;
            set => World.Change(() => Aether.Position = value);
        }

        public float Rotation
        {
            get => Aether.Rotation;
            set => World.Change(() => Aether.Rotation = value);
        }

        public Vector2 LinearVelocity
        {
            get => Aether.LinearVelocity;
            set => Aether.LinearVelocity = value;
        }

        public float AngularVelocity
        {
            get => Aether.AngularVelocity;
            set => Aether.AngularVelocity = value;
        }

        public float LinearDamping
        {
            get => Aether.LinearDamping;
            set => Aether.LinearDamping = value;
        }

        public float AngularDamping
        {
            get => Aether.AngularDamping;
            set => Aether.AngularDamping = value;
        }

        public float Mass
        {
            get => Aether.Mass;
            set => World.Change(() => Aether.Mass = value);
        }

        public Vector2 LocalCenter
        {
            get => Aether.LocalCenter;
            set => World.Change(() => Aether.LocalCenter = value);
        }

        public Vector2 WorldCenter => Aether.WorldCenter;

        /// <summary>
        /// The mean friction of the fixtures; setting it sets every fixture present.
        /// </summary>
        public float Friction
        {
            get
            {
                float sum = 0;
                foreach (var fixture in FixtureList)
                    sum += fixture.Aether.Friction;
                return FixtureList.Count > 0 ? sum / FixtureList.Count : 0;
            }
            set
            {
                foreach (var fixture in FixtureList)
                    fixture.Aether.Friction = value;
            }
        }

        /// <summary>
        /// The mean restitution of the fixtures; setting it sets every fixture present.
        /// </summary>
        public float Restitution
        {
            get
            {
                float sum = 0;
                foreach (var fixture in FixtureList)
                    sum += fixture.Aether.Restitution;
                return FixtureList.Count > 0 ? sum / FixtureList.Count : 0;
            }
            set
            {
                foreach (var fixture in FixtureList)
                    fixture.Aether.Restitution = value;
            }
        }

        /// <summary>
        /// Sets every fixture present.
        /// </summary>
        public bool IsSensor
        {
            set
            {
                foreach (var fixture in FixtureList)
                    fixture.Aether.IsSensor = value;
            }
        }

        /// <summary>
        /// Sets the category bits of every fixture present. The game passes its own flags enum,
        /// whose bits are the categories.
        /// </summary>
        public Enum CollisionCategories
        {
            set
            {
                var categories = (AetherCategory)Convert.ToInt32(value);
                foreach (var fixture in FixtureList)
                    fixture.Aether.CollisionCategories = categories;
            }
        }

        /// <summary>
        /// Sets the mask of categories every fixture present collides with, from the game's flags
        /// enum.
        /// </summary>
        public Enum CollidesWith
        {
            set
            {
                var categories = (AetherCategory)Convert.ToInt32(value);
                foreach (var fixture in FixtureList)
                    fixture.Aether.CollidesWith = categories;
            }
        }

        public void SetTransform(Vector2 position, float rotation)
        {
            World.Change(() => Aether.SetTransform(position, rotation));
        }

        public void GetTransform(out Transform transform)
        {
            transform = new Transform(Aether.GetTransform());
        }

        public void ApplyForce(Vector2 force)
        {
            Aether.ApplyForce(force);
        }

        public void ApplyLinearImpulse(Vector2 impulse)
        {
            Aether.ApplyLinearImpulse(impulse);
        }

        public void ApplyAngularImpulse(float impulse)
        {
            Aether.ApplyAngularImpulse(impulse);
        }

        public void ResetDynamics()
        {
            Aether.ResetDynamics();
        }

        /// <summary>
        /// Attaches a copy of the shape.
        /// </summary>
        public Fixture CreateFixture(Shape shape)
        {
            return Attach(body => body.CreateFixture(shape.Aether));
        }

        public void DestroyFixture(Fixture fixture)
        {
            World.DestroyingChange(Aether, fixture.Aether, () => Aether.Remove(fixture.Aether));
            FixtureList.Remove(fixture);
        }

        /// <summary>
        /// A copy of the body with copies of its fixtures (without their handlers) in the given
        /// world, or in this one when it is null.
        /// </summary>
        public Body DeepClone(World world)
        {
            world = world ?? World;
            AetherBody copy = null;
            world.Change(() => copy = Aether.DeepClone(world.Aether));
            var clone = new Body(world, copy) { UserData = UserData, GravityScale = GravityScale };
            foreach (AetherFixture fixture in copy.FixtureList)
                clone.FixtureList.Add(new Fixture(clone, fixture));
            return clone;
        }

        /// <summary>
        /// Has Aether create a fixture on the body and adds its Farseer face to FixtureList.
        /// </summary>
        internal Fixture Attach(Func<AetherBody, AetherFixture> create)
        {
            AetherFixture created = null;
            World.Change(() => created = create(Aether));
            var fixture = new Fixture(this, created);
            FixtureList.Add(fixture);
            return fixture;
        }
    }
}
