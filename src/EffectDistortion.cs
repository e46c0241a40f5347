/*
 * Loads the distortion shader from its compiled effect file and creates a 512 by 512 render target
 * for it. Call Init first; Begin then binds that target as the shader's distortion sampler, and
 * Apply activates the normal pass.
 */
namespace SyreVel
{
  using System.IO;
  using Microsoft.Xna.Framework.Graphics;

  public class EffectDistortion
  {
    public Effect Effect;
    public RenderTarget2D RenderTarget;


    public void Init()
    {
      byte[] bytes = File.ReadAllBytes(string.Format("shader/EffectDistortion_{0}.mgfxo", "GL"));
      Effect = new Effect(GameCore.GraphicsDeviceStatic, bytes);

      RenderTarget = new RenderTarget2D(
        GameCore.GraphicsDeviceStatic,
        512, 512,
        false,
        GameCore.GraphicsDeviceStatic.PresentationParameters.BackBufferFormat,
        DepthFormat.Depth24);
    }

    public void Begin()
    {
      // This binds the render target object itself, so whatever was last drawn into it is what the
      // shader samples.
      Effect.Parameters["distortionSampler"].SetValue(RenderTarget);
    }

    public void Apply()
    {
      Effect.CurrentTechnique.Passes["PassNormal"].Apply();
    }

  }
}
