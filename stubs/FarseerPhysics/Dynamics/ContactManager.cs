// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using System.Collections.Generic;
using FarseerPhysics.Dynamics.Contacts;
using AetherContact = nkast.Aether.Physics2D.Dynamics.Contacts.Contact;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// The world's contacts, as Aether keeps them.
    /// </summary>
    public class ContactManager
    {
        private readonly World _world;
        private readonly List<Contact> _contactList = new List<Contact>();

        internal ContactManager(World world)
        {
            _world = world;
        }

        /// <summary>
        /// Every contact in the world now, read afresh from Aether on each call.
        /// </summary>
        public List<Contact> ContactList
        {
            get
            {
                _contactList.Clear();
                foreach (AetherContact contact in _world.Aether.ContactManager.ContactList)
                    _contactList.Add(_world.ContactOf(contact));
                return _contactList;
            }
        }
    }
}
