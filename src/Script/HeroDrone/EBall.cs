/*
 * Adds a lightning link and collision damage to the follower drone. When a "fire" link arrives, it
 * looks for another EBall on the same hero in the opposite slot and spawns a lightning start part
 * on itself. The end part goes on that partner, or on the hero's controlled object if there is no
 * partner. Collisions push the ball back along the contact normal and deal damage, and the
 * follower's shared hit timer limits how often non-Man targets are hit.
 */
using System;
using Microsoft.Xna.Framework;
using Spine;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script.HeroDrone
{
	public class EBall : DroneFollower
	{
		private PartData _endObjectData;
		private PartData _startObjectData;

		public override void Init()
		{
			base.Init();
			this._startObjectData = GameCore.GetPartData("eball_lightning_start", true);
			this._endObjectData = GameCore.GetPartData("eball_lightning_end", true);
		}

		public override void RegisterEvents()
		{
			base.RegisterEvents();
			this.MyObject.OnLink += this.OnLink;
		}

		private void Fire(float damage)
		{
			HeroSlotEnum targetSlotType;
			// Pairs slots as opposites: top with bottom and front with rear. Any other slot maps
			// to Undefined.
			switch (this.MyObject.MyItem.MySlot.SlotType)
			{
				case HeroSlotEnum.top_gun:
					{
						targetSlotType = HeroSlotEnum.bottom_gun;
						break;
					}
				case HeroSlotEnum.bottom_gun:
					{
						targetSlotType = HeroSlotEnum.top_gun;
						break;
					}
				case HeroSlotEnum.front_gun:
					{
						targetSlotType = HeroSlotEnum.rear_gun;
						break;
					}
				case HeroSlotEnum.rear_gun:
					{
						targetSlotType = HeroSlotEnum.front_gun;
						break;
					}
				default:
					{
						targetSlotType = HeroSlotEnum.Undefined;
						break;
					}
			}
			GameObject targetEBall = null;
			foreach (GameObject droneObject in this.MyObject.MyHero.DroneList)
			{
				if (droneObject != this.MyObject)
				{
					BehaviorDataDrone bd = droneObject.BehaviorData as BehaviorDataDrone;
					// The first other EBall with an item in the paired slot becomes the lightning
					// target.
					if (bd != null && bd.DroneType == DroneTypeEnum.EBall && droneObject.MyItem != null && droneObject.MyItem.MySlot.SlotType == targetSlotType)
					{
						targetEBall = droneObject;
						break;
					}
				}
			}
			GameObject startObject = this.MyObject.CreateChildByPartData(this._startObjectData, false);
			if (startObject != null)
			{
				startObject.MyItem = this.MyObject.MyItem;
				// The start part carries the item and damage, and its LightningLine script is
				// given the end part.
				startObject.Damage = damage;
				LightningLine l = startObject.GetBehaviorScriptById("LightningLine") as LightningLine;
				if (targetEBall != null)
				{
					l.EndObject = targetEBall.CreateChildByPartData(this._endObjectData, false);
					return;
				}
				l.EndObject = this.MyObject.MyHero.GetControlledObject().CreateChildByPartData(this._endObjectData, false);
			}
		}

		protected override void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
			// Targets of class Man are hit on every contact, without the hit timer, for Damage
			// times the hit delay, and the ball then ignores collisions in mode 2.
			if (collisionObject.TargetClass == TargetClass.Man)
			{
				this.MyObject.SetPosition(this.MyObject.WorldPosition + normal * 3f);
				collisionObject.Hit(this.MyObject.Damage * this._hitDelay, DamageTypeEnum.Collision, this.MyObject);
				this.MyObject.IgnoreCollisionMode = 2;
			}
			else
			{
				this.MyObject.SetPosition(this.MyObject.WorldPosition + normal * 10f);
				if (this._hitTimer <= 0f)
				{
					this._hitTimer = this._hitDelay;
					// Damage per timed hit is Damage * 0.2 * the ball's own X scale; for example,
					// 50 * 0.2 * 1 = 10.
					float damage = this.MyObject.Damage * this._hitDelay * this.MyObject.Scale.X;
					if (this.MyObject.MyItem != null)
						this.MyObject.MyItem.DoOnHitCollision(this.MyObject, collisionObject, contactPoint, normal, damage);
					collisionObject.Hit(damage, DamageTypeEnum.Collision, this.MyObject);
				}
				else
					this.MyObject.IgnoreCollisionMode = 3;
			}
		}

		private void OnLink(GameObject senderobject, string linkName, int linkValue)
		{
			if (Utils.Equals(linkName, "fire"))
				this.Fire((float)linkValue / 100f);
		}
	}
}
