/*
 * Sends a link event to all linked objects on collision a limited number of times, then stops
 * listening and can destroy itself.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnCollisionSendLink : BehaviorScript
    {       
        private string _linkEvent;
        private int _linkValue;
        private int _repeatCount;

        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;
        }

        public override void Init()
        {
            base.Init();

            _linkEvent = ParamString("link_out", null);
            _linkValue = ParamInt("link_value", 0);
            _repeatCount = ParamInt("repeat", 1);
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            // With repeat 2, the first two collisions send the link and the second also
            // unsubscribes. With repeat 0 or less, nothing is sent and the first collision only
            // unsubscribes.
            if ( _repeatCount > 0)
            {
                myObject.SendLinkToAll(MyObject, _linkEvent, _linkValue );
                _repeatCount--;
            }

            if (_repeatCount <= 0)
            {
                myObject.OnCollision -= OnCollision;

                if (ParamBool("destroy", false))
                {
                    myObject.Destroy();
                }
            }
        }
    }
}
