/*
 * Forwards a configured link event to whatever this object collides with, optionally only for
 * objects in its own linked list, and can destroy itself afterwards. Init reads the parameters and
 * decides the linked-only filter once. RegisterEvents subscribes the collision handler, and Init
 * must run before any collision for the filter to be set.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnCollisionDoLink : BehaviorScript
    {       
        private string _linkEvent;
        private int _linkValue;
        public bool _checkLinkedOnly;

        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;
        }

        public override void Init()
        {
            base.Init();

            _linkEvent = ParamString("link_out", null);
            _linkValue = ParamInt("link_value", 0);
            _checkLinkedOnly = !Utils.IsNullOrEmpty(MyObject.LinkedObjectList);
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            if (!_checkLinkedOnly || myObject.LinkedObjectList != null &&  myObject.LinkedObjectList.Contains(collisionObject))
            {
                collisionObject.DoOnLink(MyObject, _linkEvent, _linkValue );
                if (ParamBool("destroy", false))
                {
                    myObject.Destroy();
                }
            }            
        }
    }
}
