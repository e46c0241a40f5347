/*
 * Drives the basic lighting shader used for world drawing. Init loads the effect and sets a fixed
 * view. Update must run when the viewport changes, because it rebuilds the projection and the
 * viewport parameters. Begin then sets the world matrix for each draw and decides whether lighting
 * is applied. It turns on ambient light, light factors and the shadow map only for layers that
 * qualify, and SetUseLights is switched off whenever nothing would contribute.
 */
namespace SyreVel
{
  using System;
  using System.IO;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;

  public class EffectLightBasic : EffectLightBase
  {
    public void Init()
    {
      try
      {
        byte[] bytes = File.ReadAllBytes(string.Format("shader/EffectLightBasic_{0}.mgfxo", "GL"));
        MyEffect = new Effect(GameCore.GraphicsDeviceStatic, bytes);
        // The camera sits at z = 1 looking at the origin with Y up. With the orthographic
        // projection set in Update, sprite coordinates then map straight onto viewport pixels.
        MyEffect.Parameters["view"].SetValue(Matrix.CreateLookAt(new Vector3(0, 0, 1), Vector3.Zero, Vector3.Up));
        SetLightMaps();
      }
      catch (Exception ex)
      {
        // A load failure is logged and not rethrown, so the game keeps running without this effect
        // being set up.
        GameCore.LogErr("Unable to init Basic Light effect: {0}", ex);
      }
    }


    public void Update()
    {
      var vp = GameCore.GraphicsDeviceStatic.Viewport;
      // Top is 0 and bottom is the viewport height, so Y grows downward like screen pixels. For a
      // 1280x720 viewport, (0,0) is the top-left corner and (1280,720) is the bottom-right.
      MyEffect.Parameters["projection"].SetValue(Matrix.CreateOrthographicOffCenter(0, vp.Width, vp.Height, 0, 0, 1));
      MyEffect.Parameters["viewPos"].SetValue(new Vector2(vp.X, vp.Y));
      MyEffect.Parameters["viewSize"].SetValue(new Vector2(vp.Width, vp.Height));
    }


    public void Begin(BlendState blendState, Matrix worldMatrix, Layer layer, float lightFactor)
    {
      MyEffect.Parameters["world"].SetValue(worldMatrix);


      // Use normal
      if (blendState == BlendState.Additive || !GameCore.IsLightRenderingEnabled || layer == null)
      {
        // Additive sprites, globally disabled lighting and draws without a layer all render unlit.
        SetUseLights(false);
      }
      else
      {
        MyEffect.Parameters["ambientLight"].SetValue(layer.AmbientLightColor.ToVector3() * layer.MyLevel.AmbientFactor);
        SetLightFactor(layer, lightFactor);


        // Prostor ima nastavljeno, da je senca vklopljena

        float shadowFactor = layer.ShadowMapFactor * lightFactor;
        // The shadow map index must fall in 0..2, the range used to index ShadowMapArray. A zero
        // or negative combined factor also skips shadows.
        if (Options.IsShadowsOn && layer.ShadowFromMapNumber >= 0 && layer.ShadowFromMapNumber < 3 && shadowFactor > 0)
        {
          MyEffect.Parameters["shadowSampler"].SetValue(GameCore.ShadowMapArray[layer.ShadowFromMapNumber].RenderTarget);
        }
        else
        {
          // Zeroing the factor here lets the SetUseLights test below turn lighting off when no
          // light contributes either.
          shadowFactor = 0;
        }

        SetShadowFactor(shadowFactor);
        // Lighting stays on only if a shadow or some light adds to the result. For example,
        // shadowFactor 0 with TotalLightFactor 0 draws the sprite unlit.
        SetUseLights(shadowFactor > 0 || TotalLightFactor > 0);
      }
    }


    public void SetTexture(Texture2D texture)
    {
      // useTexture is set to false when the texture is null, and true otherwise.
      if (texture == null)
      {
        MyEffect.Parameters["useTexture"].SetValue(false);
        // Clearing the sampler keeps a previously bound texture from staying attached to
        // untextured draws.
        MyEffect.Parameters["s0"].SetValue((Texture2D)null);
      }
      else
      {
        MyEffect.Parameters["useTexture"].SetValue(true);
        MyEffect.Parameters["s0"].SetValue(texture);
      }
    }


    public void LayerBeginDraw(Layer layer)
    {
      // Resets the hit factor to zero at the start of each layer's drawing, so hit tinting does
      // not carry over between layers.
      SetHitFactor(0);
    }
  }
}
