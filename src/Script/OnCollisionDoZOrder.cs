/*
 * Sets the z-order of objects that collide with this one to a configured value, restricted to its
 * linked objects when it has any at Init, and can destroy itself after a match.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnCollisionDoZOrder : BehaviorScript
    { 
        private int _zorder;
        public bool _checkLinkedOnly;

        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;
        }

        public override void Init()
        {
            base.Init();

            _zorder = ParamInt("zorder", 0);
            _checkLinkedOnly = !Utils.IsNullOrEmpty(MyObject.LinkedObjectList);
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            if (!_checkLinkedOnly || myObject.LinkedObjectList != null && myObject.LinkedObjectList.Contains(collisionObject))
            {
                collisionObject.ZOrder = _zorder;
                // The destroy flag is read on every matching collision, so the first match can end
                // the object.
                if (ParamBool("destroy", false))
                {
                    myObject.Destroy();
                }
            }
        }
    }
}
