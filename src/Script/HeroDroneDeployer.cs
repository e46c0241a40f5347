/*
 * Keeps a set of companion drone objects alive next to the hero. Each frame, Update drops
 * destroyed drones from _droneList. While the hero is on screen and the main menu is off, it then
 * refills the list up to _maxCount after a countdown. Subclasses supply the drone object through
 * Deploy and its station through SetOffset, and they drive their drones by sending named links
 * through SendLinkToAllDrones. Each new drone gets its damage from GetFinalCollisionDPS and is
 * registered with the hero.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SyreVel.Script
{
	/// <summary>
	/// Per-drone settings that a deployer stores on the drone object's BehaviorData; Placement
	/// records which station a drone occupies.
	/// </summary>
	public class BehaviorDataDrone
	{
		public DroneTypeEnum DroneType;
		public int Placement;
		public float MaxSpeed;
		public float Acceleration;
		public Vector2 OffsetToHero;
		public BehaviorDataDrone(DroneTypeEnum droneType)
		{
			this.DroneType = droneType;
		}
	}
	public abstract class HeroDroneDeployer : GemableItemBehavior
	{
		/// <summary>
		/// Seconds until the next deploy. Update counts it down and restarts it at one second
		/// whenever a drone is missing.
		/// </summary>
		protected float _deployTimer;
		protected float _collisionDPS;
		protected List<GameObject> _droneList;
		protected int _maxCount = 1;
		protected abstract void SetOffset(BehaviorDataDrone droneData);
		public HeroDroneDeployer()
		{
			this._droneList = GameCore.Allocator.GetGameObjectList();
		}
		public override void RecalculateParams()
		{
			base.RecalculateParams();
			this._collisionDPS = this.Param("collision_dps", 0f);
		}
		public override void StartInSlot()
		{
			base.StartInSlot();
			this._deployTimer = 0.1f;
		}
		public override void RegisterEvents()
		{
			base.RegisterEvents();
			// Starts each registration with an empty list, so no earlier drone counts toward
			// _maxCount.
			this._droneList.Clear();
		}
		protected virtual GameObject Deploy()
		{
			return null;
		}
		protected void SendLinkToAllDrones(string linkName, int linkValue)
		{
			foreach (GameObject item in this._droneList)
			{
				// The try sits inside the loop, so an exception in one drone's link handler is
				// logged with that drone's id and the remaining drones still get the link.
				try
				{
					item.DoOnLink(this.MyObject, linkName, linkValue, false);
				}
				catch (Exception arg)
				{
					GameCore.LogErr("DroneDeployer: OnLink script exception: {0} in object '{1}'", new object[]
					{
						arg,
						item.Id
					});
				}
			}
		}
		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);
			// Walks backward so that RemoveAt does not shift entries that are still to be checked.
			for (int i = this._droneList.Count - 1; i >= 0; i--)
			{
				if (this._droneList[i].IsDestroyed)
				{
					this._droneList.RemoveAt(i);
				}
			}
			// Drones are deployed only while the hero's left visibility edge is no more than one
			// unit behind the camera's left edge.
			if (!GameCore.IsMainMenuEnabled && this.MyHero.MyObject.Position.X + (float)this.MyHero.MyObject.VisibilityRect.Left >= this.MyHero.MyObject.MyCamera.Position.X - 1f)
			{
				// A missing drone with an expired timer starts a one-second countdown instead of
				// deploying at once. Example: a drone is destroyed while the timer is 0, so the
				// timer becomes 1 and the replacement appears about one second later. After
				// StartInSlot the timer is 0.1, so the first deploy skips this branch and waits
				// only 0.1 s.
				if (this._droneList.Count < this._maxCount && this._deployTimer <= 0f)
				{
					this._deployTimer = 1f;
					return;
				}
				if (Utils.ChangeValueToTarget(ref this._deployTimer, 0f, elapsedTime))
				{
					// Fills every free slot in one frame. A null from Deploy, which the base
					// version always returns, ends the loop.
					while (this._droneList.Count < this._maxCount)
					{
						GameObject gameObject = this.Deploy();
						if (gameObject == null)
						{
							break;
						}
						// Clearing ParentObject leaves the drone as an independent object, and its
						// collision damage is set before activation.
						gameObject.ParentObject = null;
						gameObject.Damage = this.GetFinalCollisionDPS();
						gameObject.Activate();
						this.OnObjectReregisterEvents(gameObject);
						gameObject.OnReRegisterEvents += new GameObject.OnGameObjectEventHandler(this.OnObjectReregisterEvents);
						this._droneList.Add(gameObject);
						this.MyHero.RegisterDrone(gameObject);
					}
					return;
				}
			}
		}
		protected void OnObjectReregisterEvents(GameObject go)
		{
		}
		public virtual float GetFinalCollisionDPS()
		{
			if (this.MyHero != null)
			{
				return this._collisionDPS * this.MyHero.DroneCollisionDamageFactor;
			}
			return this._collisionDPS;
		}
		public override bool TryGetParamSummary(string name, out float value, out float finalValue)
		{
			if (Utils.Equals(name, "collision_dps"))
			{
				// The summary covers all drones: with collision_dps 50 and _maxCount 2, value is
				// 100, and with a hero factor of 1.5, finalValue is 150.
				value = this._collisionDPS * (float)this._maxCount;
				finalValue = this.GetFinalCollisionDPS() * (float)this._maxCount;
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
