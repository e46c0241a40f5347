/*
 * Raises the hero's damage while its shield is full and shows an effect for as long as that holds.
 * Each Update either sets the damage factor from MaxShield and keeps one effect object alive, or
 * resets the factor to 1 and removes the effect. StartInSlot clears any effect left from an
 * earlier run.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class HeroEquipmentHarmonicAmplifier : ItemBehaviorScript
{
    GameObject _effectObject;
    PartData _effectData;

    public override void Init()
    {
        base.Init();
        _effectData = GameCore.GetPartData("hero_harmonic_amplifier");
    }

    public override void StartInSlot()
    {
        base.StartInSlot();

        if (_effectObject != null)
        {
            _effectObject.Destroy();
            _effectObject = null;
        }

    }

    public override void Update(float elapsedTime)        
    {
        // A hero without shield capacity never qualifies, because MaxShield must be positive.
        if (MyHero.MaxShield > 0 && MyHero.Shield >= MyHero.MaxShield)
        {
            // Example: MaxShield 50 gives a factor of 1.5.
            MyHero.DamageFactorHarmonicAmplifier = 1 + MyHero.MaxShield / 100f;
            
            // The effect is recreated if it was destroyed elsewhere, so one stays visible while
            // the shield is full.
            if (_effectObject == null || !_effectObject.IsAlive)
            {
                _effectObject = MyHero.MyObject.CreateChildByPartData(_effectData, true);
            }
            
        }
        else
        {
            MyHero.DamageFactorHarmonicAmplifier = 1f;

            if (_effectObject != null)
            {
                _effectObject.Destroy();
                _effectObject = null;
            }
        }
    }
}
}
