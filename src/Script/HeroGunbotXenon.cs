/*
 * Deploys gunbot drones beside the hero, two when the hero's bomb duplicator is on and one
 * otherwise, and fires them on a timer while the fire key is held. Activating the item toggles the
 * group between detached and attached by sending links to every drone. A newly deployed drone
 * first re-attaches the group. SetOffset gives each new drone whichever station, below or above
 * the hero, is still free, and shot damage is put on each drone's "trigger" child rather than sent
 * in the fire link.
 */
using SyreVel.JnG;
using System;
namespace SyreVel.Script
{
	public class HeroGunbotXenon : HeroDroneDeployer
	{
		private bool _isDetached;
		private float _damage;
		private float _fireRate;
		private float _fireTimer;
		private int _shotCount;
		public override void Init()
		{
			base.Init();
		}
		public override void RecalculateParams()
		{
			base.RecalculateParams();
			this._damage = this.Param("damage", 0f);
			this._shotCount = this.ParamInt("shot_count", 0);
			this._fireRate = this.Param("fire_rate", 0f);
		}
		public override void RegisterEvents()
		{
			base.RegisterEvents();
			this.MyItem.OnActivated += new HeroItem.NoParamHandler(this.OnActivated);
			this.MyItem.OnStartInSlotEnd += new HeroItem.NoParamHandler(this.OnStartInSlotEnd);
		}
		protected virtual void OnStartInSlotEnd()
		{
			// Two drones with the bomb duplicator, otherwise one; the base Update then deploys up
			// to this count.
			this._maxCount = (this.MyHero.IsBombDuplicatorEnabled ? 2 : 1);
		}
		private void OnActivated()
		{
			// The link names the new state: a detached group receives "attach", and the flag is
			// flipped to match.
			this.SendLinkToAllDrones(this._isDetached ? "attach" : "detach", 0);
			this._isDetached = !this._isDetached;
		}
		protected virtual string GetObjectName()
		{
			// Item level 0 maps to "hero_gunbot_xenon_1".
			return string.Format("hero_gunbot_xenon_{0}", this.MyItem.Level + 1);
		}
		protected override GameObject Deploy()
		{
			// Re-attaching the existing drones first keeps the whole group, including the new
			// drone, in the attached state.
			if (this._isDetached)
			{
				this.OnActivated();
			}
			// The drone is created as a child of this object and placed at its world position; the
			// base Update then clears ParentObject.
			GameObject gameObject = this.MyObject.CreateChildByPartData(this.GetObjectName(), true);
			if (gameObject != null)
			{
				gameObject.SetPosition(this.MyObject.WorldPosition);
				BehaviorDataDrone behaviorDataDrone = new BehaviorDataDrone(DroneTypeEnum.Xenon);
				behaviorDataDrone.MaxSpeed = this.Param("speed", 0f);
				behaviorDataDrone.Acceleration = this.Param("acceleration", 0f) / 100f;
				this.SetOffset(behaviorDataDrone);
				gameObject.BehaviorData = behaviorDataDrone;
				gameObject.MyItem = this.MyItem;
				// When the owner is unrotated, the drone is turned to ±π/2 according to its
				// station. Otherwise its parts are switched to the "activate" state instead of
				// being rotated.
				if (this.MyObject.WorldRotation == 0f)
				{
					gameObject.SetRotation((float)((behaviorDataDrone.OffsetToHero.Y > 0f) ? 1.5707964 : -1.5707964) - gameObject.WorldRotation);
				}
				else
				{
					gameObject.ChangePartStateToAll("activate");
				}
				// Launch speed is 2.8 times the offset, so a station at (-10, 60) starts at (-28,
				// 168) plus the scroll speed.
				gameObject.SetVelocity(behaviorDataDrone.OffsetToHero * 2.8f + this.MyLevel.ScrollSpeed);
				GameObject childByIdDeep = gameObject.GetChildByIdDeep("trigger");
				if (childByIdDeep != null)
				{
					childByIdDeep.Damage = this._damage;
					childByIdDeep.MyHero = this.MyHero;
				}
			}
			return gameObject;
		}
		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);
			if (Utils.ChangeValueToTarget(ref this._fireTimer, 0f, elapsedTime) && this.MyHero.KeyDown(GameInput.KeyTypeEnum.FireGuns))
			{
				this.SendLinkToAllDrones("fire", 1);
				// Unlike the energy-ball deployer, this interval ignores FireRateFactor: fire_rate
				// 4 gives 0.25 s.
				this._fireTimer = 1f / this._fireRate;
			}
		}
		protected override void SetOffset(BehaviorDataDrone droneData)
		{
			// Runs before the new drone is added to _droneList. The first drone gets placement 0
			// at (-10, 60); a second drone, deployed while placement 0 is held, gets placement 1
			// at (-10, -60). When a drone is lost, its replacement takes the placement the
			// survivor lacks.
			foreach (GameObject current in this._droneList)
			{
				BehaviorDataDrone behaviorDataDrone;
				if ((behaviorDataDrone = (current.BehaviorData as BehaviorDataDrone)) != null && behaviorDataDrone.Placement == 0)
				{
					droneData.OffsetToHero = new Microsoft.Xna.Framework.Vector2(-10f, -60f);
					droneData.Placement = 1;
					return;
				}
			}
			droneData.Placement = 0;
			droneData.OffsetToHero = new Microsoft.Xna.Framework.Vector2(-10f, 60f);
		}
		public override bool TryGetParamSummary(string name, out float value, out float finalValue)
		{
			if (Utils.Equals(name, "dps"))
			{
				// With damage 10, fire_rate 2 and shot_count 3, this gives 60 per gunbot and a
				// finalValue of 120 with two gunbots.
				value = this._damage * this._fireRate * (float)this._shotCount;
				finalValue = value * (float)this._maxCount;
			}
			else if (Utils.Equals(name, "fire_rate"))
			{
				value = this._fireRate * (float)this._shotCount;
				finalValue = value * (float)this._maxCount;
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
