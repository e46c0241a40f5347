/*
 * Grants bonus_value mana to the colliding hero at this object's position.
 */
using SyreVel.JnG;

namespace SyreVel.Script 
{
	public class BonusMana : BonusBehavior
	{
		protected override void ApplyBonus(Hero hero)
		{
			hero.AddMana(_bonusValue, MyObject.WorldPosition, true);
		}
	}
}
