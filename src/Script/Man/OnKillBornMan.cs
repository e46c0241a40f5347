/*
 * When the object is killed, it spawns a random number of soldiers on the level's main layer
 * around its position. The parameters are read at kill time. Type 2 spawns opening parachutists
 * with a stronger upward toss; any other type spawns plain "man".
 */
using SyreVel;
using SyreVel.JnG;
using SyreVel.Script;

using Microsoft.Xna.Framework;

namespace SyreVel.Script.Man {
    public class OnKillBornMan : BehaviorScript {
        IntRange _manCount;
        int _manType;

        public override void RegisterEvents() {
            MyObject.OnKill += OnKill;
        }

        void OnKill() {
            var spread = ParamVector2Range("offset");
            _manCount = ParamIntRange("count");
            _manType = ParamInt("type");

            PartData manData;
            switch (_manType) {
                case 2:
                    manData = GameCore.GetPartData("man_parachute_open");
                    break;
                default:
                    manData = GameCore.GetPartData("man");
                    break;
            }

            // A count of zero or less spawns nobody.
            for (int i = _manCount.GetRandom(); i > 0; i--) {
                var offset = spread.GetRandom();

                // Each soldier is placed at a random offset from the "offset" range, on Z order
                // 20.
                var manObject = MyLayer.MyLevel.MainLayer.CreateObjectByPartData(
                    manData,
                    MyObject.WorldPosition + offset,
                    Vector2.One,
                    0f,
                    20,
                    true);

                switch (_manType) {
                    case 2:
                        manObject.SetVelocity(Utils.GetRandom(-200, 200, false), Utils.GetRandom(-250, -600, false));
                        break;
                    default:
                        manObject.SetVelocity(Utils.GetRandom(-100, 100, false), Utils.GetRandom(-150, -200, false));
                        break;
                }

                // Soldiers moving right are flipped; the others are not.
                manObject.SetFlip(manObject.VelocityX > 0, false);
            }
        }
    }
}
