// Stand-in for the Farseer Physics Engine, handing the physics on to Aether.Physics2D.
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using AetherBody = nkast.Aether.Physics2D.Dynamics.Body;

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        /// <summary>
        /// A static body without fixtures, added to the world at once.
        /// </summary>
        public static Body CreateBody(World world, Vector2 position, float rotation, object userData)
        {
            var body = new Body(world, new AetherBody { Position = position, Rotation = rotation }) { UserData = userData };
            world.Change(() => world.Aether.Add(body.Aether));
            return body;
        }
    }
}
