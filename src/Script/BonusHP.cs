/*
 * Heals the hero by bonus_value, or gives mana instead when Quazitron is enabled.
 */
using System;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class BonusHP : BonusBehavior
	{
		protected override void ApplyBonus(Hero hero)
		{
			var bonusValue = _bonusValue;
			if (hero.IsZeldorPanzerEnabled)
			{
				// Divided by 10 and capped at 1: 50 gives 1, 5 gives 0.5.
				bonusValue = Math.Min(1, bonusValue / 10);
			}
			if (hero.IsQuazitronEnabled)
			{
				hero.AddMana(bonusValue, MyObject.WorldPosition, true);
				return;
			}
			hero.AddHP(bonusValue, _textMode);
		}
	}
}
