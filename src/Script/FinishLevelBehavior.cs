/*
 * Reads a finish mode and a fade delay from the script parameters during Init and hands both to
 * GameJnG.SetFinishLevel when a subclass calls FinishLevel. It registers no events of its own.
 */
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class FinishLevelBehavior : BehaviorScript
	{
		protected FinishLevelModeEnum _mode;
		protected float _fadeDelay;


		// --------------------------------
		// RegisterEvents
		// --------------------------------

		public override void RegisterEvents()
		{
		}


		// --------------------------------
		// Init
		// --------------------------------

		public override void Init()
		{
			// Cleared before base.Init rather than after, so the value is already in place while
			// the base setup runs.
			_doInEditor = false;
			base.Init();

			// Modes 1, 2 and 3 pick a winning mode. A missing parameter, 0 or any other number
			// falls through to Failed.
			switch (ParamInt("mode", 0))
			{
				case 1:
					_mode = FinishLevelModeEnum.WinAndFlyOut;
					break;
				case 2:
					_mode = FinishLevelModeEnum.WinToShop;
					break;
				case 3:
					_mode = FinishLevelModeEnum.WinAndBlackHole;
					break;
				default:
					_mode = FinishLevelModeEnum.Failed;
					break;
			}
			// The default depends on the mode: 750 for Failed and 2000 otherwise. The value is
			// divided by 1000, so 2000 becomes 2.0.
			_fadeDelay = Param("fade_delay", _mode == FinishLevelModeEnum.Failed ? 750 : 2000) / 1000f;
		}


		// --------------------------------
		// FinishLevel
		// --------------------------------

		protected void FinishLevel()
		{
			GameJnG.SetFinishLevel(MyLevel, _mode, _fadeDelay);
		}
	}
}
