/*
 * Spawns an object whenever the hero begins taking a hit, optionally only while the hero has
 * shield left. The object is created at the hero's position, with this item's object as the
 * parent.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class ItemOnHeroHitCreate : ItemBehaviorCreateBase
{
    private bool _checkShield;

    public override void RegisterEvents()
    {
        MyHero.OnHitBegin += OnHitBegin;
    }

    public override void Init()
    {
        base.Init();
        _checkShield = ParamBool("check_shield", false);
    }

    private void OnHitBegin(ref float damage, DamageTypeEnum damageType, GameObject hittingObject)
    {
        // The incoming damage is passed by ref but is not changed here.
        if (!_checkShield || MyHero.Shield > 0)
        {
            CreateObject(MyHero.MyObject.Position, MyObject);            
        }
    }

}
}
