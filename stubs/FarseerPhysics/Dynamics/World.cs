// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;
using AetherBody = nkast.Aether.Physics2D.Dynamics.Body;
using AetherBodyCollection = nkast.Aether.Physics2D.Dynamics.BodyCollection;
using AetherBodyType = nkast.Aether.Physics2D.Dynamics.BodyType;
using AetherContact = nkast.Aether.Physics2D.Dynamics.Contacts.Contact;
using AetherFixture = nkast.Aether.Physics2D.Dynamics.Fixture;
using AetherWorld = nkast.Aether.Physics2D.Dynamics.World;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// The physics world: a Farseer face on an Aether world, which does all stepping, contacts
    /// and queries.
    /// </summary>
    public class World
    {
        // Aether refuses body and fixture changes while it steps (that is, from the game's
        // collision handlers); Farseer allowed them. Change lifts that lock for the one call.
        private static readonly Action<AetherWorld, bool> SetLocked = (Action<AetherWorld, bool>)Delegate.CreateDelegate(
            typeof(Action<AetherWorld, bool>),
            typeof(AetherWorld).GetProperty(nameof(AetherWorld.IsLocked)).GetSetMethod(true));

        internal readonly AetherWorld Aether;
        private readonly Dictionary<AetherContact, Contact> _contacts = new Dictionary<AetherContact, Contact>();
        private readonly List<Action> _afterStep = new List<Action>();

        /// <summary>
        /// The contact whose collision or separation handlers are running, if any.
        /// </summary>
        internal AetherContact Updating;

        public World(Vector2 gravity)
        {
            Aether = new AetherWorld(gravity);
            ContactManager = new ContactManager(this);
            // The joint list follows Aether's, so bodies removed with their joints drop out of it.
            Aether.JointAdded += (world, joint) => JointList.Add((Joint)joint.Tag);
            Aether.JointRemoved += (world, joint) => JointList.Remove((Joint)joint.Tag);
        }

        public ContactManager ContactManager { get; }

        public AetherBodyCollection BodyList => Aether.BodyList;

        public List<Joint> JointList { get; } = new List<Joint>();

        public Vector2 Gravity
        {
            get => Aether.Gravity;
            set => Change(() => Aether.Gravity = value);
        }

        public void Step(float dt)
        {
            // Aether has no per-body gravity scale. The part of gravity a body's scale adds or
            // takes away is applied as a force at its centre of mass; Aether clears forces after
            // every step.
            foreach (AetherBody aetherBody in Aether.BodyList)
            {
                float scale = ((Body)aetherBody.Tag).GravityScale;
                if (scale != 1 && aetherBody.BodyType == AetherBodyType.Dynamic && aetherBody.Awake
                    && !aetherBody.IgnoreGravity)
                    aetherBody.ApplyForce(aetherBody.Mass * (scale - 1) * Aether.Gravity, aetherBody.WorldCenter);
            }

            try
            {
                Aether.Step(dt);
            }
            finally
            {
                RunAfterStep();
            }
        }

        public void ProcessChanges()
        {
            RunAfterStep();
            Aether.ProcessChanges();
        }

        public void Clear()
        {
            Aether.Clear();
        }

        /// <summary>
        /// Removes the body with its fixtures and joints. During a step it is removed at the next
        /// ProcessChanges or Step, as Farseer did.
        /// </summary>
        public void RemoveBody(Body body)
        {
            Aether.RemoveAsync(body.Aether);
        }

        /// <summary>
        /// Calls back with each fixture whose box overlaps the given one, until the callback
        /// answers false.
        /// </summary>
        public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
        {
            Aether.QueryAABB(fixture => callback((Fixture)fixture.Tag), aabb.ToAether());
        }

        /// <summary>
        /// Calls back with each fixture the ray from point1 to point2 crosses; the callback's
        /// answer clips the ray (a fraction), ignores the fixture (-1) or ends the cast (0).
        /// </summary>
        public void RayCast(Func<Fixture, Vector2, Vector2, float, float> callback, Vector2 point1, Vector2 point2)
        {
            Aether.RayCast((fixture, point, normal, fraction) => callback((Fixture)fixture.Tag, point, normal, fraction),
                point1, point2);
        }

        /// <summary>
        /// Runs a change Aether refuses while stepping with its lock lifted for the call, as
        /// Farseer had none.
        /// </summary>
        internal void Change(Action change)
        {
            if (!Aether.IsLocked)
            {
                change();
                return;
            }

            SetLocked(Aether, false);
            try
            {
                change();
            }
            finally
            {
                SetLocked(Aether, true);
            }
        }

        /// <summary>
        /// Runs a change that destroys the contacts of a body, or of one fixture when given. If
        /// the contact whose handlers are running is among them, the change waits until the step
        /// ends, as Aether goes on using that contact after the handlers return.
        /// </summary>
        internal void DestroyingChange(AetherBody body, AetherFixture fixture, Action change)
        {
            var contact = Updating;
            if (contact != null && (fixture != null
                    ? contact.FixtureA == fixture || contact.FixtureB == fixture
                    : contact.FixtureA?.Body == body || contact.FixtureB?.Body == body))
                _afterStep.Add(change);
            else
                Change(change);
        }

        private void RunAfterStep()
        {
            for (var i = 0; i < _afterStep.Count; i++)
                _afterStep[i]();
            _afterStep.Clear();
        }

        /// <summary>
        /// The one Farseer contact for an Aether contact (Aether reuses its contacts).
        /// </summary>
        internal Contact ContactOf(AetherContact contact)
        {
            if (!_contacts.TryGetValue(contact, out var result))
            {
                result = new Contact(contact);
                _contacts.Add(contact, result);
            }

            return result;
        }
    }
}
