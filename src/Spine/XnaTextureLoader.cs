/*
 * Lets the Spine atlas loader obtain textures through DataLoader. Each loaded texture is stored on
 * its atlas page with its pixel size, and it is disposed when the page unloads.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Spine;
using Microsoft.Xna.Framework.Content;

namespace SyreVel.Spine
{
	public class XnaTextureLoader : TextureLoader
	{
		GraphicsDevice device;

		public XnaTextureLoader(GraphicsDevice device) {
			this.device = device;
		}

		public void Load(AtlasPage page, String path) {
			Texture2D texture = DataLoader.LoadTexture(path);
			// Spine keeps the texture as the page's renderer object; its width and height come
			// from the loaded image.
			page.rendererObject = texture;
			page.width = texture.Width;
			page.height = texture.Height;
		}

		public void Unload(Object texture) {
			((Texture2D)texture).Dispose();
		}
	}
}
