/*
 * Draws a pulsing laser as a two-particle strip line from the gun to the nearest hit along three
 * parallel rays. It also keeps a hit object at the beam's end that is created again whenever it is
 * missing or destroyed. Init resets the emitter. Update tops up the strip, pulses the alpha,
 * places both ends and refreshes the hit object.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	// @Params hit_object_id;
	public class GunLaser : BehaviorScript
	{
		private float _alpha;
		/// <summary>
		/// Starts at 0, so on the first frame the alpha at 160 heads down, drops to 160 or less,
		/// and the target switches to 255.
		/// </summary>
		private float _taretAlpha;
		private float _widthHalf;
		private float _hitTimer;
		private PhysClass _hitTo;
		private GameObject hitObject;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += new GameObject.OnUpdateHandler(Update);
		}

		public override void Init()
		{
			if (MyObject.Emitter == null)
			{
				LogErr("No emitter for Laser gun.");
			} 
			else if (MyObject.Emitter.StripLine == null)
			{
				LogErr("No strip line emitter.");
			}
			else
			{
				// reset emitter
				MyObject.Emitter.Reset();
				MyObject.Emitter.StripLine.ParentTransformation = null;
			}

			_widthHalf = Param("width", 10f) / 2f;
			_hitTo = PhysClass.EnemyGround | PhysClass.EnemyAir | PhysClass.Wall;
			_alpha = 160;
		}

		public void Update(float elapsedTime)
		{
			// Indexes 0 and 1 are read below, so one particle is emitted each frame until the
			// strip holds at least two.
			if (MyObject.Emitter.StripLine.ParticleList == null 
				|| MyObject.Emitter.StripLine.ParticleList.Count < 2)
			{
				MyObject.Emitter.Emit(true);
			}

			// The alpha moves at 1200 per second and turns at 250 and 160, so the beam flickers
			// between about 160 and 255.
			Utils.ChangeValueToTarget(ref _alpha, _taretAlpha, 1200 * elapsedTime);
			if (_alpha >= 250)
			{
				_taretAlpha = 0;
			} else if (_alpha <= 160)
			{
				_taretAlpha = 255;
			}

			Particle startPart = MyObject.Emitter.StripLine.ParticleList[0];
			Particle endPart = MyObject.Emitter.StripLine.ParticleList[1];
			startPart.Position = MyObject.WorldPosition;
			startPart.Alpha = (byte)_alpha;

			GameObject hitGo = null;
			RayCastResult rayCostResult = GetRayCastResult();
			hitGo = rayCostResult.TargetObject;
			endPart.Position = rayCostResult.CollisionPosition;
			endPart.Alpha = (byte)_alpha;

			_hitTimer -= elapsedTime;
			if (_hitTimer <= 0 && hitGo != null)
			{
				_hitTimer = 0.1f;
			}

			float gunRot = Utils.GetRotationTo(startPart.WorldPosition, endPart.WorldPosition, 0);
			// A new object is created, with a fresh random id from hit_object_id, only when there
			// is none or the old one was destroyed. Otherwise it is moved, and its lifetime is
			// reset to 0.05 s so it expires soon after the beam stops refreshing it.
			if (hitObject == null || hitObject.IsDestroyed)
			{ 
				hitObject = MyObject.MyLayer.CreateObjectByPartData(ParamRandomString("hit_object_id", ""), endPart.WorldPosition, Vector2.One, gunRot, 100);
			}
			else
			{
				hitObject.SetPosition(endPart.WorldPosition);
				hitObject.SetRotation(gunRot);
				hitObject.LifeTime = 0.05f;
			}
		}

		/// <summary>
		/// Casts three 2000-unit rays along the gun's rotation: one from the centre and one from
		/// each side, offset by half the beam width (5 for the default width of 10). It returns the
		/// centre result, shortened to the closest hit.
		/// </summary>
		private RayCastResult GetRayCastResult()
		{
			float rayCastLength = 2000;

			RayCastResult firstRayCastResult = MyLevel.GetRayCastResult(MyObject.WorldPosition, MyObject.WorldRotation, rayCastLength, _hitTo);
			RayCastResult minRayCastResult = firstRayCastResult;
			float length = minRayCastResult.Length;

			RayCastResult rayCastResult = MyLevel.GetRayCastResult(Utils.GetParallelPoint(MyObject.WorldPosition, MyObject.WorldRotation, _widthHalf), MyObject.WorldRotation, rayCastLength, _hitTo);
			float rayCastLength2 = rayCastResult.Length;
			if (rayCastLength2 < length)
			{
				length = rayCastLength2;
				minRayCastResult = rayCastResult;
			}

			rayCastResult = MyLevel.GetRayCastResult(Utils.GetParallelPoint(MyObject.WorldPosition, MyObject.WorldRotation, -_widthHalf), MyObject.WorldRotation, rayCastLength, _hitTo);
			rayCastLength2 = rayCastResult.Length;
			if (rayCastLength2 < length)
			{
				length = rayCastLength2;
				minRayCastResult = rayCastResult;
			}

			// Reference comparison: a side ray won, so the centre result's collision point is
			// pulled back to that shorter length along the gun direction and takes over that ray's
			// target.
			if ((object)minRayCastResult != (object)firstRayCastResult) // a side ray hit closer than the center ray
			{
				firstRayCastResult.CollisionPosition = firstRayCastResult.StartPoint + Utils.GetVelocityVector2(length, MyObject.WorldRotation);
				firstRayCastResult.TargetObject = minRayCastResult.TargetObject;
			}

			return firstRayCastResult;
		}
	}
}
