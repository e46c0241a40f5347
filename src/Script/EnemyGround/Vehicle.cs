/*
 * Drives a ground vehicle along its contact surface while the object is trigger-free. Each frame
 * it casts a short ray from a contact point to detect ground, keeps driving for a brief grace time
 * after contact is lost, and pushes the body toward a target velocity. That velocity can be turned
 * toward a hero on its right. Optional flipping reverses direction when the vehicle has not moved
 * for several frames, and a fast fall kills it.
 */
using SyreVel;
using SyreVel.JnG;
using Microsoft.Xna.Framework;

namespace SyreVel.Script.EnemyGround
{
	public class Vehicle : BehaviorScript
	{
		private float _force;
		private float _forceRotation;
		private float _maxSpeed;
		private bool _hasContact;
		private bool _flipOnStuck;
		/// <summary>
		/// Cooldown after a flip, so DoOnStuck cannot flip the vehicle again during the next 0.5 of
		/// elapsed time.
		/// </summary>
		private float _flipTimer;
		private Vector2 _rayOffset;
		private Vector2 _oldPosition;
		private int _stuckCount;
		/// <summary>
		/// Grace time that keeps the drive active for 0.1 after the ray stops hitting, bridging
		/// small bumps.
		/// </summary>
		private float _cotactTimer;
		private int _rayLength;
		private float _heroHuntFactor;
		private float _impactSpeed;

		public override void RegisterEvents() => this.MyObject.OnUpdate += Update;

		public override void Init()
		{
			this._force = this.Param("force", 1000f);
			// The force direction is given in degrees and stored in radians; the default -90
			// degrees becomes about -1.571.
			this._forceRotation = Utils.DegToRad(this.Param("force_angle", -90f));
			this._maxSpeed = this.Param("max_speed", 100f);
			this._heroHuntFactor = this.Param("hero_hunt", 0f) / 100f;
			this._impactSpeed = this.Param("impact_speed", 300f);
			this._flipOnStuck = this.ParamBool("flip_on_stuck", false);
			if (this.MyObject.RigidBody != null)
				this.MyObject.RigidBody.AngularDamping = 0.9f;
			// Ray length is chosen in this order: the "contact_ray_length" param, then the Y scale
			// of the "contact_point" child, then 5.
			this._rayLength = this.ParamInt("contact_ray_length", -1);
			GameObject rayOffsetObject = this.MyObject.GetChildByIdDeep("contact_point");
			if (rayOffsetObject != null)
			{
				this._rayOffset = rayOffsetObject.Position;
				if (this._rayLength < 0)
					this._rayLength = (int)rayOffsetObject.Scale.Y;
			}
			else if (this._rayLength < 0)
				this._rayLength = 5;
		}

		private void DoOnStuck()
		{
			if (this._flipOnStuck)
			{
				// Mirroring the X scale also reverses the drive direction, because the target
				// speed in Update is multiplied by WorldScale.X.
				this.MyObject.SetScale(this.MyObject.Scale.X * -1f, this.MyObject.Scale.Y);
				this._flipTimer = 0.5f;
			}
			this._stuckCount = 0;
		}

		private void Update(float elapsedTime)
		{
			if (this.MyObject.IsTriggerFree)
			{
				this._flipTimer = this._flipTimer - elapsedTime;
				// Frames with zero elapsed time are not counted, so a paused game does not read as
				// being stuck.
				if (this._oldPosition == this.MyObject.WorldPosition && elapsedTime > 0f)
				{
					// The post-increment compares the old count, so a flip needs four unchanged
					// frames in a row (counts 0, 1, 2, 3). While the flip cooldown is running, the
					// count keeps growing.
					if (this._stuckCount++ > 2 && this._flipTimer <= 0f)
						this.DoOnStuck();
				}
				else
				{
					this._oldPosition = this.MyObject.WorldPosition;
					this._stuckCount = 0;
				}
				Vector2 position = Vector2.Transform(this._rayOffset, this.MyObject.WorldMatrix);
				// Casts along WorldRotation plus pi, the direction opposite to the object's
				// rotation, and scales the length by the vertical scale.
				RayCastResult result = this.MyLevel.GetRayCastResult(position, this.MyObject.WorldRotation + 3.14159274f, this._rayLength * this.MyObject.Scale.Y, PhysClass.Undefined | PhysClass.LevelObject, null);
				this._hasContact = result.TargetObject != null;
				if (this._hasContact)
					this._cotactTimer = 0.1f;
				else
					this._cotactTimer = this._cotactTimer - elapsedTime;
				if (this._hasContact || this._cotactTimer > 0f)
				{
					// A vehicle falling faster than the impact speed is killed and is not driven
					// in that frame.
					if (!this.CheckImpact())
					{
						float heroDirRotation = 0f;
						float heroFactor = 0f;
						if (this._heroHuntFactor != 0f)
						{
							Hero hero = this.MyObject.FindNearestHero();
							if (hero != null && hero.MyObject.WorldPosition.X > this.MyObject.WorldPosition.X)
							{
								// With a hero to the vehicle's right, the drive direction is
								// turned by pi and the level's horizontal scroll speed, times the
								// hunt factor, is added.
								heroDirRotation = 3.14159274f;
								heroFactor = this._heroHuntFactor;
							}
						}
						Vector2 velocity = Utils.GetVelocityVector2(this._maxSpeed * this.MyObject.WorldScale.X, this.MyObject.WorldRotation + this._forceRotation + heroDirRotation);
						velocity.X = velocity.X + this.MyObject.MyLevel.ScrollSpeed.X * heroFactor;
						if (this._force == 0f)
							this.MyObject.SetVelocity(velocity);
						else
							this.MyObject.ApplyForce((velocity.X - this.MyObject.Velocity.X) * this._force, (velocity.Y - this.MyObject.Velocity.Y) * this._force);
					}
				}
			}
		}

		private bool CheckImpact()
		{
			if (this._impactSpeed > 0f && this.MyObject.Velocity.Y > this._impactSpeed)
			{
				this.MyObject.Kill();
				return true;
			}
			return false;
		}
	}
}
