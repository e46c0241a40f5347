/*
 * Deploys energy-ball drones whose station depends on the item's slot, and makes them fire while
 * the fire key is held. Update first runs the base drone upkeep, then counts down _fireTimer and
 * sends a "fire" link carrying the scaled shot damage to every drone. TryGetParamSummary reports
 * the same fire rate and damage figures.
 */
using SyreVel.JnG;
using System;
namespace SyreVel.Script
{
	public class HeroDroneDeployerEBall : HeroDroneDeployer
	{
		private float _fireRate;
		private float _fireTimer;
		private float _fireDamage;
		public override void RecalculateParams()
		{
			base.RecalculateParams();
			this._fireRate = this.Param("fire_rate", 1f);
			this._fireDamage = this.Param("damage", 0f);
		}
		protected override GameObject Deploy()
		{
			string partName = "hero_drone_eball";
			GameObject gameObject = this.MyObject.MyLayer.CreateObjectByPartData(partName, this.MyObject.WorldPosition, Microsoft.Xna.Framework.Vector2.One, 0f, 1, true);
			if (gameObject != null)
			{
				BehaviorDataDrone behaviorDataDrone = new BehaviorDataDrone(DroneTypeEnum.EBall);
				behaviorDataDrone.MaxSpeed = this.Param("speed", 0f);
				// The acceleration param is divided by 100 before it is stored on the drone, so a
				// param of 250 becomes 2.5.
				behaviorDataDrone.Acceleration = this.Param("acceleration", 0f) / 100f;
				this.SetOffset(behaviorDataDrone);
				gameObject.BehaviorData = behaviorDataDrone;
				gameObject.MyItem = this.MyItem;
				// Starting velocity is the offset vector plus the level's scroll speed, so the
				// drone heads toward its station while moving with the scroll.
				gameObject.SetVelocity(behaviorDataDrone.OffsetToHero + this.MyLevel.ScrollSpeed);
			}
			return gameObject;
		}
		protected override void SetOffset(BehaviorDataDrone droneData)
		{
			// Offsets are relative to the hero. A slot type not listed here leaves OffsetToHero at
			// zero.
			switch (this.MyItem.MySlot.SlotType)
			{
			case HeroSlotEnum.top_gun:
				droneData.OffsetToHero = new Microsoft.Xna.Framework.Vector2(250f, -300f);
				return;
			case HeroSlotEnum.front_gun:
				droneData.OffsetToHero = new Microsoft.Xna.Framework.Vector2(500f, 0f);
				return;
			case HeroSlotEnum.bottom_gun:
				droneData.OffsetToHero = new Microsoft.Xna.Framework.Vector2(250f, 300f);
				return;
			case HeroSlotEnum.rear_gun:
				droneData.OffsetToHero = new Microsoft.Xna.Framework.Vector2(-500f, 0f);
				break;
			default:
				return;
			}
		}
		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);
			if (Utils.ChangeValueToTarget(ref this._fireTimer, 0f, elapsedTime) && this.MyHero.KeyDown(GameInput.KeyTypeEnum.FireGuns))
			{
				// The damage is scaled by 100 after the damage factor and sent as an int: damage
				// 12.5 with a factor of 1.2 sends 1500.
				this.SendLinkToAllDrones("fire", (int)(this._fireDamage * 100f * this.GetDamageFactor()));
				// With fire_rate 2 and a FireRateFactor of 1.25, the next shot waits 0.4 s.
				this._fireTimer = 1f / (this._fireRate * this.FireRateFactor);
			}
		}
		public override bool TryGetParamSummary(string name, out float value, out float finalValue)
		{
			if (Utils.Equals(name, "dps"))
			{
				value = this._fireDamage * this._fireRate;
				// finalValue applies the same two factors that Update uses when firing.
				finalValue = value * this.FireRateFactor * this.GetDamageFactor();
			}
			else if (Utils.Equals(name, "fire_rate"))
			{
				value = this._fireRate;
				finalValue = this._fireRate * this.FireRateFactor;
			}
			else
			{
				if (!base.TryGetParamSummary(name, out value, out finalValue))
				{
					return false;
				}
				return true;
			}
			return true;
		}
	}
}
