/*
 * Sets fire to every object that collides with the hero's field, with the hero credited as the
 * source.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
namespace SyreVel.Script
{
	public class HeroFieldBurn : ItemBehaviorScript
	{
		public override void RegisterEvents()
		{
			this.MyHero.OnFieldCollision += new Hero.OnCollisionHandler(this.OnCollision);
		}
		private void OnCollision(GameObject go, Vector2 contactPoint, Vector2 normal)
		{
			FxEffect.StartBurning(go, this.MyHero);
		}
	}
}
