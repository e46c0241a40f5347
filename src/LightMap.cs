/*
 * Renders every light sprite in LightObjectList into a 1024x1024 off-screen target. The result is
 * a light map that does not depend on the screen resolution. The list is filled from outside and
 * emptied by Reset. Init must create the target before Render runs, and Render leaves that target
 * set on the graphics device.
 */
namespace SyreVel
{
  using System.Collections.Generic;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;

  public class LightMap
  {
    public RenderTarget2D RenderTarget;

    /// <summary>
    /// The fixed target size means screen positions are scaled to fit it in Render, whatever the
    /// window size.
    /// </summary>
    const int _targetW = 1024;
    const int _targetH = 1024;
    SpriteBatch _spriteBatch;
    public List<GameObject> LightObjectList;

    public LightMap()
    {
      // The list comes from the shared allocator rather than being created with new.
      LightObjectList = GameCore.Allocator.GetGameObjectList();
      _spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
    }


    public void Reset()
    {
      LightObjectList.Clear();
    }


    public void Init()
    {
      RenderTarget = new RenderTarget2D(
          GameCore.GraphicsDeviceManager.GraphicsDevice,
          _targetW, _targetH,
          false,
          GameCore.GraphicsDeviceStatic.PresentationParameters.BackBufferFormat,
          DepthFormat.Depth24);
    }

    public void Render(Camera camera)
    {
      // Scale factors map screen coordinates into the target. For example, a 1920x1080 viewport
      // gives sx = 1024/1920 ≈ 0.533 and sy = 1024/1080 ≈ 0.948.
      var sx = (float)_targetW / (float)GameCore.MainViewPort.Width;
      var sy = (float)_targetH / (float)GameCore.MainViewPort.Height;

      var transformation = Matrix.CreateScale(sx, sy, 1);

      GameCore.GraphicsDeviceStatic.SetRenderTarget(RenderTarget);
      // A black clear means areas that no light covers stay fully dark in the map.
      GameCore.GraphicsDeviceStatic.Clear(Color.Black);

      // Texture sort mode groups sprites that share an atlas texture into fewer draw batches.
      _spriteBatch.Begin(
       sortMode: SpriteSortMode.Texture,
       blendState: BlendState.AlphaBlend,
       samplerState: SamplerState.LinearClamp,
       depthStencilState: DepthStencilState.None,
       rasterizerState: RasterizerState.CullNone,
       effect: null,
       transformMatrix: transformation
      );

      foreach (var ob in LightObjectList)
      {
        // Objects without a sprite renderer, and objects already destroyed, are skipped.
        if (ob.SpriteRenderer != null && !ob.IsDestroyed)
        {

          var color = ob.Color;
          // Premultiplies the colour by its own alpha. An alpha of 128 scales the RGB values by
          // about 0.5.
          color = color * (color.A / 255f);
          // With alpha set to 0, premultiplied AlphaBlend keeps the destination at full weight and
          // adds the source. Overlapping lights therefore sum instead of covering each other.
          color.A = 0;
          _spriteBatch.Draw(
            texture: ob.SpriteRenderer.Atlas.Texture,
            position: ob.ScreenPosition,
            sourceRectangle: ob.SpriteRenderer.Atlas.GetFrameRectangle(ob.Frame),
            color: color,
            rotation: ob.WorldRotation,
            origin: ob.SpriteRenderer.Atlas.GetFramePivot(ob.Frame),
            scale: ob.WorldScale * camera.Zoom * camera.Scale,
            effects: SpriteEffects.None,
            layerDepth: 0
            );
        }
      }

      _spriteBatch.End();

    }
  }
}
