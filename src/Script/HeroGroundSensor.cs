/*
 * Hero sensor that hits whatever it collides with at most once every 0.2 s and pushes the hero
 * back from lethal objects and enemies.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	/// <summary>
	/// Hit to hero with damage
	/// </summary>
	public class HeroGroundSensor : HeroHitSensor
	{
		private bool _isHitReady;
		private float _hitTimer;
		/// <summary>
		/// Set to 2 s after each hit and counted down every frame. While it is above zero, a repeat
		/// collision within 2 s also damages the hero.
		/// </summary>
		private float _firstHitTimer;

		public override void RegisterEvents()
		{
			MyObject.OnCollision += new GameObject.OnCollisionHandler(OnCollision);
			MyObject.OnUpdate += new GameObject.OnUpdateHandler(OnUpdate);
		}

		public void OnUpdate(float elapsedTime)
		{
			Utils.ChangeValueToTarget(ref _firstHitTimer, 0, elapsedTime);
			// When the countdown reaches zero, the sensor is armed and the countdown restarts,
			// giving one armed moment every 0.2 s.
			if (Utils.ChangeValueToTarget(ref _hitTimer, 0, elapsedTime))
			{
				_isHitReady = true;
				_hitTimer = 0.2f;
			}
		}

		public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
			if (collisionObject.PhysClass == PhysClass.Bonus) // don't add hit effect on bonuses 
			{
				return;
			}

			if ((collisionObject.PhysClass & (PhysClass.Lethal | PhysClass.EnemyAir | PhysClass.EnemyGround)) != 0) // hit to Lethal and Enemy
			{
				if (_heroMainObject.MyHero.Shield <= 0 && _isHitReady)
				{
					HitEffect(collisionObject, contactPoint);
				}
				// The push happens on every such collision, armed or not: a normal of (0,-1) at
				// scale 1 moves the hero 16 units up.
				_heroMainObject.SetPosition(_heroMainObject.WorldPosition + normal * 16f * MyObject.Scale.Y); // add moving up and back
			}

			if (_isHitReady)
			{
				if (_heroMainObject.MyHero.Shield > 0)
				{
					ShieldHitEffect(collisionObject, contactPoint);
				}
				// Even when this is true, Hit hurts the hero only if the hero_damage parameter is
				// positive and the collider's own Damage is exactly zero.
				bool bDamageToHere = _firstHitTimer > 0 || (collisionObject.PhysClass & PhysClass.EnemyGround) != 0;
				Hit(collisionObject, contactPoint, bDamageToHere);
				DoHUDHit(collisionObject, contactPoint);
				_firstHitTimer = 2f;
				_isHitReady = false;
			}
		}
	}
}
