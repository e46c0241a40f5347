/*
 * Spawns an object where an item's shot collides. ApplyToItem hooks the item's hit event, Init
 * reads the placement options, and OnHitCollision uses the base class's CreateObject to spawn at
 * the contact point. It then sets the damage and may turn the new object toward the hero or along
 * the surface normal.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class GemOnCollisionCreate : ItemBehaviorCreateBase
{
    private bool _normalRotation;
    private bool _aimToHero;
    private bool _targetIsParent;
    private bool _onlyHittable;

    public override void ApplyToItem(HeroItem item)
    {
        if (item != null)
        {
            // Removing before adding keeps exactly one subscription when the gem is applied again.
            item.OnHitCollision -= OnHitCollision;
            item.OnHitCollision += OnHitCollision;
        }
    }

    public override void Init()
    {
        base.Init();

        _normalRotation = ParamBool("normal", false);
        _aimToHero      = ParamBool("aim_to_hero", false);
        _targetIsParent = ParamBool("on_target", false);
        _onlyHittable   = ParamBool("only_hittable", false);
        // This re-reads damage with a default of 0 instead of the base class's -1, so the spawned
        // object's damage is set to 0 when the parameter is missing.
        _damage         = Param("damage", 0);
    }

    public void OnHitCollision(GameObject shotObject, GameObject targetObject, Vector2 contactPoint, Vector2 normal, float damage)
    {
        // && binds tighter than ||, so with only_hittable set the target must be mortal and its
        // main part must have HP above zero.
        if (!_onlyHittable || !targetObject.IsImmortal && targetObject.GetMainPart().CurrentHP > 0)
        {
            // With on_target, the spawned object is anchored to the hit target rather than the
            // shot.
            GameObject obj = CreateObject(contactPoint, _targetIsParent ? targetObject : shotObject);

            if (_damage >= 0 && obj != null)
            {
                // The cast to long drops any fraction, so a damage of 12.7 becomes 12.
                obj.Damage = (long)_damage;
            }
            // Aiming at the hero takes priority over the normal rotation when both options are
            // set. Both add a random angle from the range, which the base class keeps in radians.
            if (_aimToHero && MyHero != null && obj != null)
            {
                obj.SetRotation(Utils.GetRotationTo(obj.WorldPosition, MyHero.MyObject.WorldPosition) + _rotationRange.GetRandom());
            }
            else if (_normalRotation && obj != null)
            {
                obj.SetRotation(Utils.GetRotationFromZero(normal) + _rotationRange.GetRandom());
            }
        }

    }

}
}
