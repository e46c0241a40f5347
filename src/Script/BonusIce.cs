/*
 * Removes heat by bonus_value; a negative result also adds a no-heat timer of 5.
 */
using SyreVel.JnG;

namespace SyreVel.Script 
{
	public class BonusIce : BonusBehavior
	{
		protected override void ApplyBonus(Hero hero)
		{
			if (hero.RemoveHeat(_bonusValue) < 0)
			{
				hero.AddNoHeatTimer(5);
			}
		}
	}
}
