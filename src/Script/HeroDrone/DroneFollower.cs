/*
 * Moves a hero drone toward a slot position beside the hero each frame and gives it a 0.2 hit
 * interval for subclasses. Update works out the target point, keeps it inside the camera's view
 * when the hero is not on autopilot, and sets a velocity that grows with distance up to a cap,
 * plus the level's scroll speed. It also resets the collision-ignore mode and counts down the hit
 * timer. Subclasses replace OnCollision and rely on that timer and mode.
 */
using System;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script.HeroDrone
{
	public class DroneFollower : DroneBehavior
	{
		protected BehaviorDataDrone _behData;
		protected PartData _hitPartData;

		public override void Init()
		{
			base.Init();
			this._behData = this.MyObject.BehaviorData as BehaviorDataDrone;
			this._hitPartData = GameCore.GetPartData("hit_drone", true);
			if (this.MyObject.MyHero == null)
				this.MyObject.MyHero = this.MyObject.FindNearestHero();
			this._hitDelay = 0.2f;
		}

		public override void RegisterEvents()
		{
			base.RegisterEvents();
			// Handlers are only added when both the hero and the drone data are present, so Update
			// can use both without checking.
			if (this.MyObject.MyHero != null && this._behData != null) {
				this.MyObject.OnUpdate += this.Update;
				this.MyObject.OnCollision += this.OnCollision;
			}
		}

		protected virtual void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
		}

		protected override void Update(float elapsedTime)
		{
			Vector2 dronePosition;
			// A top-slot drone follows the hero's controlled object while the jet pack is on,
			// using that object's scale and no centre offset.
			if (this.MyObject.MyHero.IsJetPackActive && this.MyObject.MyItem.MySlot.SlotType == HeroSlotEnum.top_gun)
			{
				GameObject controlledObject = this.MyObject.MyHero.GetControlledObject();
				dronePosition = controlledObject.WorldPosition + Utils.RotateVector2(this._behData.OffsetToHero * this.MyObject.MyHero.DroneRadiusFactor * controlledObject.Scale, this.MyObject.MyHero.MyObject.WorldRotation);
			}
			else
			{
				dronePosition = this.MyObject.MyHero.MyObject.WorldPosition + Utils.RotateVector2(this.MyObject.MyHero.DroneCenterOffset * this.MyObject.MyHero.MyObject.Scale + this._behData.OffsetToHero * this.MyObject.MyHero.DroneRadiusFactor * this.MyObject.MyHero.MyObject.Scale, this.MyObject.MyHero.MyObject.WorldRotation);
			}
			if (this.MyObject.MyHero != null && this.MyObject.MyHero.AutopilotMode == HeroAutopilotMode.None)
				dronePosition = Utils.Clamp(dronePosition, new Vector2(this.MyLevel.Camera.Position.X, 0f), new Vector2(this.MyLevel.Camera.Position.X + 1920f, this.MyLevel.Size.Y));
			float angle = Utils.GetRotationTo(this.MyObject.WorldPosition, dronePosition, 0f);
			float distanceNorm = Utils.GetDistance(this.MyObject.WorldPosition, dronePosition);
			Vector2 velocity;
			if (!this.IsHeroInLevelAutopilotMode)
				velocity = Utils.GetVelocityVector2(Utils.Clamp(this._behData.Acceleration * distanceNorm, 0f, this._behData.MaxSpeed), angle) + this.MyLevel.ScrollSpeed;
			else
				velocity = Utils.GetVelocityVector2(Utils.Clamp(this._behData.Acceleration * distanceNorm, 0f, Math.Max(this._behData.MaxSpeed, this.MyObject.MyHero.MyObject.VelocityNoScroll.Length())), angle) + this.MyLevel.ScrollSpeed;
			this.MyObject.SetVelocity(velocity);
			// Resets the ignore mode that subclass collision handlers set to 2 or 3, so that
			// setting lasts at most until the next update.
			this.MyObject.IgnoreCollisionMode = 0;
			// Rotation follows the hero only while the object is in a state other than the one it
			// started in.
			if (this._rotateWithHero && this._initState != this.MyObject.CurrentState)
				this.MyObject.SetRotation(this.MyObject.MyHero.MyObject.WorldRotation);
			this._hitTimer = this._hitTimer - elapsedTime;
			base.Update(elapsedTime);
		}
	}
}
