/*
 * Makes an object act as a body of water. Init caches splash and bubble part data and the surface
 * height. A collision switches the other object's environment to water and may spawn a splash,
 * damp a rigid body and add bubbles; separation sets the environment back to air. The environment
 * check makes each entry act once until the object leaves.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using System;
using System.Linq;

namespace SyreVel.Script
{
    public class Water : BehaviorScript
    {
        private PartData _splashDataBig;
        private PartData _splashDataSmall;
        private PartData _bubblesData;
        private string[] _splasSoundArrayBig;
        private float _surfaceY;

        
        #region Events

        public override void RegisterEvents()
        {
            MyObject.OnCollision += this.OnCollision;
            MyObject.OnSeparation += this.OnSeparation;
        }

        #endregion  // Events

        #region Init
        public override void Init()
        {
            base.Init();

            // Levels scrolling at X speed 500 or more use the fast splash in place of the big one.
            if (MyLevel.ScrollSpeed.X >= 500)
            {
                _splashDataBig = GameCore.GetPartData("water_splash_fast");
            }
            else
            {
                _splashDataBig = GameCore.GetPartData("water_splash_big");
            }

            _splashDataSmall = GameCore.GetPartData("water_splash_small");
            _bubblesData = GameCore.GetPartData("water_bubble_impact");

            _splasSoundArrayBig = new string[] { "water_splash_big_0", "water_splash_big_1" };

            // Top edge in world space: center Y minus half the scaled frame height, e.g. Y 800,
            // height 200 and scale 1 give 700.
            _surfaceY = MyObject.WorldPosition.Y - MyObject.FrameRectangle.Height / 2 * MyObject.WorldScale.Y;
        }

        #endregion

        #region Collision Handlers

        public void OnSeparation(GameObject collisionObject)
        {
            collisionObject.SetEnvironment(EnvironmentEnum.Air);
        }

        public void OnCollision(GameObject myObject, GameObject colliObject, Vector2 contactPoint, Vector2 normal)
        {
            if (colliObject.Environment != EnvironmentEnum.Water)
            {
                colliObject.SetEnvironment(EnvironmentEnum.Water);

                // No splash for objects whose timer is 0.01 or less, or with no FxMass.
                if(colliObject.Timer > 0.01f && colliObject.PartData.FxMass > 0)
                {
                    // Splash size comes from mass and X scale, clamped to 0.075–1.3, e.g. FxMass
                    // 250 at scale 1 gives 0.5. The Y size is then stretched by VelocityY/500,
                    // clamped to 0.9–1.2.
                    float scale = Math.Min(1.3f, Math.Max(0.075f, colliObject.PartData.FxMass / 500f * colliObject.Scale.X));
                    // Small splash for scale under 0.2, for no rigid body, or for mass under 10;
                    // otherwise the big splash.
                    var splashData = ((scale < 0.2 || colliObject.RigidBody == null || colliObject.RigidBody.Mass < 10) ? _splashDataSmall : _splashDataBig);
                    GameObject gameObject = colliObject.MyLayer.CreateObjectByPartData(splashData, new Vector2(colliObject.WorldPosition.X, _surfaceY + Utils.GetRandom(-5, 5, false)),
                        new Vector2(scale, scale * Utils.Clamp(colliObject.VelocityY / 500f, 0.9f, 1.2f)), 0, MyObject.ZOrder, true);

                    if(splashData == _splashDataBig)
                    {
                        // Volume follows splash size, e.g. scale 0.5 gives 50, clamped to 30–100.
                        gameObject.PlaySound(Utils.GetRandomItem(_splasSoundArrayBig), (int)Utils.Clamp(100 * scale, 30, 100), false);
                    }
                }

                // The part-data flag skips damping and bubbles, but the environment is already set
                // to water and any splash is already spawned.
                if (colliObject.PartData.IgnoreWater)
                {
                    return;
                }

                // The object's own IgnoreWater skips only the damping; bubbles are still created
                // below.
                if (colliObject.RigidBody != null && !colliObject.IgnoreWater)
                {
                    // Entry cuts velocity to 75 percent, adds damping on top of the part's angular
                    // damping, and sets gravity to a quarter.
                    colliObject.SetVelocity(colliObject.Velocity * 0.75f);
                    colliObject.RigidBody.LinearDamping = 0.75f;
                    colliObject.RigidBody.AngularDamping = colliObject.PartData.PhysAngularDamping + 0.75f;
                    colliObject.RigidBody.GravityScale = 0.25f;
                }

                colliObject.CreateChildByPartData(_bubblesData, true);
            }
        }

        #endregion

    }
}
