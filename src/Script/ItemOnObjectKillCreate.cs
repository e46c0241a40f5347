/*
 * Spawns an object where a matching main part is killed. Init builds the target class mask from
 * the parameter strings. Each kill in the level then goes through OnObjectKill, which spawns at
 * the killed object with it as parent and stops the two from colliding.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public class ItemOnObjectKillCreate : ItemBehaviorCreateBase
{
    private TargetClass _targetClass;
    private bool _applyDemolisher;

    public override void RegisterEvents()
    {
        MyLevel.OnObjectKill += OnObjectKill;
    }

    public override void Init()
    {
        base.Init();
        
        _targetClass = DataUtils.GetTargetClassByStringArray(ParamStringArray("target_class"));
        _applyDemolisher = ParamBool("apply_demolisher", false);
    }

    private void OnObjectKill(GameObject killedObject)
    {
        if (killedObject.IsMainPart)
        {
            // A kill qualifies by its target class, or as a building when the demolisher option is
            // on and the hero has demolisher enabled.
            if ((killedObject.TargetClass & _targetClass) != 0 || (_applyDemolisher && MyHero.IsDemolisherEnabled && (killedObject.PartData.TargetClass & TargetClass.Building) != 0))
            {
                GameObject obj = CreateObject(killedObject.WorldPosition, killedObject);
                // This keeps the new object from colliding with the object it came from.
                killedObject.IgnoreCollisionWith(obj);
            }
            
        }
    }

}
}
