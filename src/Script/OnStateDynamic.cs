/*
 * Makes the object dynamic when the state registers. Before each collision, it makes the object
 * ignore collisions with any object whose target class is Hero.
 */
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    public class OnStateDynamic: BehaviorScript
    {
        public override void RegisterEvents()
        {
            MyObject.SetDynamic(true, 1f);
            MyObject.OnBeforeCollision += OnBeforeCollision; 
        }

        /// <param name="go">GameObject colliding with own GameObject.</param>
        protected void OnBeforeCollision(GameObject go)
        {
            if (go.TargetClass == TargetClass.Hero)
            {
                MyObject.IgnoreCollisionWith(go);
            }  
        }

    }
}
