/*
 * Keeps a gun drone in formation beside the hero, and lets "detach" and "attach" link events stop
 * and restart its following. Update steers toward the hero's offset slot with a speed that grows
 * with distance, plus the level scroll. OnCollision pushes the drone off along the normal and
 * deals damage at most once per 0.1 hit interval, spawning a hit part at the contact point.
 */
using System;
using SyreVel;
using Microsoft.Xna.Framework;

namespace SyreVel.Script.HeroDrone
{
	public class Gunbot : DroneBehavior
	{
		private BehaviorDataDrone _behData;
		private PartData _hitPartData;
		private bool _isDetached;

		public override void RegisterEvents()
		{
			base.RegisterEvents();

			// Handlers are only added if Init has already set _behData and a hero exists.
			if (this.MyObject.MyHero != null && this._behData != null)
			{
				this.MyObject.OnUpdate += this.Update;
				this.MyObject.OnLink += this.OnLink;
				this.MyObject.OnCollision += this.OnCollision;
			}
		}

		public override void Init()
		{
			base.Init();
			if (this.MyObject.MyHero == null)
				this.MyObject.MyHero = this.MyObject.FindNearestHero();
			this._hitDelay = 0.1f;
			this._behData = this.MyObject.BehaviorData as BehaviorDataDrone;
			this._hitPartData = GameCore.GetPartData("hit_drone", true);
		}

		protected void OnLink(GameObject senderobject, string eventName, int value)
		{
			if (Utils.Equals(eventName, "detach"))
			{
				// A detached drone stands still in Update until an "attach" link arrives.
				this._isDetached = true;
				return;
			}
			if (Utils.Equals(eventName, "attach"))
				this._isDetached = false;
		}

		protected override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);
			if (this._isDetached)
				this.MyObject.SetVelocity(0f, 0f);
			else
			{
				// The slot position is the hero's position plus the hero-scaled centre offset and
				// drone offset, rotated by the hero's rotation. Unlike DroneFollower, it has no
				// camera clamp and no jet pack case.
				Vector2 distance = this.MyObject.MyHero.MyObject.WorldPosition + Utils.RotateVector2(this.MyObject.MyHero.DroneCenterOffset * this.MyObject.MyHero.MyObject.Scale + this._behData.OffsetToHero * this.MyObject.MyHero.DroneRadiusFactor * this.MyObject.MyHero.MyObject.Scale, this.MyObject.MyHero.MyObject.WorldRotation);
				float angle = Utils.GetRotationTo(this.MyObject.WorldPosition, distance, 0f);
				float distanceNorm = Utils.GetDistance(this.MyObject.WorldPosition, distance);
				Vector2 velocity;
				if (!this.IsHeroInLevelAutopilotMode)
					velocity = Utils.GetVelocityVector2(Utils.Clamp(this._behData.Acceleration * distanceNorm, 0f, this._behData.MaxSpeed), angle) + this.MyLevel.ScrollSpeed;
				else
					velocity = Utils.GetVelocityVector2(Utils.Clamp(this._behData.Acceleration * distanceNorm, 0f, Math.Max(this._behData.MaxSpeed, this.MyObject.MyHero.MyObject.VelocityNoScroll.Length())), angle) + this.MyLevel.ScrollSpeed;
				// With zero elapsed time the velocity is left as it was.
				if (elapsedTime > 0f)
					this.MyObject.SetVelocity(velocity);
			}
			if (this._rotateWithHero && this._initState != this.MyObject.CurrentState)
				this.MyObject.SetRotation(this.MyObject.MyHero.MyObject.WorldRotation);
			this._hitTimer = this._hitTimer - elapsedTime;
		}

		protected void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
			this.MyObject.SetPosition(this.MyObject.WorldPosition + normal * 5f);
			if (this._hitTimer <= 0f)
			{
				this._hitTimer = this._hitDelay;
				// Reads _hitTimer right after it is set to _hitDelay, so damage is Damage * 0.1 *
				// the hero's X scale.
				float damage = this.MyObject.Damage * this._hitTimer * this.MyObject.MyHero.MyObject.Scale.X;
				if (this.MyObject.MyItem != null)
					this.MyObject.MyItem.DoOnHitCollision(this.MyObject, collisionObject, contactPoint, normal, damage);
				collisionObject.Hit(damage, DamageTypeEnum.Collision, this.MyObject);
				// The hit part is drawn at the struck object's Z order, at 0.8 scale.
				this.MyLayer.CreateObjectByPartData(this._hitPartData, contactPoint, new Vector2(0.8f, 0.8f), 0f, collisionObject.ZOrder, true);
			}
		}
	}
}
