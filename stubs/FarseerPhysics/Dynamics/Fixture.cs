// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using AetherCategory = nkast.Aether.Physics2D.Dynamics.Category;
using AetherFixture = nkast.Aether.Physics2D.Dynamics.Fixture;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Called when two fixtures begin to touch, with the fixture it was added to first; false
    /// disables the contact for this step.
    /// </summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    /// <summary>
    /// Called when two fixtures stop touching, with the fixture it was added to first.
    /// </summary>
    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

    /// <summary>
    /// Called when the boxes of two fixtures first overlap, with the fixture it was added to
    /// first; false keeps the contact from being made.
    /// </summary>
    public delegate bool BeforeCollisionEventHandler(Fixture fixtureA, Fixture fixtureB);

    /// <summary>
    /// A shape attached to a body: a Farseer face on an Aether fixture, whose Tag points back
    /// here. Aether's collision events reach the Farseer handlers with the same fixture order.
    /// </summary>
    public class Fixture
    {
        internal readonly AetherFixture Aether;

        public OnCollisionEventHandler OnCollision;
        public OnSeparationEventHandler OnSeparation;
        public BeforeCollisionEventHandler BeforeCollision;

        internal Fixture(Body body, AetherFixture fixture)
        {
            Body = body;
            Aether = fixture;
            Shape = Shape.Of(fixture.Shape);
            fixture.Tag = this;
            fixture.OnCollision = (sender, other, contact) =>
            {
                if (OnCollision == null)
                    return true;
                var world = Body.World;
                var outer = world.Updating;
                world.Updating = contact;
                try
                {
                    // As in Farseer, every handler runs and the contact stays only if all keep it.
                    var enabled = true;
                    foreach (OnCollisionEventHandler handler in OnCollision.GetInvocationList())
                        enabled = handler(this, (Fixture)other.Tag, world.ContactOf(contact)) && enabled;
                    return enabled;
                }
                finally
                {
                    world.Updating = outer;
                }
            };
            fixture.OnSeparation = (sender, other, contact) =>
            {
                if (OnSeparation == null)
                    return;
                var world = Body.World;
                var outer = world.Updating;
                world.Updating = contact;
                try
                {
                    OnSeparation(this, (Fixture)other.Tag);
                }
                finally
                {
                    world.Updating = outer;
                }
            };
            fixture.BeforeCollision = (sender, other) => BeforeCollision == null || BeforeCollision(this, (Fixture)other.Tag);
        }

        public Body Body { get; }

        public Shape Shape { get; }

        public bool IsSensor => Aether.IsSensor;

        public AetherCategory CollisionCategories
        {
            get => Aether.CollisionCategories;
            set => Aether.CollisionCategories = value;
        }

        public AetherCategory CollidesWith
        {
            get => Aether.CollidesWith;
            set => Aether.CollidesWith = value;
        }

        public short CollisionGroup
        {
            get => Aether.CollisionGroup;
            set => Aether.CollisionGroup = value;
        }
    }
}
