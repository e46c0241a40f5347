/*
 * Acts as the base for weapon behaviors that gems can modify. It holds the factors, chances and
 * flags that gem scripts write into, and RecalculateParams resets them to their defaults and the
 * item's own parameters. On every hit of the item, OnHitCollision applies those modifiers: burn
 * and acid rolls, dynamo checkers, the full-health criterion bonus and the angle-based
 * angler/mangler bonus. GetDPS is left to subclasses and returns 0 here, which GemEqualizer treats
 * as "not comparable".
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public abstract class GemableItemBehavior : ItemBehaviorScript
{
    /// <summary>
    /// The count is multiplied into damage together with EqualizerFactor, and RecalculateParams
    /// clears it to 0.
    /// </summary>
    public float EqualizerCount;
    public float StreamAngleRandom;
    public int ChanceToBurn;
    public int ChanceToAcid;
    public int ChanceToLightning;
    public int ChanceToWave;
    public int BonusChanceToBurn;
    public int BonusChanceToAcid;
    public int BonusChanceToLightning;
    public int BonusChanceToWave;
    public int DynamoCount;
    public float DynamoDamageFromTotalDPS;
    public float BonusCriterionFactor;
    public float BonusAnglerManglerFactor;
    public bool IsEnabledAutorack;
    public bool IsEnabledMouseGun;
    public bool IsEnabledBondShot;
    public PhysClass ExtraHitTo;
    /// <summary>
    /// Each chance is a percentage, and its final value is the base value plus the matching bonus.
    /// </summary>
    public List<BehaviorData> ShotBehaviorDataList;

    public float DamageFactor = 1f;
    public float EqualizerFactor = 1f;
    public float HeatFactor = 1f;
    public float FireRateFactor = 1f;
    public float LifeTimeFactor = 1f;
    public float ChanceFactor = 1f;

    /// <summary>
    /// These part templates are looked up by id in Init and are used as spawn data in
    /// OnHitCollision.
    /// </summary>
    protected PartData _dynamoCheckerData;
    protected PartData _criterionData;
    protected PartData _dynamoLightningData;
    protected PartData _anglerManglerHitData;

    public float GetDamageFactor()
    {
        float factor = DamageFactor;

        // Example: DamageFactor 1.5, EqualizerFactor 2 and count 1 give 3. Without an equalizer
        // the result stays 1.5.
        if (EqualizerCount > 0 && EqualizerFactor > 1)
        {
            factor *= EqualizerFactor * EqualizerCount;
        }

        return factor;
    }

    public int GetFinalChanceToBurn() { return ChanceToBurn + BonusChanceToBurn; }
    public int GetFinalChanceToAcid() { return ChanceToAcid + BonusChanceToAcid; }
    public int GetFinalChanceToLightning() { return ChanceToLightning + BonusChanceToLightning; }
    public int GetFinalChanceToWave() { return ChanceToWave + BonusChanceToWave; }

    public virtual float GetDPS()
    {
        return 0;
    }

    public override void RecalculateParams()
    {
        base.RecalculateParams();

        ExtraHitTo        = PhysClass.Undefined;
        DamageFactor      = 1f;
        EqualizerFactor   = 1f;
        EqualizerCount    = 0f;
        HeatFactor        = 1f;
        FireRateFactor    = 1f;
        LifeTimeFactor    = 1f;
        ChanceToBurn      = ParamInt("chance_to_burn", 0);
        ChanceToAcid      = ParamInt("chance_to_acid", 0);
        ChanceToLightning = ParamInt("chance_to_lightning", 0);
        ChanceToWave      = ParamInt("chance_to_wave", 0);
        BonusChanceToBurn       = 0;
        BonusChanceToAcid       = 0;
        BonusChanceToLightning  = 0;
        BonusChanceToWave       = 0;
        DynamoCount       = 0;
        DynamoDamageFromTotalDPS = 0f;
        BonusCriterionFactor     = 0f;
        BonusAnglerManglerFactor = 0f;
        StreamAngleRandom = 0;
        // ChanceFactor is not among the resets here, so whatever value it holds carries over.
        ShotBehaviorDataList = null;
    }

    public override void Init()
    {
        base.Init();

        _dynamoCheckerData     = GameCore.GetPartData("gem_dynamo_checker");
        _dynamoLightningData   = GameCore.GetPartData("gem_dynamo_lightning_strike");
        _criterionData         = GameCore.GetPartData("gem_criterion_hit");
        _anglerManglerHitData  = GameCore.GetPartData("gem_angler_mangler_hit");
    }

    public override void RegisterEvents()
    {
        base.RegisterEvents();

        // Every hit of the owning item goes through OnHitCollision.
        MyItem.OnHitCollision += OnHitCollision;
    }

    public virtual void OnHitCollision(GameObject shotObject, GameObject targetObject, Vector2 contactPoint, Vector2 normal, float damage)
    {
        // Chance is a percentage scaled by ChanceFactor. A burn chance of 25 with factor 1 starts
        // burning only when the roll comes in under 25.
        float chance = GetFinalChanceToBurn() * ChanceFactor;

        if (chance > 0)
        {
            // The pyro hit effect plays on every hit while the chance is positive, whether or not
            // the roll succeeds.
            FxEffect.CreateFXPyroHit(targetObject, contactPoint);

            if (Utils.GetRandom(0, 99) < chance)
            {

                FxEffect.StartBurning(targetObject, MyHero);
            }
        }

        chance = GetFinalChanceToAcid() * ChanceFactor;

        if (chance > 0)
        {
            FxEffect.CreateFXAcidHit(targetObject, contactPoint);

            if (Utils.GetRandom(0, 99) < chance)
            {
                FxEffect.StartAcid(targetObject, MyHero);
            }
        }

        // Dynamo applies only to enemies. It keeps DynamoCount live checkers on the target's main
        // part and counts existing ones so repeated hits top up rather than stack.
        if (DynamoCount > 0 &&
            (targetObject.TargetClass & TargetClass.AllEnemy) != 0)
        {
            GameObject part = targetObject.GetMainPart();

            int checkers = 0;

            if (part.ChildObjectListFront != null)
            {
                foreach (GameObject obj in part.ChildObjectListFront)
                {
                    if (obj.PartData == _dynamoCheckerData && obj.IsAlive)
                    {
                        checkers++;
                    }
                }
            }

            // Example: DynamoCount 3 with one live checker creates two more. Each deals the hero's
            // total DPS times DynamoDamageFromTotalDPS.
            for (int i = checkers; i < DynamoCount; i++)
            {
                GameObject checker = MyLayer.CreateObjectByPartData(_dynamoCheckerData, contactPoint, Vector2.One, 0, 1, false);
                checker.Damage = MyHero.GetTotalDPS() * DynamoDamageFromTotalDPS;
                checker.Init();
                checker.LevelInit();
                checker.Activate();
                // Attaching with the offset from the part keeps each checker at the contact point
                // while it rides along with the part.
                part.AddChildRelative(checker, checker.WorldPosition.X - part.WorldPosition.X, checker.WorldPosition.Y - part.WorldPosition.Y);
            }
        }

        // criterion hit all health fills
        if (BonusCriterionFactor > 1 &&
            ((targetObject.HitPart != null && targetObject.HitPart.HPPercent == 1) ||
             (targetObject.HitPart == null && targetObject.HPPercent == 1)))
        {
            // The extra hit is (factor - 1) times damage, so with the normal hit the total equals
            // factor times damage. Example: factor 1.5 and damage 40 add 20.
            if (damage > 0)
            {
                GameObject obj = MyLayer.CreateObjectByPartData(_criterionData, contactPoint, Vector2.One, 0, 1, false);
                targetObject.Hit((BonusCriterionFactor - 1) * damage, shotObject.DamageType, shotObject);

                // The hit marker is attached to the target only while its HP still exceeds the
                // shot's damage; otherwise it stays loose in the layer.
                if (targetObject.CurrentHP > damage)
                {
                    targetObject.AddChildRelative(obj, obj.WorldPosition.X - targetObject.WorldPosition.X,
                        obj.WorldPosition.Y - targetObject.WorldPosition.Y);
                }
            }
        }

        if (BonusAnglerManglerFactor != 0)
        {
            // angler/mangler bonus
            float angle = Utils.RadToDeg(Utils.GetRotationTo(MyHero.MyObject.WorldPosition, contactPoint));

            // The angle from the hero to the contact point is shifted by ±90 and folded into
            // [0,1]. Example: 45° becomes -45 and gives factor 0.5, 10° gives 0.89 and 0° gives 0.
            if (angle >= 0 && angle <= 90)
            {
                angle -= 90;
            }
            else
            {
                angle += 90;
            }


            float factor = Math.Abs((angle % 90) / 90f);
            // The same factor scales the effect sprite and the bonus damage:
            // BonusAnglerManglerFactor * factor * damage.
            targetObject.MyLayer.CreateObjectByPartData(_anglerManglerHitData, contactPoint, new Vector2(factor), Utils.GetRotationTo(contactPoint, MyHero.MyObject.WorldPosition), 1, false);
            targetObject.Hit(BonusAnglerManglerFactor * factor * damage, shotObject.DamageType, shotObject);
        }
    }

    /// <summary>
    /// For the four chance names, this reports the base and final values only when either is
    /// non-zero, and otherwise returns false with zeros. Other names go to the base class.
    /// </summary>
    public override bool TryGetParamSummary(string name, out float value, out float finalValue)
    {
        if (Utils.Equals(name, "chance_to_burn"))
        {
            if (ChanceToBurn != 0 || BonusChanceToBurn != 0)
            {
                value      = ChanceToBurn;
                finalValue = GetFinalChanceToBurn();
                return true;
            }
            value = finalValue = 0;
            return false;
        }

        if (Utils.Equals(name, "chance_to_acid"))
        {
            if (ChanceToAcid != 0 || BonusChanceToAcid != 0)
            {
                value      = ChanceToAcid;
                finalValue = GetFinalChanceToAcid();
                return true;
            }
            value = finalValue = 0;
            return false;
        }

        if (Utils.Equals(name, "chance_to_lightning"))
        {
            if (ChanceToLightning != 0 || BonusChanceToLightning != 0)
            {
                value      = ChanceToLightning;
                finalValue = GetFinalChanceToLightning();
                return true;
            }
            value = finalValue = 0;
            return false;
        }

        if (Utils.Equals(name, "chance_to_wave"))
        {
            if (ChanceToWave != 0 || BonusChanceToWave != 0)
            {
                value      = ChanceToWave;
                finalValue = GetFinalChanceToWave();
                return true;
            }
            value = finalValue = 0;
            return false;
        }

        return base.TryGetParamSummary(name, out value, out finalValue);
    }
}
}
