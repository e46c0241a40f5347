/*
 * Carries a ray cast's start, collision point, normal and hit object.
 */
using Microsoft.Xna.Framework;

namespace SyreVel {

    public class RayCastResult {
        public Vector2 StartPoint;
        public Vector2 CollisionPosition;
        public Vector2 CollisionNormal;
        public GameObject TargetObject;
        /// <summary>
        /// Recomputed on each read: start (0,0) to hit (3,4) gives 5.
        /// </summary>
        public float Length { get { return (this.CollisionPosition - this.StartPoint).Length(); }}
    }
}
