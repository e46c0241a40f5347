/*
 * Grants the hero a damage factor while its object's HP is low. Each Update applies the factor and
 * keeps one effect object while HP is 30 or less and the hero is alive. Otherwise CancelPanic
 * zeroes the factor and destroys the effect, and StartInSlot also calls it to start clean.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class HeroEquipmentPanicAttack : ItemBehaviorScript
{
    private float _factor;
    private PartData _panicData;
    private GameObject _panicObject;

    public override void Init()
    {
        base.Init();
        _panicData = GameCore.GetPartData("panic_attack");
    }

    public override void RecalculateParams()
    {
        base.RecalculateParams();
        // The parameter is a percentage, so 50 gives 0.5.
        _factor = Param("factor", 0) / 100;
    }

    private void CancelPanic()
    {
        MyHero.PanicAttackFactor = 0;

        if (_panicObject != null)
        {
            _panicObject.Destroy();
            _panicObject = null;
        }
    }

    public override void StartInSlot()
    {
        base.StartInSlot();
        CancelPanic();
    }

    public override void Update(float elapsedTime)
    {
        // The threshold is an absolute HP value of 30, not a percentage of maximum.
        if (MyHero.MyObject.IsAlive && MyHero.MyObject.CurrentHP <= 30)
        {
            MyHero.PanicAttackFactor = _factor;

            if (_panicObject == null)
            {
                _panicObject = MyHero.MyObject.CreateChildByPartData(_panicData, true);
            }
        }
        else
        {
            CancelPanic();
        }

    }

}
}
