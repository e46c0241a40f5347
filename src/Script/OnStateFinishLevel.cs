/*
 * Finishes the level with the configured mode and fade delay on registration, but only when
 * DoInEditor allows it.
 */
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
    public class OnStateFinishLevel : FinishLevelBehavior
	{
		public override void RegisterEvents()
        {
			if (DoInEditor)
			{
				FinishLevel();
			}
        }
	}
}
