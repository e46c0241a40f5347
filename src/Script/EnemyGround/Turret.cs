/*
 * Drives a ground turret through a one-way sequence of states: Inactive, Activate, Fire,
 * Deactivate and Done, with Wreck set on kill. OnUpdate compares the object's virtual screen X
 * with randomised thresholds and steers the body's aim. Spine callbacks move the sequence on: a
 * finished animation takes Activate to Fire and Deactivate to Done, and named events inside the
 * "fire" animation spawn the shots from muzzle children. Every transition goes through SetState,
 * which picks each state's threshold, starting aim and timer. OnKill unsubscribes all four
 * handlers, so after that nothing here runs again.
 */
using System;
using System.Collections.Generic;
using SyreVel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Spine;

namespace SyreVel.Script.EnemyGround
{
	public class Turret : BehaviorScript
	{
		private TurretStateEnum _state;
		/// <summary>
		/// Screen X at or below which an Inactive turret starts activating; rolled again each time
		/// Inactive is entered.
		/// </summary>
		private float _activateX;
		private float _deactivateX;
		/// <summary>
		/// Current body angle in degrees, relative to the turret's own world rotation; it moves
		/// toward its target by at most _aimSpeed * elapsedTime per frame.
		/// </summary>
		private float _aimAngle;
		private FloatRange _shotDelayRange;
		private IntRange _aimAngleRange;
		private float _shotTimer;
		private float _aimSpeed;
		private GameObject _bodyObject;
		/// <summary>
		/// Filled highest-numbered muzzle first; OnSpineEvent walks it backwards, so the
		/// lowest-numbered muzzle is matched first.
		/// </summary>
		private System.Collections.Generic.List<GameObject> _muzzleObjectList;
		private PartData _shotData;
		private PartData _fireData;
		private float _shotSpeed;
		private float _deactivate_angle;
		/// <summary>
		/// 0 while the body is still turning to the rest angle, 1 once the "deactivate" animation
		/// has started; OnAnimComplete only ends the sequence at 1.
		/// </summary>
		private int _stopState;
		private Vector2 _fireScale;
		private Vector2 _shotScale;

		public override void RegisterEvents()
		{
			this.MyObject.OnUpdate += this.OnUpdate;
			this.MyObject.OnSpineAnimCompleted += this.OnAnimComplete;
			this.MyObject.OnSpineAnimEvent += this.OnSpineEvent;
			this.MyObject.OnKill += this.OnKill;
		}

		public override void Init()
		{
			base.Init();
			this._shotData = GameCore.GetPartData(this.ParamString("shot_id", null), true);
			// The range is divided by 1000, so a "shot_delay" of 1500 becomes 1.5 on the scale the
			// timer counts down by elapsedTime.
			this._shotDelayRange = this.ParamRange("shot_delay", 0f) / 1000f;
			this._shotSpeed = this.Param("shot_speed", 500f);
			this._fireData = GameCore.GetPartData(this.ParamString("fire_id", null), true);
			// Scales are given in percent: the default 100,100 becomes 1,1.
			this._fireScale = this.ParamVector2("fire_scale", 100f, 100f) / 100f;
			this._shotScale = this.ParamVector2("shot_scale", 100f, 100f) / 100f;
			this._aimAngleRange = this.ParamIntRange("aim_arc", -90, 90);
			this._aimSpeed = this.Param("aim_speed", 360f);
			this._bodyObject = this.MyObject.GetChildByIdDeep("body");
			this._muzzleObjectList = GameCore.Allocator.GetGameObjectList();
			// Looks up muzzle{n} from n = muzzle_count down to 1, and silently skips numbers with
			// no child, so a count of 0 gives an empty list and the turret never spawns shots.
			int muzzleNr = this.ParamInt("muzzle_count", 0);
			while (muzzleNr > 0)
			{
				GameObject muzzleObject = this.MyObject.GetChildByIdDeep(string.Format("muzzle{0}", muzzleNr));
				if (muzzleObject != null)
					this._muzzleObjectList.Add(muzzleObject);
				muzzleNr--;
			}
			this.SetState(TurretStateEnum.Inactive);
		}

		private void SetState(TurretStateEnum state)
		{
			// Set before the switch, so a nested transition to Fire is the state that stays.
			this._state = state;
			switch (state)
			{
				case TurretStateEnum.Inactive:
					this._activateX = this.ParamRandom("activate_x", 1920f);
					// Uses "idle" only when the rig has no "inactive" animation, which
					// SetSpineAnimation reports by returning false.
					if (!this.MyObject.SetSpineAnimation(0, "inactive", false))
						this.MyObject.SetSpineAnimation(0, "idle", false);
					break;
				case TurretStateEnum.Activate:
					this.MyObject.PlaySound(this.ParamRandomString("activate_sound", ""), 100, false);
					// A rig without an "activate" animation would never raise the completion that
					// leads to Fire, so the turret starts firing at once.
					if (!this.MyObject.SetSpineAnimation(0, "activate", false))
						this.SetState(TurretStateEnum.Fire);
					break;
				case TurretStateEnum.Fire:
					this._deactivateX = this.ParamRandom("deactivate_x", 0f);
					this._aimAngle = this.Param("activate_angle", -90f);
					// The first shot waits a full random delay after activation instead of firing
					// immediately.
					this._shotTimer = this._shotDelayRange.GetRandom();
					this.MyObject.SetSpineAnimation(0, "idle", false);
					break;
				case TurretStateEnum.Deactivate:
					// Only the target angle and sub-step are set here; the turning and the
					// "deactivate" animation happen in UpdateDeactivate.
					this._deactivate_angle = this.Param("deactivate_angle", -90f);
					this._stopState = 0;
					break;
				case TurretStateEnum.Done:
					this.MyObject.SetSpineAnimation(0, "done", false);
					break;
			}
		}

		protected void OnUpdate(float elapsedTime)
		{
			// Done and Wreck have no case, so a finished turret does nothing per frame.
			switch (this._state)
			{
				case TurretStateEnum.Inactive:
					if (this.MyObject.VirtualScreenPosition.X <= this._activateX)
						this.SetState(TurretStateEnum.Activate);
					break;
				case TurretStateEnum.Activate:
					break;
				case TurretStateEnum.Fire:
					this.UpdateFire(elapsedTime);
					break;
				case TurretStateEnum.Deactivate:
					this.UpdateDeactivate(elapsedTime);
					break;
			}
		}

		protected void UpdateFire(float elapsedTime)
		{
			// Gives the hero's direction relative to the turret's facing, in degrees, then wraps
			// it into -180..180. For example, 270 becomes -90 and then fits the default aim arc of
			// -90..90.
			float angleDiff = Utils.RadToDeg(this.MyObject.GetRotationToNearestHero() - this.MyObject.WorldRotation);
			if (angleDiff > 180f)
				angleDiff -= 360f;
			else if (angleDiff < -180f)
				angleDiff += 360f;
			angleDiff = Utils.Clamp(angleDiff, this._aimAngleRange);
			// If the current aim is more than a full turn away from the target, it is moved by 360
			// first, so the step below does not spin the body through extra revolutions.
			if (this._aimAngle - angleDiff > 360f)
				this._aimAngle -= 360f;
			else if (this._aimAngle - angleDiff < -360f)
				this._aimAngle += 360f;
			Utils.ChangeValueToTarget(ref this._aimAngle, angleDiff, this._aimSpeed * elapsedTime);
			if (this._bodyObject.SpineConnector != null)
				this._bodyObject.SpineConnector.SetAngle(this._aimAngle, false);
			this._shotTimer = this._shotTimer - elapsedTime;
			// Checked before the shot timer, so the turret never fires in the frame it starts
			// deactivating.
			if (this.MyObject.VirtualScreenPosition.X <= this._deactivateX)
			{
				this.SetState(TurretStateEnum.Deactivate);
				return;
			}
			if (this._shotTimer <= 0f)
			{
				// Only the animation starts here; the projectiles appear when that animation
				// raises its "fire/<muzzle id>" events.
				this.MyObject.SetSpineAnimation(0, "fire", false);
				this._shotTimer = this._shotDelayRange.GetRandom();
			}
		}

		public void UpdateDeactivate(float elapsedTime)
		{
			if (this._stopState == 0)
			{
				// Keeps turning at aim speed toward the rest angle. The frame in which the call
				// reports true starts the sound and the "deactivate" animation, and after that
				// this method does nothing more.
				if (Utils.ChangeValueToTarget(ref this._aimAngle, this._deactivate_angle, this._aimSpeed * elapsedTime))
				{
					this._stopState = 1;
					this.MyObject.PlaySound(this.ParamRandomString("deactivate_sound", ""), 100, false);
					this.MyObject.SetSpineAnimation(0, "deactivate", false);
				}
				if (this._bodyObject.SpineConnector != null)
					this._bodyObject.SpineConnector.SetAngle(this._aimAngle, false);
			}
		}

		protected void OnAnimComplete(int trackIndex, int loopCount)
		{
			switch (this._state)
			{
				case TurretStateEnum.Activate:
					this.SetState(TurretStateEnum.Fire);
					break;
				case TurretStateEnum.Deactivate:
					// Animations that finish while _stopState is still 0, such as a "fire"
					// animation already playing, are ignored.
					if (this._stopState == 1)
						this.SetState(TurretStateEnum.Done);
					break;
			}
		}

		public void OnSpineEvent(string eventName, int intParam, float floatParam, string stringParam)
		{
			// An event name of the form "fire/<id>" fires only the first muzzle whose Id matches,
			// then returns, so one event gives one shot.
			for (int i = this._muzzleObjectList.Count - 1; i >= 0; i--)
			{
				GameObject muzzleObject = this._muzzleObjectList[i];
				if (Utils.Equals(eventName, string.Format("fire/{0}", muzzleObject.Id)))
				{
					if (this._fireData != null) {
						GameObject fireObject = muzzleObject.CreateChildByPartData(this._fireData, true);
						fireObject.SetScale(this._fireScale);
					}
					Vector2 shotPosition = muzzleObject.WorldPosition;
					// The shot is spawned on the turret's layer rather than as a child, at the
					// muzzle's world position and rotation, and one Z step behind the turret.
					GameObject shotObject = this.MyObject.MyLayer.CreateObjectByPartData(this._shotData, shotPosition, this._shotScale, muzzleObject.WorldRotation, this.MyObject.ZOrder - 1, true);
					// Sends the shot at _shotSpeed along its own rotation, which it took from the
					// muzzle.
					shotObject.SetRotationVelocity(this._shotSpeed, shotObject.Rotation);
					this.MyObject.PlaySound(this.ParamRandomString("shot_sound", ""), 100, false);
					return;
				}
			}
		}

		public void OnKill()
		{
			this.MyObject.SetSpineAnimation(0, "wreck", true);
			// Sets the field directly rather than through SetState, so no per-state setup runs for
			// Wreck.
			_state = TurretStateEnum.Wreck;
			this.MyObject.OnKill -= this.OnKill;
			this.MyObject.OnUpdate -= this.OnUpdate;
			this.MyObject.OnSpineAnimCompleted -= this.OnAnimComplete;
			this.MyObject.OnSpineAnimEvent -= this.OnSpineEvent;
		}
	}
}
