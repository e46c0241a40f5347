// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using AetherContactEdge = nkast.Aether.Physics2D.Dynamics.Contacts.ContactEdge;

namespace FarseerPhysics.Dynamics.Contacts
{
    /// <summary>
    /// The head of a body's contact list, as Aether keeps it. The game only passes it on.
    /// </summary>
    public class ContactEdge
    {
        internal readonly AetherContactEdge Aether;

        internal ContactEdge(AetherContactEdge edge)
        {
            Aether = edge;
        }
    }
}
