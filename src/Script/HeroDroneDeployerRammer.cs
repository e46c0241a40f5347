/*
 * Deploys ramming drones that deal collision damage only. Deploy picks a small part below item
 * level 2 and a big part from level 2 on, with rear variants for the rear slot. It launches the
 * drone toward its slot offset and turns it to point up or down. Collision damage also gets the
 * item damage factor on top of the hero factor.
 */
using SyreVel.JnG;
namespace SyreVel.Script
{
	public class HeroDroneDeployerRammer : HeroDroneDeployer
	{
		protected override GameObject Deploy()
		{
			string partName;
			if (this.MyItem.MySlot.SlotType == HeroSlotEnum.rear_gun)
			{
				partName = ((this.MyItem.Level < 2) ? "hero_drone_rammer_small_rear" : "hero_drone_rammer_big_rear");
			}
			else
			{
				partName = ((this.MyItem.Level < 2) ? "hero_drone_rammer_small" : "hero_drone_rammer_big");
			}
			GameObject gameObject = this.MyObject.MyLayer.CreateObjectByPartData(partName, this.MyObject.WorldPosition, Microsoft.Xna.Framework.Vector2.One, 0f, -1, true);
			if (gameObject != null)
			{
				BehaviorDataDrone behaviorDataDrone = new BehaviorDataDrone(DroneTypeEnum.Rammer);
				behaviorDataDrone.MaxSpeed = this.Param("speed", 0f);
				behaviorDataDrone.Acceleration = this.Param("acceleration", 0f) / 100f;
				this.SetOffset(behaviorDataDrone);
				gameObject.BehaviorData = behaviorDataDrone;
				gameObject.MyItem = this.MyItem;
				gameObject.SetVelocity(behaviorDataDrone.OffsetToHero + this.MyLevel.ScrollSpeed);
				// The target angle is +π/2 when the drone sits below the hero (positive Y) and
				// -π/2 otherwise, which includes the rear slot, whose Y is 0.
				gameObject.SetRotation((float)((behaviorDataDrone.OffsetToHero.Y > 0f) ? 1.5707964 : -1.5707964) - gameObject.WorldRotation);
			}
			return gameObject;
		}
		public override float GetFinalCollisionDPS()
		{
			return base.GetFinalCollisionDPS() * this.GetDamageFactor();
		}
		protected override void SetOffset(BehaviorDataDrone droneData)
		{
			switch (this.MyItem.MySlot.SlotType)
			{
			case HeroSlotEnum.top_gun:
				// These stations are closer to the hero than the energy-ball ones: 250 instead of
				// 500 to the front, and 150 instead of 250/300 on the diagonals.
				droneData.OffsetToHero = new Microsoft.Xna.Framework.Vector2(150f, -150f);
				return;
			case HeroSlotEnum.front_gun:
				droneData.OffsetToHero = new Microsoft.Xna.Framework.Vector2(250f, 0f);
				return;
			case HeroSlotEnum.bottom_gun:
				droneData.OffsetToHero = new Microsoft.Xna.Framework.Vector2(150f, 150f);
				return;
			case HeroSlotEnum.rear_gun:
				droneData.OffsetToHero = new Microsoft.Xna.Framework.Vector2(-200f, 0f);
				break;
			default:
				return;
			}
		}
	}
}
