/*
 * Applies contact damage from a hero's circling ball drone. Enemy shots that touch it are
 * forwarded the collision and destroyed at once. Any other object touching it is hit on first
 * contact and stays in a contact list until separation. Update then repeats the hit on every
 * listed object each time the shared hit timer runs out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script.HeroDrone
{
	public class CirculusBall : DroneBehavior
	{
		private List<GameObject> _contactList;
		private PartData _hitEffectData;

		public override void Init()
		{
			// Sets the interval between repeated hits; DoHit also multiplies damage by it.
			this._hitDelay = 0.25f;
			this._contactList = GameCore.Allocator.GetGameObjectList();
			this._hitEffectData = GameCore.GetPartData("hit_hero_equipment_circulus", true);
		}

		public override void RegisterEvents()
		{
			base.RegisterEvents();
			this.MyObject.OnUpdate += this.Update;
			this.MyObject.OnCollision += this.OnCollision;
			this.MyObject.OnSeparation += this.OnSeparation;
		}

		public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
			if (collisionObject.PhysClass == PhysClass.ShotEnemy)
			{
				collisionObject.DoOnCollision(this.MyObject, collisionObject.WorldPosition, normal);
				collisionObject.Destroy();
				this.DoHitEffect();
				return;
			}
			// Each object is hit on entry only once; later hits come from the timer in Update.
			if (this._contactList != null && !this._contactList.Contains(collisionObject))
			{
				this._contactList.Add(collisionObject);
				this.DoHit(collisionObject);
			}
		}

		public void OnSeparation(GameObject gameObject)
		{
			if (this._contactList != null && this._contactList.Contains(gameObject))
				this._contactList.Remove(gameObject);
		}

		protected override void Update(float elapsedTime)
		{
			this._hitTimer = this._hitTimer - elapsedTime;
			if (this._hitTimer <= 0f)
			{
				// Runs backwards, so removing destroyed objects at i does not skip entries.
				for (int i = this._contactList.Count - 1; i >= 0; i--)
				{
					GameObject go = this._contactList[i];
					if (go.IsDestroyed)
						this._contactList.RemoveAt(i);
					else
						this.DoHit(go);
				}
			}
		}

		private void DoHit(GameObject go)
		{
			// Pushes the target along the ball's movement over the last frame. With no movement
			// there is no push, because normalizing a zero vector would be undefined.
			Vector2 move = this.MyObject.Position - this.MyObject.OldPosition;
			if (move != Vector2.Zero)
				go.ApplyLinearImpulse(Vector2.Normalize(move) * 1000f);
			// The timer only restarts when damage is dealt, so contacts that are immortal or
			// already killed are pushed again every frame.
			if (!go.IsImmortal && !go.IsKilled)
			{
				this._hitTimer = this._hitDelay;
				// Damage per hit is Damage times the interval times the hero's X scale; for
				// example, 40 * 0.25 * 1 = 10.
				go.Hit(this.MyObject.Damage * this._hitDelay * this.MyObject.MyHero.MyObject.Scale.X, this.MyObject.DamageType, this.MyObject);
				this.DoHitEffect();
			}
		}

		private void DoHitEffect()
		{
			this.MyObject.CreateChildByPartData(this._hitEffectData, true);
		}
	}
}
