/*
 * Spawns one object each time the item starts in a slot, with no parent, so placement follows the
 * base class's parentless rules.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class ItemOnStartCreate : ItemBehaviorCreateBase
{
    public override void StartInSlot()
    {
        base.StartInSlot();
        CreateObject(Vector2.Zero);
    }
}
}
