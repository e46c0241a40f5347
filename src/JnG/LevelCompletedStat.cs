/*
 * Holds one end-of-level statistic, animates its shown value toward a target over time and reports
 * it as a whole percentage of a maximum.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.JnG {

	public class LevelCompletedStat {
		public string Caption;
		public string Unit;
		public float CurrValue;
		public float TargetValue;
		public float MaxValue;
		public bool ShowPercent;
		public LevelCompletedStat CompareStat;

		private Color CaptionColor;
		private Color ValueColor;

		public LevelCompletedStat() {
			CaptionColor = Color.White;
			ValueColor = Color.Yellow;
		}

		public void Update(float elapsedTime) {
			// The step is half the target per second: a target of 200 at 0.016 s per frame gives a
			// step of 3.2 × 0.5 = 1.6.
			Utils.ChangeValueToTarget(ref CurrValue, TargetValue, (TargetValue/2)*elapsedTime);
		}

		public int GetPercent() {
			// A zero or negative maximum reports 100. Otherwise the result is truncated, so 37 of
			// 50 gives 74.
			if (MaxValue > 0) {
				return (int)((CurrValue/MaxValue)*100);
			}
			return 100;
		}
	}
}
