/*
 * Drives a Spine-animated turret through a state machine. Animation-end callbacks and per-frame
 * Update advance the states, and Spine events spawn muzzle flashes and shots. The usual order is
 * to construct, set MuzzleCount and the fire and shot part data, then call RegisterEvents and
 * Init, after which Init leaves the gun Inactive. From Activate it cycles Fire, then FireWait,
 * then Fire again. After _burstSize shots it waits in BurstWait before starting a new burst.
 * Deactivate turns the aim back to DeactivateAngle before the deactivate animation and Done.
 * OnKill moves the gun to Wreck, which SetState never leaves.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;




namespace SyreVel.Script
{
	public class SpineGun
	{
		public GameObject MyObject;
		public int MuzzleCount = 1;
		public SpineGunStateEnum State { get; private set; }
		public float AimSpeed;
		public FloatRange ShotDelayRange;
		public FloatRange BurstDelayRange;
		public IntRange BurstSizeRange;
		public IntRange AimAngleRange;
		public bool FullCircle;
		public bool IsFireReady { get; private set; }
		public float ShotSpeed = 500.0f;
		public float DeactivateAngle = -90.0f;
		public bool AimRangeClockwise = true;
		public float AcivateAngle = -90.0f;
		public Vector2 FireScale;
		public int ZOrderOffset = -1;
		public SpineGunMode Mode;

		float _aimAngle;
		float _shotTimer;
		GameObject _bodyObject;
		List<GameObject> _muzzleObjectList;
		PartData _shotData;
		PartData _fireData;		
		/// <summary>
		/// 0 while the aim is turning back to DeactivateAngle, and 1 once the deactivate animation
		/// has started.
		/// </summary>
		int _stopState;
		int _burstFireCount;
		int _burstSize;

		public SpineGun(GameObject myObject, string bodyId)
		{
			MyObject = myObject;
			_bodyObject = MyObject.GetChildByIdDeep(bodyId);
			if(_bodyObject == null)
			{
				GameCore.LogErr("Unable to find body object '{0}' for Spine gun '{1}'", bodyId, MyObject.Id);
				_bodyObject = MyObject;
			}

			ShotDelayRange = new FloatRange(1.5f, 2.75f);
			AimAngleRange = new IntRange(-90, 90);
			AimSpeed = 100.0f;
			FireScale = Vector2.One;
			_burstSize = BurstSizeRange.GetRandom();
		}

		public void RegisterEvents()
		{
			MyObject.OnSpineAnimEnd += OnAnimEnd;
			MyObject.OnSpineAnimEvent += OnSpineEvent;
			MyObject.OnKill += OnKill;
		}

		/// <summary>
		/// Muzzles are looked up as "muzzle{MuzzleCount}" down to "muzzle1", and missing ones are
		/// skipped, so MuzzleCount must be set before this call.
		/// </summary>
		public void Init()
		{
			_muzzleObjectList = GameCore.Allocator.GetGameObjectList();
			for(int i = MuzzleCount; i > 0; i--)
			{
				GameObject gameObject = MyObject.GetChildByIdDeep(string.Format("muzzle{0}", i));
				if(gameObject != null)
				{
					_muzzleObjectList.Add(gameObject);
				}
			}

			SetState(SpineGunStateEnum.Inactive);
		}

		public void SetFireDataId(string id)
		{
			_fireData = GameCore.GetPartData(id, true);
		}

		public void SetShotDataId(string id)
		{
			_shotData = GameCore.GetPartData(id, true);
		}

		/// <summary>
		/// When SetSpineAnimation returns false, each state falls back. Inactive plays idle
		/// instead, a missing activate animation goes straight to Fire, and a missing prepare
		/// animation makes the gun fire-ready at once.
		/// </summary>
		public void SetState(SpineGunStateEnum state)
		{
			if(State == SpineGunStateEnum.Wreck)
			{
				return;
			}
			State = state;
			switch(state)
			{
				case SpineGunStateEnum.Inactive:
					if(MyObject.SetSpineAnimation(0, "inactive", false) == false)
					{
						MyObject.SetSpineAnimation(0, "idle", true);
					}
					break;

				case SpineGunStateEnum.Activate:
					_aimAngle = AcivateAngle;
					if(MyObject.SetSpineAnimation(0, "activate", false) == false)
					{
						SetState(SpineGunStateEnum.Fire);
					}
					break;

				case SpineGunStateEnum.Fire:
					_burstFireCount++;
					MyObject.SetSpineAnimation(0, "fire", false);
					break;

				case SpineGunStateEnum.FireWait:
					IsFireReady = false;
					// A burst size of 0 or less never ends the burst.
					if(_burstFireCount < _burstSize || _burstSize <= 0)
					{
						_shotTimer = ShotDelayRange.GetRandom();
						if(MyObject.SetSpineAnimation(0, "prepare", true) == false)
						{
							IsFireReady = true;
						}
					}
					else
					{
						SetState(SpineGunStateEnum.BurstWait);
					}
					break;

				case SpineGunStateEnum.BurstWait:
					IsFireReady = false;
					_shotTimer = BurstDelayRange.GetRandom();
					MyObject.SetSpineAnimation(0, "idle", true);
					break;

				case SpineGunStateEnum.Deactivate:
					_stopState = 0;
					break;

				case SpineGunStateEnum.Done:
					MyObject.SetSpineAnimation(0, "done", false);
					break;

				case SpineGunStateEnum.Wreck:
					MyObject.SetSpineAnimation(0, "wreck", true);
					MyObject.DestroyRigidBody();
					break;
			}
		}

		/// <summary>
		/// Fire returns to FireWait after its animation, where the burst count is checked. In
		/// FireWait, the end of the prepare animation sets IsFireReady.
		/// </summary>
		protected void OnAnimEnd(int trackIndex)
		{
			switch(State)
			{
				case SpineGunStateEnum.Activate:
					SetState(SpineGunStateEnum.FireWait);
					break;

				case SpineGunStateEnum.Fire:
					SetState(SpineGunStateEnum.FireWait);
					break;

				case SpineGunStateEnum.FireWait:
					IsFireReady = true;
					break;
				
				case SpineGunStateEnum.Deactivate:					
					if(_stopState == 1)
					{
						SetState(SpineGunStateEnum.Done);
					}
					break;
			}
		}

		public void Update(float elapsedTime)
		{
			switch(State)
			{
				case SpineGunStateEnum.Fire:
					UpdateAim(elapsedTime);
					break;

				case SpineGunStateEnum.FireWait:
					UpdateAim(elapsedTime);
					// Only Stubborn mode counts the shot delay down here. In any other mode Update
					// never leaves FireWait.
					if(IsFireReady == true && Mode == SpineGunMode.Stubborn)
					{
						_shotTimer -= elapsedTime;
						if(_shotTimer <= 0.0f)
						{
							SetState(SpineGunStateEnum.Fire);
						}
					}
					break;

				case SpineGunStateEnum.BurstWait:
					UpdateAim(elapsedTime);
					_shotTimer -= elapsedTime;
					if(_shotTimer <= 0.0f)
					{
						_burstFireCount = 0;
						_burstSize = BurstSizeRange.GetRandom();
						SetState(SpineGunStateEnum.Fire);
					}
					break;

				case SpineGunStateEnum.Deactivate:
					UpdateDeactivate(elapsedTime);
					break;
			}
		}

		/// <summary>
		/// The angle to the nearest hero is taken relative to the gun's own rotation and wrapped
		/// into [-180, 180]. For example, 200 becomes -160. It is then clamped to AimAngleRange,
		/// and with FullCircle the current angle is unwrapped so the step goes the short way round.
		/// The step size is AimSpeed * elapsedTime, so 100 at 0.016 s gives 1.6 degrees.
		/// </summary>
		protected void UpdateAim(float elapsedTime)
		{
			if(AimSpeed <= 0.0f)
			{
				return;
			}
			float aimAngle = Utils.RadToDeg(MyObject.GetRotationToNearestHero() - MyObject.WorldRotation);
			if(aimAngle > 180.0f)
			{
				aimAngle -= 360.0f;
			}
			else if(aimAngle < -180.0f)
			{
				aimAngle += 360.0f;
			}
			aimAngle = Utils.ClampAngle(aimAngle, AimAngleRange, AimRangeClockwise);
			if(FullCircle)
			{
				if((_aimAngle - aimAngle) > 180.0f)
				{
					_aimAngle -= 360.0f;
				}
				else if((_aimAngle - aimAngle) < -180.0f)
				{
					_aimAngle += 360.0f;
				}
			}
			if(AimRangeClockwise)
			{
				Utils.ChangeValueToTarget(ref _aimAngle, aimAngle, AimSpeed * elapsedTime);
			}
			else
			{
				Utils.ChangeAngleToTarget(ref _aimAngle, aimAngle, AimSpeed * elapsedTime);
			}
			if(_bodyObject.SpineConnector != null)
			{
				_bodyObject.SpineConnector.SetAngle(_aimAngle);
			}
		}

		/// <summary>
		/// The deactivate animation starts only when the turn back reports finished. A non-positive
		/// AimSpeed counts as finished at once.
		/// </summary>
		protected void UpdateDeactivate(float elapsedTime)
		{
			if(_stopState == 0)
			{
				bool finished;
				if(AimSpeed <= 0.0f)
				{
					finished = true;
				}
				else if(AimRangeClockwise)
				{
					finished = Utils.ChangeValueToTarget(ref _aimAngle, DeactivateAngle, AimSpeed * elapsedTime);
				}
				else
				{
					finished = Utils.ChangeAngleToTarget(ref _aimAngle, DeactivateAngle, AimSpeed * elapsedTime);
				}
				if(finished)
				{
					_stopState = 1;
					MyObject.SetSpineAnimation(0, "deactivate", false);
				}
				if(_bodyObject.SpineConnector != null && AimSpeed > 0.0f)
				{
					_bodyObject.SpineConnector.SetAngle(_aimAngle);
				}
			}
		}

		/// <summary>
		/// A muzzle fires on a Spine event named "fire/" plus its id, such as "fire/muzzle2". Only
		/// the first matching muzzle is handled. The flash becomes a child of the muzzle. The shot
		/// is placed on the gun's layer at the muzzle's world position and rotation, ZOrderOffset
		/// relative to the gun, and travels at ShotSpeed along its rotation.
		/// </summary>
		public void OnSpineEvent(string eventName, int intParam, float floatParam, string stringParam)
		{
			for(int i = _muzzleObjectList.Count - 1; i >= 0; i--)
			{
				GameObject gameObject = _muzzleObjectList[i];
				if(Utils.Equals(eventName, string.Format("fire/{0}", gameObject.Id)))
				{
					if(_fireData != null)
					{
						Vector2 position = gameObject.WorldPosition;
						GameObject fireObject = gameObject.CreateChildByPartData(_fireData, true);
						fireObject.SetScale(FireScale);
					}
					if(_shotData == null)
					{
						break;
					}
					Vector2 shotPosition = gameObject.WorldPosition;
					GameObject shotObject = MyObject.MyLayer.CreateObjectByPartData(_shotData, shotPosition,
						Vector2.One, gameObject.WorldRotation, MyObject.WorldZOrder + ZOrderOffset, true);
					if(shotObject == null)
					{
						break;
					}
					shotObject.SetHitAndTargetClass(PhysClass.ShotEnemy, TargetClass.None, true);
					shotObject.SetRotationVelocity(ShotSpeed, shotObject.Rotation);
					break;
				}
			}
		}

		/// <summary>
		/// Unsubscribes the same three handlers that RegisterEvents attached.
		/// </summary>
		public void OnKill()
		{
			SetState(SpineGunStateEnum.Wreck);
			MyObject.OnKill -= OnKill;
			MyObject.OnSpineAnimEnd -= OnAnimEnd;
			MyObject.OnSpineAnimEvent -= OnSpineEvent;
		}
	}
}
