/*
 * A hero bomb ball that keeps a constant speed of MAX_SPEED, bounces off the camera view edges,
 * and changes course when a hero shot hits it. RegisterEvents subscribes OnUpdate to both the game
 * and editor update events, and subscribes OnCollision. Init loads the two effect part datas used
 * by Bounce and by the explosion branch. Each update first rescales the velocity to MAX_SPEED,
 * then keeps the ball inside the view inset by BOUNCE_RADIUS. Any other collision spawns an
 * explosion that carries the ball's damage and hero, and the ball keeps flying.
 */
using System;

using Microsoft.Xna.Framework;

namespace SyreVel.Script.HeroBomb {
    public class BombArcaball : BehaviorScript {
        PartData _bounceEffectData;
        PartData _hitEnemyData;
        /// <summary>
        /// Speed the ball is held at: OnUpdate rescales any other nonzero velocity to this length,
        /// and the hero-shot branch launches at exactly this length.
        /// </summary>
        const int MAX_SPEED = 1600;
        /// <summary>
        /// Distance inside the camera view edges at which the ball is clamped and reflected.
        /// </summary>
        const int BOUNCE_RADIUS = 10;


        public override void RegisterEvents() {
            MyObject.OnUpdate += OnUpdate;
            MyObject.OnEditorUpdate += OnUpdate;
            // Initial collision filter; once the object is older than 0.1 s, OnUpdate replaces the
            // second argument with Human | Shield and keeps the first through RigidBody.HitTo.
            MyObject.RigidBody.SetCollisionCategories(PhysClass.Pickable | PhysClass.Enemy | PhysClass.Boss | PhysClass.Corpse | PhysClass.Wall, PhysClass.ShotHero);
            MyObject.OnCollision += OnCollision;
            MyObject.RotationSpeed = 20f;
        }

        public override void Init() {
            base.Init();
            _bounceEffectData = GameCore.GetPartData("arcaball_bounce");
            _hitEnemyData = GameCore.GetPartData("explo_arcaball");
        }

        void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal) {
            // ignoring self
            if (collisionObject.PartData == MyObject.PartData) {
                return;
            }

            // The new direction is the hitting shot's heading, or a random angle if that shot is
            // stationary, rotated by a random -0.3..0.3 rad (about ±17°). For example, a shot
            // moving along +X sends the ball off at up to 17° either side of +X at 1600.
            if (collisionObject.TargetClass == TargetClass.ShotHero) {
                var dir = collisionObject.Velocity;
                if (dir != Vector2.Zero) {
                    dir.Normalize();
                } else {
                    dir = Utils.GetVelocityVector2(1f, Utils.GetRandom(0f, 2f * (float)Math.PI));
                }
                dir = Vector2.Transform(dir, Matrix.CreateRotationZ(Utils.GetRandom(-0.3f, 0.3f)));

                MyObject.SetVelocity(dir * MAX_SPEED);

                Bounce();
            } else {
                // The explosion is created on the collided object's layer at the contact point, so
                // its damage comes from the ball while it belongs to that layer.
                var expl = collisionObject.MyLayer.CreateObjectByPartData(_hitEnemyData, contactPoint, Vector2.One, 0f);
                expl.Damage = MyObject.Damage;
                expl.MyHero = MyObject.MyHero;
            }
        }

        /// <summary>
        /// Spawns the bounce effect twice: once as a child of the ball and once as a free object
        /// left on the layer at the ball's current position.
        /// </summary>
        void Bounce() {
            MyObject.CreateChildByPartData(_bounceEffectData, false);
            MyLayer.CreateObjectByPartData(_bounceEffectData, MyObject.WorldPosition, Vector2.One, 0f);
        }

        void OnUpdate(float elapsedTime) {
            // obstacles
            if (MyObject.Timer > 0.1f && MyObject.RigidBody != null) {
                MyObject.RigidBody.SetCollisionCategories(MyObject.RigidBody.HitTo, PhysClass.Human | PhysClass.Shield);
            }

            // A zero velocity gets a random direction at full speed; any other length is rescaled.
            // For example, (300, 400) has length 500 and becomes (960, 1280).
            var len = MyObject.Velocity.Length();
            if (len == 0f) {
                MyObject.SetVelocity(Utils.GetVelocityVector2(1f, Utils.GetRandom(0f, 2f * (float)Math.PI)) * MAX_SPEED);
            } else if (len != MAX_SPEED) {
                MyObject.SetVelocity(Vector2.Normalize(MyObject.Velocity) * MAX_SPEED);
            }

            // bounce screen edges
            if (MyObject.WorldPosition.X >= MyObject.MyCamera.ViewBottomRightInWorld.X - BOUNCE_RADIUS) {
                // Right edge: the ball is clamped back to BOUNCE_RADIUS inside the view. X is
                // flipped and Bounce fires only if X still points outward, so a ball already
                // heading back is not reflected twice and doesn't spawn repeated effects.
                MyObject.SetPosition(
                    MyObject.MyCamera.ViewBottomRightInWorld.X - BOUNCE_RADIUS,
                    MyObject.WorldPosition.Y);
                if (MyObject.Velocity.X > 0) {
                    MyObject.SetVelocity(
                        MyObject.Velocity.X * -1,
                        MyObject.Velocity.Y);
                    Bounce();
                }
            } else if (MyObject.WorldPosition.X <= MyObject.MyCamera.ViewTopLeftInWorld.X + BOUNCE_RADIUS) {
                // The edge tests form an else-if chain, so only one edge is handled per update,
                // and a ball in a corner gets its second reflection on a later frame.
                MyObject.SetPosition(
                    MyObject.MyCamera.ViewTopLeftInWorld.X + BOUNCE_RADIUS,
                    MyObject.WorldPosition.Y);
                if (MyObject.Velocity.X < 0) {
                    MyObject.SetVelocity(
                        MyObject.Velocity.X * -1,
                        MyObject.Velocity.Y);
                    Bounce();
                }
            } else if (MyObject.WorldPosition.Y <= MyObject.MyCamera.ViewTopLeftInWorld.Y + BOUNCE_RADIUS) {
                // Top edge: mirrors Y only while the ball still moves toward the view's top-left
                // Y.
                MyObject.SetPosition(
                    MyObject.WorldPosition.X,
                    MyObject.MyCamera.ViewTopLeftInWorld.Y + BOUNCE_RADIUS);
                if (MyObject.Velocity.Y < 0) {
                    MyObject.SetVelocity(
                        MyObject.Velocity.X,
                        MyObject.Velocity.Y * -1);
                    Bounce();
                }
            } else if (MyObject.WorldPosition.Y >= MyObject.MyCamera.ViewBottomRightInWorld.Y - BOUNCE_RADIUS) {
                // Bottom edge: mirrors Y only while the ball still moves toward the view's
                // bottom-right Y.
                MyObject.SetPosition(
                    MyObject.WorldPosition.X,
                    MyObject.MyCamera.ViewBottomRightInWorld.Y - BOUNCE_RADIUS);
                if (MyObject.Velocity.Y > 0) {
                    MyObject.SetVelocity(
                        MyObject.Velocity.X,
                        MyObject.Velocity.Y * -1);
                    Bounce();
                }
            }
        }
    }
}
