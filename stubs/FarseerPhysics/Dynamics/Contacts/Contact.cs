// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using System;
using Microsoft.Xna.Framework;
using AetherContact = nkast.Aether.Physics2D.Dynamics.Contacts.Contact;
using AetherFixture = nkast.Aether.Physics2D.Dynamics.Fixture;
using FixedArray2 = nkast.Aether.Physics2D.Common.FixedArray2<Microsoft.Xna.Framework.Vector2>;
using Manifold = nkast.Aether.Physics2D.Collision.Manifold;

namespace FarseerPhysics.Dynamics.Contacts
{
    /// <summary>
    /// A contact between two fixtures: a Farseer face on an Aether contact.
    /// </summary>
    public class Contact
    {
        // Farseer lets a contact be moved onto another fixture; Aether's setters are internal.
        private static readonly Action<AetherContact, AetherFixture> SetFixtureA = Setter(nameof(AetherContact.FixtureA));
        private static readonly Action<AetherContact, AetherFixture> SetFixtureB = Setter(nameof(AetherContact.FixtureB));

        internal readonly AetherContact Aether;

        internal Contact(AetherContact contact)
        {
            Aether = contact;
        }

        public Manifold Manifold => Aether.Manifold;

        public Fixture FixtureA
        {
            get => (Fixture)Aether.FixtureA.Tag;
            set => SetFixtureA(Aether, value.Aether);
        }

        public Fixture FixtureB
        {
            get => (Fixture)Aether.FixtureB.Tag;
            set => SetFixtureB(Aether, value.Aether);
        }

        /// <summary>
        /// The contact normal and points in world coordinates.
        /// </summary>
        public void GetWorldManifold(out Vector2 normal, out FixedArray2 points)
        {
            Aether.GetWorldManifold(out normal, out points);
        }

        private static Action<AetherContact, AetherFixture> Setter(string property)
        {
            return (Action<AetherContact, AetherFixture>)Delegate.CreateDelegate(typeof(Action<AetherContact, AetherFixture>),
                typeof(AetherContact).GetProperty(property).GetSetMethod(true));
        }
    }
}
