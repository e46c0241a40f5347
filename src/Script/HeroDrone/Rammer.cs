/*
 * Turns the follower drone into a ram: collisions with Man targets push it back 5 units and hit on
 * every contact, while other targets push it back 10 units and are hit at most once per follower
 * hit interval. A hit on a non-Man target also spawns a hit part that moves with the struck
 * object.
 */
using SyreVel;
using Microsoft.Xna.Framework;

namespace SyreVel.Script.HeroDrone
{
	public class Rammer : DroneFollower
	{
		protected override void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
			if (collisionObject.TargetClass == TargetClass.Man)
			{
				this.MyObject.SetPosition(this.MyObject.WorldPosition + normal * 5f);
				collisionObject.Hit(this.MyObject.Damage * this._hitDelay, DamageTypeEnum.Collision, this.MyObject);
				this.MyObject.IgnoreCollisionMode = 2;
			}
			else
			{
				this.MyObject.SetPosition(this.MyObject.WorldPosition + normal * 10f);
				if (this._hitTimer <= 0f)
				{
					this._hitTimer = this._hitDelay;
					// The timer has just been set to the hit delay, so damage is Damage * 0.2 *
					// the hero's X scale.
					float damage = this.MyObject.Damage * this._hitTimer * this.MyObject.MyHero.MyObject.Scale.X;
					if (this.MyObject.MyItem != null)
						this.MyObject.MyItem.DoOnHitCollision(this.MyObject, collisionObject, contactPoint, normal, damage);
					collisionObject.Hit(damage, DamageTypeEnum.Collision, this.MyObject);
					// The hit part takes the struck object's velocity, so the effect travels with
					// it.
					this.MyLayer.CreateObjectByPartData(this._hitPartData, contactPoint, Vector2.One, 0f, collisionObject.ZOrder, true).SetVelocity(collisionObject.Velocity);
				}
				else
					this.MyObject.IgnoreCollisionMode = 3;
			}
		}
	}
}
