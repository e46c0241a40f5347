/*
 * Pickup whose ApplyBonus leaves the hero unchanged; only the base counting runs.
 */
using SyreVel.JnG;

namespace SyreVel.Script 
{
	public class BonusScore : BonusBehavior
	{
		protected override void ApplyBonus(Hero hero)
		{
		}
	}
}
