/*
 * A drowning soldier. In air it keeps falling at a Y velocity of at least 20 that grows each
 * frame. In water its X velocity decays toward 0, and once its swim timer runs out it pushes
 * upward. Every environment change spawns a splash, and a change to air rolls the swim timer, with
 * a one-in-twenty chance of a bubble and a longer delay.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;

using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script.Man {
    public class Drown : BehaviorManBase {
        float _swimTimer;
        PartData _splashData;
        PartData _bubbleData;

        public override void RegisterEvents() {
            MyObject.OnUpdate += OnUpdate;
            MyObject.OnEnvironmentChanged += OnEvironmentChanged;
        }

        public override void Init() {
            MyObject.AwakePhysics(false);
            _splashData = GameCore.GetPartData("water_splash_man");
            _bubbleData = GameCore.GetPartData("water_bubble_man");
        }

        void OnUpdate(float elapsedTime) {
            switch (MyObject.Environment) {
                case EnvironmentEnum.Air:
                    // For example, vy = 5 with dt = 0.016 becomes max(20, 5) + 0.32 = 20.32.
                    MyObject.SetVelocity(MyObject.Velocity.X, Math.Max(20f, MyObject.VelocityY) + (elapsedTime * 20f));
                    break;
                case EnvironmentEnum.Water:
                    _swimTimer -= elapsedTime;
                    // After the timer expires the upward force is applied every frame until the
                    // soldier rises faster than 150. Nothing in the water branch resets the timer.
                    if (_swimTimer <= 0f && MyObject.VelocityY > -150f) {
                        MyObject.ApplyForce(0f, -400f);
                    }

                    var velX = MyObject.Velocity.X;
                    // X velocity moves toward 0 by 200 per second.
                    Utils.ChangeValueToTarget(ref velX, 0f, elapsedTime * 200f);
                    MyObject.SetVelocity(velX, MyObject.VelocityY);
                    break;
            }
        }

        void OnEvironmentChanged(EnvironmentEnum env) {
            MyObject.CreateChildByPartData(_splashData);

            if (env == EnvironmentEnum.Air) {
                if (Utils.GetRandom(20) == 0) {
                    _swimTimer = Utils.GetRandom(0.5f, 1f);
                    // The bubble is placed 20 units above its default child position.
                    MyObject.CreateChildByPartData(_bubbleData).Position.Y -= 20;
                } else {
                    _swimTimer = Utils.GetRandom(0.1f, 0.2f);
                }

            }
        }

    }
}
