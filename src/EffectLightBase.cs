/*
 * Wraps an Effect and remembers the hit, shadow and light factors it last sent, so repeated hit
 * and light calls can skip parameter writes. Parameter names for the three light slots are built
 * once in the static constructor. The loops index them by GameCore.LightMapArray.Length, so that
 * array may hold at most three maps. SetLightFactor either derives per-slot factors from a layer
 * or takes three values directly, and Apply then picks the lit or unlit pass. MyEffect must be
 * assigned before any setter runs.
 */
using SyreVel.JnG;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.Debug;
using static SyreVel.GameCore;

namespace SyreVel
{
  public class EffectLightBase
  {
    public static string[] LightFactorNames = new string[3];
    public static string[] LightSamplerNames = new string[3];

    /// <summary>
    /// The layer whose factors were last written. Together with LightFactor it forms the cache key
    /// that SetLightFactor checks.
    /// </summary>
    private Layer _layer;

    public float LightFactor { get; private set; }

    /// <summary>
    /// The sum of the slot factors actually sent to the shader.
    /// </summary>
    public float TotalLightFactor { get; private set; }

    public float HitFactor { get; private set; }

    public float ShadowFactor { get; private set; }

    public Effect MyEffect;
    /// <summary>
    /// Chooses the pass in Apply; lit by default.
    /// </summary>
    protected bool _useLights = true;

    //Lights
    static EffectLightBase()
    {
      for (int i = 0; i < 3; i++)
      {
        LightFactorNames[i] = string.Format("lightFactor{0}", i);
        LightSamplerNames[i] = string.Format("lightSampler{0}", i);
      }
    }

    /// <summary>
    /// Returns true only when the value changed and was written, compared by exact float equality.
    /// HitFactor starts at 0, so a first call with 0 writes nothing.
    /// </summary>
    public bool SetHitFactor(float hitFactor)
    {
      if (hitFactor != this.HitFactor)
      {
        this.HitFactor = hitFactor;
        MyEffect.Parameters["hitFactor"].SetValue(hitFactor);
        return true;
      }
      return false;
    }

    public void SetUseLights(bool bUse)
    {
      _useLights = bUse;
    }

    /// <summary>
    /// Unlike the hit factor, this always writes.
    /// </summary>
    public void SetShadowFactor(float factor)
    {
      this.ShadowFactor = factor;
      MyEffect.Parameters["shadowFactor"].SetValue(factor);
    }

    /// <summary>
    /// A null layer is ignored and the previous values stay. The call is skipped when both the
    /// layer and the factor match the last call, so later edits to the layer's LightMapFactorArray
    /// are sent only after either one changes. For example, slot factors [0.5, 0, 2] with
    /// lightFactor 1 send 0.5, 0 and 2, giving a total of 2.5.
    /// </summary>
    public void SetLightFactor(Layer layer, float lightFactor)
    {
      if (layer == null)
        return;

      if (LightFactor != lightFactor || _layer != layer)
      {
        LightFactor = lightFactor;
        _layer = layer;

        TotalLightFactor = 0f;

        for (int i = 0; i < GameCore.LightMapArray.Length; i++)
        {
          // A slot factor that is zero or negative is sent as 0 and left out of the total.
          if (layer.LightMapFactorArray[i] > 0f)
          {
            float factor = layer.LightMapFactorArray[i] * lightFactor;
            MyEffect.Parameters[LightFactorNames[i]].SetValue(factor);
            TotalLightFactor += factor;
          }
          else
            MyEffect.Parameters[LightFactorNames[i]].SetValue(0f);
        }
      }
    }

    /// <summary>
    /// This always writes and bypasses the change check. It also stores the middle factor as
    /// LightFactor and clears _layer, so the next layer-based call always sends its update.
    /// </summary>
    public void SetLightFactor(float lightFactor0, float lightFactor1, float lightFactor2)
    {
      MyEffect.Parameters[LightFactorNames[0]].SetValue(lightFactor0);
      MyEffect.Parameters[LightFactorNames[1]].SetValue(lightFactor1);
      MyEffect.Parameters[LightFactorNames[2]].SetValue(lightFactor2);

      LightFactor = lightFactor1;
      _layer = null;
      TotalLightFactor = lightFactor0 + lightFactor1 + lightFactor2;

      // Only this overload reports the factors to the debug info; the layer overload does not.
      DebugInfo.CurrentLayer.AddLightFactor(new Vector3(lightFactor0, lightFactor1, lightFactor2));
    }

    /// <summary>
    /// The shader must define the "PassNormal" and "PassNoLight" passes. Call this after the
    /// setters, so the applied pass uses the current parameter values.
    /// </summary>
    public void Apply()
    {
      if (_useLights)
        MyEffect.CurrentTechnique.Passes["PassNormal"].Apply();
      else
        MyEffect.CurrentTechnique.Passes["PassNoLight"].Apply();
    }

    /// <summary>
    /// Binds each light map's render target to its sampler. With true, the shop menu's maps are
    /// used, but the count still comes from GameCore.LightMapArray, so the shop array must be at
    /// least that long.
    /// </summary>
    public void SetLightMaps(bool bUseShopMaps = false)
    {
      if (bUseShopMaps)
      {
        for (int i = 0; i < GameCore.LightMapArray.Length; i++)
          MyEffect.Parameters[LightSamplerNames[i]].SetValue(GameJnG.ShopMenu.LightMapArray[i].RenderTarget);
      }
      else
      {
        for (int i = 0; i < GameCore.LightMapArray.Length; i++)
          MyEffect.Parameters[LightSamplerNames[i]].SetValue(GameCore.LightMapArray[i].RenderTarget);
      }
    }
  }
}
