/*
 * Spawns effects as child objects of the objects they affect: short hit effects at a contact
 * point, burning and acid damage over time, and a level-wide drunken effect. InitData must run
 * first, since every method uses the part data it caches. Burn and acid effects take their damage
 * from the hero's DPS scaled by FactorManager.DamageFactor, so ActualizeFactors should have run
 * for the level.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.JnG {

public static class FxEffect {

  private static PartData _fxDataBurn;
  private static PartData _fxDataAcid;
  private static PartData _fxDataWave;
  private static PartData _fxDataPyroHit;
  private static PartData _fxDataAcidHit;
  private static PartData _fxDataElectricHit;
  private static PartData _fxDataWaveHit;
  private static PartData _drunkenEffectData;
  
  /// <summary>
  /// Fills the cached part data that every other method here reads. StartBurning, StartAcid and
  /// StartDrunkenEffect each check their entry for null before use.
  /// </summary>
  public static void InitData() {
    _fxDataBurn = GameCore.GetPartData("fx_burn", true);
    _fxDataAcid = GameCore.GetPartData("fx_acid", true);
    _fxDataWave = GameCore.GetPartData("fx_wave", true);
    _fxDataPyroHit = GameCore.GetPartData("fx_pyro_hit", true);
    _fxDataAcidHit = GameCore.GetPartData("fx_acid_hit", true);
    _fxDataElectricHit = GameCore.GetPartData("fx_electric_hit", true);
    _fxDataWaveHit = GameCore.GetPartData("fx_wave_hit", true);
    _drunkenEffectData = GameCore.GetPartData("drunken_effect", true);
  }

  /// <summary>
  /// The child is scaled by the inverse of the target's world scale so the effect keeps its own
  /// size: a target at world scale 2 gets a child at 0.5. The contact point is turned into the
  /// target's local space and moved by up to 4 units on each axis, so repeated hits spread out. The
  /// three methods below work the same way with their own part data.
  /// </summary>
  public static void CreateFXPyroHit(GameObject targetObject, Vector2 contactPoint) {
    GameObject fxObject = targetObject.CreateChildByPartData(_fxDataPyroHit, true);
    if (fxObject != null) {
      fxObject.SetScale(1f / targetObject.WorldScale.X, 1f / targetObject.WorldScale.Y);
      fxObject.SetPosition(targetObject.GetRelativePosition(contactPoint) + Utils.GetRandomVector2(-4, -4, 4, 4));
    }
  }

  public static void CreateFXAcidHit(GameObject targetObject, Vector2 contactPoint) {
    GameObject fxObject = targetObject.CreateChildByPartData(_fxDataAcidHit, true);
    if (fxObject != null) {
      fxObject.SetScale(1f / targetObject.WorldScale.X, 1f / targetObject.WorldScale.Y);
      fxObject.SetPosition(targetObject.GetRelativePosition(contactPoint) + Utils.GetRandomVector2(-4, -4, 4, 4));
    }
  }

  public static void CreateFXElectricHit(GameObject targetObject, Vector2 contactPoint) {
    GameObject fxObject = targetObject.CreateChildByPartData(_fxDataElectricHit, true);
    if (fxObject != null) {
      fxObject.SetScale(1f / targetObject.WorldScale.X, 1f / targetObject.WorldScale.Y);
      fxObject.SetPosition(targetObject.GetRelativePosition(contactPoint) + Utils.GetRandomVector2(-4, -4, 4, 4));
    }
  }

  public static void CreateFXWaveHit(GameObject targetObject, Vector2 contactPoint) {
    GameObject fxObject = targetObject.CreateChildByPartData(_fxDataWaveHit, true);
    if (fxObject != null) {
      fxObject.SetScale(1f / targetObject.WorldScale.X, 1f / targetObject.WorldScale.Y);
      fxObject.SetPosition(targetObject.GetRelativePosition(contactPoint) + Utils.GetRandomVector2(-4, -4, 4, 4));
    }
  }

  /// <summary>
  /// Only living, mortal targets that aren't enemy projectiles or undefined get a burn effect. A
  /// target that already carries a burn child gets no second one, so burns don't stack. The damage
  /// is the hero's burn DPS times the current damage factor.
  /// </summary>
  public static void StartBurning(GameObject targetObject, Hero hero) {
    GameObject fxObject = null;
    if (_fxDataBurn != null) {
      if (targetObject.IsAlive && !targetObject.IsImmortal) {
        TargetClass targetClass = targetObject.TargetClass;
        if (targetClass != TargetClass.EnemyProjectile && targetClass != TargetClass.Undefined) {
          if (targetObject.GetChildByPartDataFlat(_fxDataBurn) == null) {
            fxObject = targetObject.CreateChildByPartData(_fxDataBurn, true);
          }
        }
      }
    }
    if (fxObject != null) {
      fxObject.MyHero = hero;
      fxObject.Damage = hero.GetBurnDPS() * FactorManager.DamageFactor;
    }
  }

  /// <summary>
  /// Follows the same rules as StartBurning. A null hero still gets the effect created, but without
  /// an owner or a damage value.
  /// </summary>
  public static void StartAcid(GameObject targetObject, Hero hero) {
    GameObject fxObject = null;
    if (_fxDataAcid != null) {
      if (targetObject.IsAlive && !targetObject.IsImmortal) {
        TargetClass targetClass = targetObject.TargetClass;
        if (targetClass != TargetClass.EnemyProjectile && targetClass != TargetClass.Undefined) {
          if (targetObject.GetChildByPartDataFlat(_fxDataAcid) == null) {
            fxObject = targetObject.CreateChildByPartData(_fxDataAcid, true);
          }
        }
      }
    }
    if (fxObject != null && hero != null) {
      fxObject.MyHero = hero;
      fxObject.Damage = hero.GetAcidDPS() * FactorManager.DamageFactor;
    }
  }

  /// <summary>
  /// At most one drunken effect lives in the main layer: if one exists this returns, otherwise one
  /// is created at the origin with unit scale.
  /// </summary>
  public static void StartDrunkenEffect(GameLevel level) {
    if (_drunkenEffectData == null) {
      return;
    }
    var list = level.MainLayer.GameObjectList;
    int count = list.Count;
    for (int i = 0; i < count; i++) {
      if (list[i].PartData == _drunkenEffectData) {
        return;
      }
    }
    level.MainLayer.CreateObjectByPartData(_drunkenEffectData, Vector2.Zero, Vector2.One, 0f, 0, false);
  }
}
}
