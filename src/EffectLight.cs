/*
 * Loads the compiled light shader and binds the game's light maps. At the start of each layer it
 * sends that layer's ambient, hit, light and shadow values and the current viewport. Init must
 * have created MyEffect before LayerBeginDraw or UpdateView run, since both write to its
 * parameters directly.
 */
using SyreVel.JnG;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using SyreVel.Debug;
using static SyreVel.GameCore;

namespace SyreVel
{
  public class EffectLight : EffectLightBase
  {
    public void Init()
    {
      try
      {
        // The file is always the GL variant, read relative to the working directory. A read or
        // creation failure is caught and logged, and MyEffect may then stay null.
        byte[] effectCode = File.ReadAllBytes(string.Format("shader/EffectLight_{0}.mgfxo", "GL"));

        MyEffect = new Effect(GameCore.GraphicsDeviceManager.GraphicsDevice, effectCode);

        SetLightMaps(false);
      }
      catch (System.Exception ex)
      {
        GameCore.LogErr("Unable to init Light effect: {0}", ex);
      }
    }

    public void LayerBeginDraw(Layer layer)
    {
      // The layer's ambient colour is scaled by its level's ambient factor.
      MyEffect.Parameters["ambientLight"].SetValue(layer.AmbientLightColor.ToVector3() * layer.MyLevel.AmbientFactor);
      // SetHitFactor writes only on change, so this clears any hit value left over from earlier
      // drawing.
      SetHitFactor(0f);
      SetLightFactor(layer, 1f);
      // LightFactor is 1 after the previous call, so the shadow factor sent equals the layer's
      // shadow-map factor.
      SetShadowFactor(layer.ShadowMapFactor * LightFactor);
      UpdateView();
    }

    /// <summary>
    /// LayerBeginDraw sends the viewport once per layer. Call this again if the viewport changes
    /// before drawing.
    /// </summary>
    public void UpdateView()
    {
      Viewport guiViewPort = GraphicsDeviceStatic.Viewport;
      MyEffect.Parameters["viewPos"].SetValue(new Vector2(guiViewPort.X, guiViewPort.Y));
      MyEffect.Parameters["viewSize"].SetValue(new Vector2(guiViewPort.Width, guiViewPort.Height));
    }
  }
}
