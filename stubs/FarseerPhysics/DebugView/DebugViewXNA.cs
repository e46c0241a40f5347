// Stand-in for the Farseer Physics Engine's debug view, handing the drawing on to
// Aether.Physics2D.Diagnostics.
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AetherDebugView = nkast.Aether.Physics2D.Diagnostics.DebugView;
using AetherDebugViewFlags = nkast.Aether.Physics2D.Diagnostics.DebugViewFlags;

namespace FarseerPhysics.DebugView
{
    /// <summary>
    /// Draws a world's shapes, joints and centres of mass with Aether's debug view. Aether loads a
    /// font from the content pipeline for its text panels; the game turns those panels off, so the
    /// view is given an empty font made in code instead.
    /// </summary>
    public class DebugViewXNA
    {
        private AetherDebugView _view;
        private World _world;
        private GraphicsDevice _device;

        public DebugViewXNA(World world)
        {
            _world = world;
            _view = new AetherDebugView(world.Aether);
        }

        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            _device = device;
            _view.LoadContent(device, new NoFontContent(device));
        }

        public void AppendFlags(DebugViewFlags flags)
        {
            _view.AppendFlags((AetherDebugViewFlags)flags);
        }

        public void RemoveFlags(DebugViewFlags flags)
        {
            _view.RemoveFlags((AetherDebugViewFlags)flags);
        }

        /// <summary>
        /// Points the view at another world, keeping its flags.
        /// </summary>
        public void SetWorld(World world)
        {
            if (world == _world)
                return;
            var flags = _view.Flags;
            _view.Dispose();
            _world = world;
            _view = new AetherDebugView(world.Aether) { Flags = flags };
            if (_device != null)
                _view.LoadContent(_device, new NoFontContent(_device));
        }

        public void RenderDebugData(ref Matrix projection, ref Matrix view)
        {
            _view.RenderDebugData(ref projection, ref view);
        }

        /// <summary>
        /// Answers the debug view's font request with a font that has no characters.
        /// </summary>
        private sealed class NoFontContent : ContentManager
        {
            private readonly GraphicsDevice _device;

            public NoFontContent(GraphicsDevice device) : base(new GameServiceContainer())
            {
                _device = device;
            }

            public override T Load<T>(string assetName)
            {
                var font = new SpriteFont(new Texture2D(_device, 1, 1), new List<Rectangle>(), new List<Rectangle>(),
                    new List<char>(), 0, 0, new List<Vector3>(), null);
                return (T)(object)font;
            }
        }
    }
}
