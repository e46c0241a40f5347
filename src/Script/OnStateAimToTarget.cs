/*
 * Turns the object toward a random visible target within $max_radius each time the state
 * registers. It searches the first target class and falls back to the second class if nothing is
 * found. It can drop targets that lie outside the $arc angle range measured from the object's own
 * rotation. If no target is left, it sets a random rotation from the arc instead. All lists are
 * pooled and returned to the allocator at the end.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnStateAimToTarget: BehaviorScript
    {
        TargetClass _targetClass;
        TargetClass _targetClass2;
        float _maxRadius;
        FloatRange _aimArcRange;
        bool _useAimLimit;

        public override void Init()
        {
            base.Init();

            // Defaults: radius 500, arc 0..359 degrees (a full turn), aim limit off.
            _maxRadius = Param("max_radius", 500);

            _aimArcRange = ParamRange("arc", 0, 359);

            _useAimLimit = ParamBool("aim_limit", false);

            // Without $target_class the first search looks for all enemies. Without
            // $target_class_2 the fallback search looks for Man.
            string[] strTargetClass = ParamStringArray("target_class");
            if (strTargetClass != null)
            {
                _targetClass = DataUtils.GetTargetClassByStringArray(strTargetClass);
            }
            else
            {
                _targetClass = TargetClass.AllEnemy;
            }
            
            strTargetClass = ParamStringArray("target_class_2");
            if (strTargetClass != null)
            {
                _targetClass2 = DataUtils.GetTargetClassByStringArray(strTargetClass);
            }
            else
            {
                _targetClass2 = TargetClass.Man;
            }
        }

        public override void RegisterEvents()
        {   
            // The object is placed in the ignore list so it never picks itself.
            List<GameObject> ignoreObject = GameCore.Allocator.GetGameObjectList();
            ignoreObject.Add(MyObject);

            List<GameObject> targetList = MyLevel.GetVisibleObjectsInRangeInAllPhysLayers(MyObject.WorldPosition, _targetClass, _maxRadius, ignoreObject);

            if (targetList.Count == 0)
            {
                // The empty first result goes back to the allocator before the second search
                // replaces it.
                GameCore.Allocator.DeleteAliasingGameObjectList(targetList);
                targetList = MyLevel.GetVisibleObjectsInRangeInAllPhysLayers(MyObject.WorldPosition, _targetClass2, _maxRadius, ignoreObject);
            }

            if (_useAimLimit)
            {
                // Iterates backwards so that indices stay valid as out-of-arc targets are removed.
                for (int i = targetList.Count - 1;i >= 0; --i)
                {
                    int rot = (int)Utils.RadToDeg(MyObject.GetRotationToTarget(targetList[i]));
                    // Makes the target angle relative to this object's own world rotation. The
                    // result is wrapped into 0..359 before it is tested against the arc.
                    rot -= ((int)Utils.RadToDeg(MyObject.WorldRotation)) % 360;                    
                    // Example: a target at 30° with an own rotation of 90° gives -60; then (-60 %
                    // 360 + 360) % 360 = 300.
                    rot = ((rot % 360) + 360) % 360;
                    if (rot < _aimArcRange.From || rot > _aimArcRange.To)
                    {
                        targetList.RemoveAt(i);
                    }
                }
            }

            if (targetList.Count == 0)
            {
                // With no target left, the object takes a random angle from the arc, converted to
                // radians. This angle is set without the parent correction applied below.
                MyObject.SetRotation(Utils.DegToRad(_aimArcRange.GetRandom()));
            }
            else
            {
                GameObject target = Utils.GetRandomItem(targetList);
                float rot = MyObject.GetRotationToTarget(target);
                // For a child, the parent's world rotation is subtracted from the target angle. An
                // object without a parent takes the angle as it is.
                if (MyObject.ParentObject != null)
                {
                    MyObject.SetRotation(rot - MyObject.ParentObject.WorldRotation);
                }
                else
                {
                    MyObject.SetRotation(rot);
                }
            }

            GameCore.Allocator.DeleteAliasingGameObjectList(targetList);
            GameCore.Allocator.DeleteAliasingGameObjectList(ignoreObject);

        }
    }
}
