/*
 * Reuses the Xenon gunbot behavior but spawns a different part.
 */
using SyreVel.JnG;
namespace SyreVel.Script
{
	public class HeroGunbotGodfinger : HeroGunbotXenon
	{
		protected override string GetObjectName()
		{
			return "hero_gunbot_godfinger";
		}
	}
}
