/*
 * Turns the object into falling debris on the first link it receives. The object counts as a kill,
 * gets a rigid body if it has none, and is flung with a random speed, a jittered direction and a
 * spin. For a short time after the fall starts, OnBeforeCollision ignores contacts with some
 * nearby objects. Any collision that gets through while falling destroys the object and may spawn
 * a random impact part at the contact point and a random explosion part at the object's position.
 * Later links do nothing.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnLinkFall : OnLinkBehavior
	{
		/// <summary>
		/// Set once by DoAction and never cleared, so only the first link sets up a fall, and both
		/// collision handlers act only after that.
		/// </summary>
		bool _isFalling;
		/// <summary>
		/// The MyObject.Timer value when the fall began, used by OnBeforeCollision to measure the
		/// 0.1 grace period.
		/// </summary>
		float _startFallTime;
		float _impactScale;
		FloatRange _rotationSpeedRange;
		FloatRange _radialVelocityRange;
		/// <summary>
		/// Stays null when the matching parameter is absent, and then nothing of that kind is
		/// spawned.
		/// </summary>
		System.Collections.Generic.List<PartData> _impactDataList;
		System.Collections.Generic.List<PartData> _exploDataList;



		// ------------------------------------------------
		// RegisterEvents
		// ------------------------------------------------

		public override void RegisterEvents()
		{
			base.RegisterEvents();

			MyObject.OnCollision += OnCollision;
			MyObject.OnBeforeCollision += OnBeforeCollision;
		}


		// ------------------------------------------------
		// Init
		// ------------------------------------------------

		public override void Init()
		{
			base.Init();
			string[] objectIdArray;
			PartData partData;

			objectIdArray = ParamStringArray("impact_object_id");
			if (objectIdArray != null)
			{
				_impactDataList = new System.Collections.Generic.List<PartData>();
				foreach (string objectId in objectIdArray)
				{
					// A "none" entry is kept as a null item, so the random pick can land on
					// nothing. For example, ids "a, none, b" give three entries, and one of them
					// spawns nothing. An id with no part data is left out entirely.
					if (objectId == "none")
					{
						_impactDataList.Add(null);
					}
					else
					{
						partData = GameCore.GetPartData(objectId);
						if (partData != null)
						{
							_impactDataList.Add(partData);
						}
					}
				}
			}
			// The percent is turned into a factor: the default 100 gives 1.0 and 50 gives 0.5,
			// applied to the object's world scale when the impact part is spawned.
			_impactScale = Param("impact_scale", 100) / 100f;

			objectIdArray = ParamStringArray("explo_object_id");
			if (objectIdArray != null)
			{
				_exploDataList = new System.Collections.Generic.List<PartData>();
				foreach (string objectId in objectIdArray)
				{
					if (objectId == "none")
					{
						_exploDataList.Add(null);
					}
					else
					{
						partData = GameCore.GetPartData(objectId);
						if (partData != null)
						{
							_exploDataList.Add(partData);
						}
					}
				}
			}

			// The rotation speed is converted from degrees with DegToRad in DoAction, while the
			// radial velocity range gives the push magnitude.
			_rotationSpeedRange = ParamRange("rotation_speed", 10, 50);
			_radialVelocityRange = ParamRange("radial_velocity", 100, 200);
		}


		// ------------------------------------------------
		// DoAction
		// ------------------------------------------------

		protected override void DoAction(GameObject senderObject, string linkIn, int value)
		{
			if (!_isFalling)
			{
				_isFalling = true;

				MyObject.IncreaseLevelStatsAsKill();

				MyObject.DestroyOutOfView = OutOfFrame.OnLeft;

				MyObject.ActiveMode = ActiveModeEnum.AlwaysActive;

				// Reclassified as Ruins with no target class, and the true argument also applies
				// this to child parts.
				MyObject.SetHitAndTargetClass(PhysClass.Ruins, TargetClass.None, true);

				
				Microsoft.Xna.Framework.Vector2 velocityVector;
				// The angle comes from Utils.GetRotationTo between the sender's and this object's
				// world positions, shifted by a random amount up to 0.2 either way. The magnitude
				// is a random pick from _radialVelocityRange.
				velocityVector = Utils.GetVelocityVector2(_radialVelocityRange.GetRandom(), (Utils.GetRotationTo(senderObject.WorldPosition, MyObject.WorldPosition) + Utils.GetRandom(-0.2f, 0.2f)));

				// An object without a body gets one built from its data. A main part is moved to
				// its main-layer position while the body is built, then put back at orgPosition.
				if (MyObject.RigidBody == null)
				{
					MyObject.CreatePhysBody = true;
					Vector2 orgPosition = MyObject.Position;
					if (MyObject.IsMainPart)
					{
						MyObject.Position = MyObject.GetMainLayerPosition();
						MyObject.ResetPrecalculations();
					}
					MyObject.CreateRigidBodyByData();
					MyObject.Position = orgPosition;
				}

				// Rechecked after the build attempt. The spin sign follows the horizontal push, so
				// a velocity with X < 0 gets a negative rotation speed.
				if (MyObject.RigidBody != null)
				{
					MyObject.RigidBody.IsStatic = false;
					MyObject.RigidBody.RotationSpeed = Utils.DegToRad(_rotationSpeedRange.GetRandom() * (velocityVector.X < 0 ? -1 : 1));
				}
				MyObject.SetVelocity(velocityVector);

				MyObject.DestroyOutOfLevel = OutOfFrame.OnAllButTop;

				// Recorded last, so the grace period in OnBeforeCollision counts from the moment
				// the push has been applied.
				_startFallTime = MyObject.Timer;
			}
		}


		// --------------------------------
		// OnBeforeCollision
		// --------------------------------

		public void OnBeforeCollision(GameObject collisionObject)
		{
			if (_isFalling)
			{
				// Within 0.1 of timer after the fall starts, contacts with objects whose Y is not
				// greater than this object's Y are ignored. Every other contact goes on to
				// OnCollision.
				if ((MyObject.Timer - _startFallTime < 0.1f) && collisionObject.WorldPosition.Y <= MyObject.WorldPosition.Y)
				{
					MyObject.IgnoreCollisionWith(collisionObject);
				}
			}
		}


		// --------------------------------
		// OnCollision
		// --------------------------------

		public void OnCollision(GameObject myObject, GameObject collisionObject, Microsoft.Xna.Framework.Vector2 contactPoint, Microsoft.Xna.Framework.Vector2 normal)
		{
			// Destroy is called first. The IsDestroyed check keeps any further collision reported
			// afterwards from spawning effects again.
			if (!MyObject.IsDestroyed && _isFalling)
			{
				MyObject.Destroy();
				if (_impactDataList != null)
				{
					PartData partData = Utils.GetRandomListItem(_impactDataList);
					if (partData != null)
					{
						// The contact point is shifted by the camera position times (1 - layer
						// scroll factor). A scroll factor of 1 leaves it unchanged, while 0.5
						// subtracts half the camera position.
						MyObject.MyLayer.CreateObjectByPartData(partData, contactPoint - MyObject.MyCamera.Position * (Microsoft.Xna.Framework.Vector2.One - MyLayer.ScrollFactor), MyObject.WorldScale * _impactScale, 0, MyObject.ZOrder);
					}
				}
				if (_exploDataList != null)
				{
					PartData partData = Utils.GetRandomListItem(_exploDataList);
					if (partData != null)
					{
						// The explosion goes at the object's own position and uses the plain world
						// scale, without _impactScale.
						MyObject.MyLayer.CreateObjectByPartData(partData, MyObject.WorldPosition, MyObject.WorldScale, 0, MyObject.ZOrder);
					}
				}
			}
		}

	}
}
