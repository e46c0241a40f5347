/*
 * Draws a lightning strip with the object's particle emitter, running from the object to
 * EndObject, or with zero length when there is none. It damages what lies along the strip once. On
 * the first pass it aims at the first linked object, casts two parallel rays for hits, builds the
 * strip particles, and processes each hit once per main part. It then triggers a shock at the end
 * point. On every later update it drags the strip's ends along with the object and EndObject, so
 * the bolt stays attached.
 */
namespace SyreVel.Script
{
	using System.Collections.Generic;
	using System.Linq;
	using Microsoft.Xna.Framework;
	public class LightningLine : BehaviorScript
	{
		/// <summary>
		/// Sideways distance of the second ray cast from the main line.
		/// </summary>
		protected float _widthHalf = 30f;

		/// <summary>
		/// Read on the first pass to place the bolt's end, and followed on every later update.
		/// </summary>
		public GameObject EndObject;
		/// <summary>
		/// Set only at the end of Build; while it is false, the whole ray cast, build and damage
		/// pass runs again on the next update.
		/// </summary>
		bool _isBuilded;
		PartData _hitEffectObjectData;
		protected PhysClass _hitTo;
		protected TargetClass _extraTargetClass;
		protected TargetClass _damageClass;
		protected float _maxLength;

		public override void RegisterEvents()
		{
			// With no emitter nothing is hooked, since Build and the strip follow pass both use
			// it.
			if (MyObject.Emitter != null)
			{
				MyObject.OnUpdate += OnUpdate;
				if (_doInEditor)
					MyObject.OnEditorUpdate += OnUpdate;
			}
		}

		public override void Init()
		{
			base.Init();
			_maxLength = Param("max_length", 2000);
			_hitEffectObjectData = GameCore.GetPartData(ParamString("hit_object", "undefined"));

			// target_class chooses which physics classes the rays collide with; without it, enemy
			// missiles, shields, items and hard geometry are hit.
			string[] tcStrings = ParamStringArray("target_class");
			if (tcStrings != null)
			{
				TargetClass tc = DataUtils.GetTargetClassByStringArray(tcStrings);
				_hitTo = DataUtils.GetPhysClassByTargetClass(tc);
			}
			else
			{
				_hitTo = PhysClass.MissileEnemy | PhysClass.ShieldEnemy | PhysClass.ItemEnemy | PhysClass.Hard;
			}

			// damage_class filters which hit objects take damage; Undefined lets every hit target
			// be damaged.
			tcStrings = ParamStringArray("damage_class");
			if (tcStrings != null)
				_damageClass = DataUtils.GetTargetClassByStringArray(tcStrings);
			else
				_damageClass = TargetClass.Undefined;

			if (MyObject.MyItem != null)
			{
				ItemWeapon itemWeapon = MyObject.MyItem.GetBehaviorByType(typeof(ItemWeapon)) as ItemWeapon;
				// A weapon item's extra hit classes widen the ray mask, and MissileEnemy among
				// them also sets the MissileEnemy bit in _extraTargetClass.
				if (itemWeapon != null && itemWeapon.ExtraHitTo != PhysClass.Undefined)
				{
					_hitTo |= itemWeapon.ExtraHitTo;
					if ((itemWeapon.ExtraHitTo & PhysClass.MissileEnemy) != 0)
						_extraTargetClass |= TargetClass.MissileEnemy;
				}
			}

			if (MyObject.Emitter == null)
				LogErr("No emitter defined");
			else
				MyObject.Emitter.IsEmitedByBehavior = true; // hack

			// When given, end_object replaces the hit_object effect data.
			string s = ParamString("end_object", null);
			if (s != null)
				_hitEffectObjectData = GameCore.GetPartData(s);
		}

		/// <summary>
		/// Emits a first particle at startPos, up to amount-1 wave-displaced particles along the
		/// line, and one at endPos, where amount is the length split into 60-unit segments.
		/// Example: length 200 gives amount 3 and segments of about 66.7, so two middle particles.
		/// </summary>
		protected void Build(Vector2 startPos, Vector2 endPos, GameObject targetObject)
		{
			MyObject.Emitter.Reset();

			Vector2 vect = Vector2.Normalize(endPos - startPos);
			float length = Utils.GetDistance(startPos, endPos);
			float w = 60;
			// m rotates offsets and velocities built in local axes into the line's orientation.
			Matrix m = Matrix.CreateRotationZ(Utils.GetRotationFromZero(vect));
			int amount = ((int)(length / w));
			float len2;
			// A line shorter than 60 gives amount 0; len2 falls back to 10, but no middle
			// particles are emitted.
			if (amount > 0)
				len2 = length / amount;
			else
				len2 = 10;
			float velocity = Utils.GetRandom(40, 100);
			Vector2 p = startPos;
			Particle particle = MyObject.Emitter.Emit();
			if (particle == null)
				return;
			particle.Position = p;
			// The first particle's alpha is set to 0.
			particle.SpriteColor = new Color(particle.SpriteColor, 0);
			if (amount > 1)
			{
				// sf makes one to five sine waves run along the bolt, and rphase shifts them;
				// width2 grows with amount, so longer bolts swing wider.
				float sf = MathHelper.TwoPi / amount * Utils.GetRandom(1f, 5f);
				float rphase = Utils.GetRandom(-MathHelper.TwoPi, MathHelper.TwoPi);
				float width2 = amount * 1.5f;
				for (int i = 0; i < amount - 1; i++)
				{
					p += vect * len2;
					Particle next = MyObject.Emitter.Emit();
					// If the emitter returns no particle, the loop stops early and the end
					// particle still copies the velocity of the last particle emitted.
					if (next == null)
						break;
					particle = next;
					particle.Position = p;

					particle.Position +=
						Vector2.Transform(new Vector2(Utils.Sin(rphase + sf * i) * Utils.GetRandom(width2 / 2f, width2), 0f), m);
					// The second velocity component drops by 10 per step along the bolt, plus a
					// random extra.
					particle.StartupVelocity =
						Vector2.Transform(
							new Vector2(velocity + Utils.GetRandom(20, 90), i * -10 + Utils.GetRandom(-30, -90, false)), m);
				}
			}
			Particle endParticle = MyObject.Emitter.Emit();
			if (endParticle != null)
			{
				endParticle.Position = endPos;
				endParticle.SpriteColor = new Color(endParticle.SpriteColor, 0);
				// The end particle gets 1.2 times the startup velocity of the last particle built.
				endParticle.StartupVelocity = particle.StartupVelocity * 1.2f;
			}
			MyObject.Emitter.StripLine.ParentTransformation = null;
			MyObject.Emitter.StripLine.IsTextureCoordYFixed = true;
			_isBuilded = true;
		}

		protected void OnUpdate(float elapsedTime)
		{
			if (!_isBuilded)
			{
				if (MyObject.LinkedObjectList != null && MyObject.LinkedObjectList.Count > 0)
				{
					// The main part aims straight at the linked object; a child part subtracts its
					// parent's world rotation to get a local angle and adds a small random jitter.
					if (MyObject.IsMainPart)
						MyObject.SetRotation(MyObject.GetRotationToTarget(MyObject.LinkedObjectList[0]));
					else
						MyObject.SetRotation(MyObject.GetRotationToTarget(MyObject.LinkedObjectList[0]) - MyObject.ParentObject.WorldRotation +
							Utils.GetRandom(-0.02f, 0.02f));
				}

				Vector2 start = MyObject.GetMainLayerPosition();
				// The end point is 100 units right of EndObject's world position; with no
				// EndObject the bolt has zero length.
				Vector2 end = EndObject == null ? start : EndObject.WorldPosition + new Vector2(100, 0);
				// Rays are cast before Build, so hits follow the straight line, not the wavy
				// particles.
				List<RayCastResult> list = GetRayCastResultList(end);
				Build(start, end, EndObject);
				// caGoList records main parts already processed, so an object with several hit
				// parts is handled once; the list is returned to the allocator after the loop.
				List<GameObject> caGoList = GameCore.Allocator.GetGameObjectList();
				foreach (RayCastResult rcr2 in list)
				{
					GameObject targetObject = rcr2.TargetObject;
					GameObject mainPart = targetObject.GetMainPart();
					if (caGoList.Contains(mainPart)) continue;
					caGoList.Add(mainPart);
					if (MyObject.MyItem != null)
						MyObject.MyItem.DoOnHitCollision(MyObject, targetObject, rcr2.CollisionPosition, rcr2.CollisionNormal, MyObject.Damage);
					if (_damageClass == TargetClass.Undefined || (targetObject.TargetClass & _damageClass) != 0)
						targetObject.Hit(MyObject.Damage, MyObject.DamageType, MyObject);
					// The collision notice is skipped for targets the hit has killed or destroyed.
					if (!targetObject.IsKilled && !targetObject.IsDestroyed)
						targetObject.DoOnCollision(EndObject, rcr2.CollisionPosition, rcr2.CollisionNormal);
					if (_hitEffectObjectData != null)
						MyObject.MyLayer.CreateObjectByPartData(_hitEffectObjectData, rcr2.CollisionPosition,
							MyObject.WorldScale,
							MyObject.WorldRotation, 0, true);
				}
				GameCore.Allocator.DeleteAliasingGameObjectList(caGoList);
				// A 60-unit shock at the end point hits Man-class targets with the same damage and
				// damage type.
				MyLevel.ShockHit(MyObject, end, 60, TargetClass.Man, MyObject.DamageType, MyObject.Damage, 100);
			}

			if (MyObject.Emitter != null && MyObject.Emitter.StripLine != null)
			{
				// The first particle snaps to the object, and the first half of the strip moves by
				// the same shift divided by 1 + i/4 with integer division, so particles 1 to 3
				// move fully and 4 to 7 move half.
				int count = MyObject.Emitter.StripLine.ParticleList.Count;
				if (count > 0)
				{
					Particle p1 = MyObject.Emitter.StripLine.ParticleList[0];
					Vector2 vect = MyObject.WorldPosition - p1.Position;
					p1.Position = MyObject.WorldPosition;
					int c = MyObject.Emitter.StripLine.ParticleList.Count / 2;
					for (int i = 1; i < c; i++)
						MyObject.Emitter.StripLine.ParticleList[i].Position = MyObject.Emitter.StripLine.ParticleList[i].Position + vect / (i / 4 + 1);
					Particle p2 = MyObject.Emitter.StripLine.ParticleList[count - 1];
					// The last particle's startup color is made transparent on every update.
					p2.StartupColor = new Color(p2.StartupColor, 0);
					if (EndObject != null)
					{
						// The back half mirrors the front: the last particle snaps to EndObject
						// and the ones before it move by the same damped shift.
						vect = EndObject.GetMainLayerPosition() - p2.Position;
						EndObject.ResetPrecalculations();
						p2.Position = EndObject.GetMainLayerPosition();
						c = (MyObject.Emitter.StripLine.ParticleList.Count / 2);
						for (int i = 1; i <= c; i++)
							MyObject.Emitter.StripLine.ParticleList[MyObject.Emitter.StripLine.ParticleList.Count - i - 1].Position = MyObject.Emitter.StripLine.ParticleList[MyObject.Emitter.StripLine.ParticleList.Count - i - 1].Position + vect / (i / 4 + 1);
						// With at least two particles, EndObject is rotated to point from the last
						// particle toward the one before it.
						if (count > 1)
						{
							Particle p3 = MyObject.Emitter.StripLine.ParticleList[count - 2];
							float rot2 = Utils.GetRotationTo(p2.WorldPosition, p3.WorldPosition);
							EndObject.SetRotation(rot2);
						}
					}
				}
			}
		}


		/// <summary>
		/// Casts one ray from the object to endPosition and a second one offset sideways by
		/// _widthHalf, excluding objects the first ray hit, then merges the results.
		/// </summary>
		protected List<RayCastResult> GetRayCastResultList(Vector2 endPosition)
		{
			List<RayCastResult> list = MyObject.MyLevel.GetRayCastResultList(MyObject.WorldPosition, endPosition, _hitTo);
			List<GameObject> goList = GameCore.Allocator.GetGameObjectList();
			foreach (RayCastResult rayCastResult in list)
			{
				goList.Add(rayCastResult.TargetObject);
			}

			Utils.AddList(list, MyObject.MyLevel.GetRayCastResultList(Utils.GetParallelPoint(MyObject.WorldPosition, MyObject.WorldRotation, -_widthHalf),
				Utils.GetParallelPoint(endPosition, MyObject.WorldRotation, -_widthHalf), _hitTo, goList));
			GameCore.Allocator.DeleteAliasingGameObjectList(goList);
			list.OrderBy(delegate(RayCastResult rcr) { return Vector2.Distance(MyObject.WorldPosition, rcr.CollisionPosition); });
			return list;
		}
	}
}
