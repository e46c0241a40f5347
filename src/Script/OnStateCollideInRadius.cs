/*
 * Each time the state registers, finds physics parts of $target_class within $radius of this
 * object in every physics layer. Each found part then handles a collision with this object at its
 * own world position, with direction (0, -1). The pooled result list goes back to the allocator
 * afterwards.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Emulate own GameObject collide with GameObjects in defined radius with $target_class only once.
    /// </summary>
    public class OnStateCollideInRadius: BehaviorScript
    {
        TargetClass _targetClasses;
        float _radius;


        public override void Init()
        {
            base.Init();

            _radius = Param("radius", 0);
            _targetClasses = DataUtils.GetTargetClassByStringArray(ParamStringArray("target_class"));
        }

        public override void RegisterEvents()
        {
            Collide();
        }

        protected void Collide()
        {
            List<GameObject> objectsInRange = MyLevel.GetPhysPartsInRangeInAllPhsLayers(MyObject.WorldPosition, _targetClasses, _radius);

            foreach (GameObject go in objectsInRange)
            {
                // The found part is the receiver, and this object is passed as the colliding one.
                go.DoOnCollision(MyObject, go.WorldPosition, new Vector2(0, -1));
            }

            GameCore.Allocator.DeleteAliasingGameObjectList(objectsInRange);
        }
    }
}
