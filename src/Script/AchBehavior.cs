/*
 * Reads an achievement id from $ach and a difficulty range from $diff, and unlocks that
 * achievement through GameJnG when UnlockAch is called. Subclasses decide when UnlockAch runs;
 * this class registers no events of its own.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script {
  public class AchBehavior : BehaviorScript {
    protected GameAchievementEnum _achievementId;
    protected IntRange _difficultyRange;

    public override void RegisterEvents() {
    }

    public override void Init() {
      base.Init();

      string achStr = ParamString("ach", null);
      _achievementId = GameJnG.GetAchievementIdByString(achStr);
      // Both error cases are only logged, and the id stays UNKNOWN.
      if (achStr == null) {
        this.LogErr("Undefined param $ach", new object[0]);
      } else if (_achievementId == GameAchievementEnum.UNKNOWN) {
        this.LogErr("Wrong param '$ach = {0}' - unknown achievement id", new object[] {
          achStr
        });
      }

      _difficultyRange = ParamIntRange("diff", 0, 9999);
    }

    public void UnlockAch() {
      // Nothing is unlocked for an unknown id. The default $diff range of 0 to 9999 lets the
      // current difficulty pass whenever it lies in that range.
      if (_achievementId != GameAchievementEnum.UNKNOWN && _difficultyRange.IsInRange(GameJnG.Difficulty)) {
        GameJnG.UnlockAchievement(_achievementId);
      }
    }
  }
}
