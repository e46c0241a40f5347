/*
 * Shared base for hero sensors. Init loads the normal and shield hit-effect part data, the
 * hero_damage parameter and the hero's main part; subclasses need base.Init to run before they use
 * them. Subclasses call Hit to exchange damage, DoHUDHit for HUD direction marks and sounds, and
 * the two effect methods to spawn visuals.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public abstract class HeroHitSensor : BehaviorScript
	{
		protected GameObject _heroMainObject;
		protected Vector2 _contactPoint;
		protected PartData _hitData;
		protected PartData _shiledHitData;
		protected int _heroDamage;

		public override void Init()
		{
			base.Init();
			_hitData = GameCore.GetPartData("hero_hit");
			_shiledHitData = GameCore.GetPartData("hit_hero_shield");
			_heroDamage = (int)Param("hero_damage", 0f);
			_heroMainObject = MyObject.GetMainPart();
		}

		protected void DoHUDHit(GameObject collisionObject, Vector2 contactPoint)
		{
			// No HUD mark or sound for objects flagged as Man targets or for objects with negative
			// damage.
			if ((collisionObject.TargetClass & TargetClass.Man) != 0 || collisionObject.Damage < 0)
			{
				return;
			} 

			// A zero contact point means no point was recorded, so the direction is taken to the
			// collider's main-layer position instead.
			if (contactPoint != Vector2.Zero)
			{
				MyObject.MyHero.Hud.AddHit(Utils.GetRotationTo(MyObject.WorldPosition, contactPoint, 0f));
			} else
			{
				MyObject.MyHero.Hud.AddHit(Utils.GetRotationTo(MyObject.WorldPosition, collisionObject.GetMainLayerPosition(), 0f));
			}

			if (MyObject.MyHero.Shield <= 0)
			{
				MyObject.PlaySound("hero_hit_" + Utils.GetRandom(1, 4, false), 100, false); 
			}
			else
			{
				MyObject.PlaySound("hero_shield_hit", 100, false);
			}
		}

		protected void Hit(GameObject go, Vector2 contactPoint, bool bDamageToHero)
		{
			// The hero takes damage only when the caller allows it, hero_damage is positive, the
			// collider has zero damage of its own and is a ground enemy, air enemy or wall. The
			// collider is hit with the hero's collision damage in every case.
			if (bDamageToHero && _heroDamage > 0 && go.Damage == 0
				&& (go.PhysClass & (PhysClass.EnemyGround | PhysClass.EnemyAir | PhysClass.Wall)) != 0)
			{
				_heroMainObject.Hit(_heroDamage, go.DamageType, go);
			}
			go.Hit(MyObject.MyHero.GetCollisionDamage(), MyObject.DamageType, MyObject);
		}

		protected virtual void HitEffect(GameObject go, Vector2 contactPoint)
		{
			if (MyObject.MyHero == null || MyObject.MyHero.Shield <= 0)
			{
				// The effect is created on the collider's layer, then attached to the sensor at
				// its current world offset so it moves with the hero.
				if (contactPoint != Vector2.Zero)
				{
					GameObject hitObject = go.MyLayer.CreateObjectByPartData(_hitData, contactPoint, Vector2.One, 0f);
					MyObject.AddChildRelative(hitObject, hitObject.WorldPosition.X - MyObject.WorldPosition.X, hitObject.WorldPosition.Y - MyObject.WorldPosition.Y);
				}
			}
		}

		protected virtual void ShieldHitEffect(GameObject go, Vector2 contactPoint) 
		{ 
			// Unlike HitEffect, this one has no zero-point check or shield check. It is rotated to
			// face from the sensor toward the contact point.
			GameObject hitShieldObject = go.MyLayer.CreateObjectByPartData(_shiledHitData, contactPoint, Vector2.One, 0f);
			MyObject.AddChildRelative(hitShieldObject, hitShieldObject.WorldPosition.X - MyObject.WorldPosition.X, hitShieldObject.WorldPosition.Y - MyObject.WorldPosition.Y);
			hitShieldObject.SetRotation(Utils.GetRotationTo(MyObject.WorldPosition, contactPoint, 0));
		}
	}
}
