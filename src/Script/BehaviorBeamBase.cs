/*
 * Casts a beam from MyObject along its world rotation and damages what it reaches. Each update
 * casts three parallel rays and sets the strip-line start and end particles from the emitter to
 * the nearest hit. It then clips the end to the camera's horizontal view and the level's height,
 * stretches an optional light part along the beam, and hits the target on timed ticks.
 * RegisterEvents divides by _hitDelay, which Init sets, so it relies on Init having run first.
 * Subclasses choose what the rays collide with by setting _hitTo after base.Init.
 */
using System;
using Microsoft.Xna.Framework;

namespace SyreVel.Script 
{
	public class BehaviorBeamBase : BehaviorScript
	{
		#region Fields

		protected float _hitTimer;
		protected float _chanceTimer;

		protected float _widthHalf;
		protected float _hitDelay;
		protected PhysClass _hitTo;

		protected GameObject _hitEffectObject;
		protected GameObject _lightPart;

		protected Particle _startParticle;
		protected Particle _midParticle;
		protected Particle _endParticle;

		protected GameObject _targetObject;
		protected Vector2 _collisionNormal;

		protected bool _isHitReady;
		protected bool _isChanceReady;
		protected bool _isPenetrationReady;

		/// <summary>
		/// True for a finite lifetime, where Damage is split into a fixed number of ticks.
		/// </summary>
		protected bool _isLifeTimeHit;
		protected int _currHitCount;
		protected int _wantedHitCount;
		protected float _hitDamage;
		protected float _chanceFactor;
		protected GameObject _lastChanceMainPart;
		protected byte _startupAlpha;
		protected GemableItemBehavior _weaponBeh;

		#endregion

		#region Init

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			MyObject.OnEditorUpdate += OnUpdate;
			MyObject.OnDestroy += OnDestroy;
			MyObject.OnDisable += OnDestroy;
			MyObject.OnDeactivate += OnDestroy;
			_currHitCount = 0;
			_hitTimer = 0;
			_chanceTimer = 0;
			_isHitReady = true;
			_isPenetrationReady = true;
			// A LifeTime of 9999 or more counts as endless. With LifeTime 2.5 and _hitDelay 1
			// there are (int)2.5 + 1 = 3 ticks of Damage / 3 each. An endless beam deals Damage *
			// _hitDelay per tick, so Damage acts as a rate per second.
			if (MyObject.LifeTime < 9999)
			{
				_wantedHitCount = (int) (MyObject.LifeTime / _hitDelay) + 1;
				_hitDamage = MyObject.Damage / _wantedHitCount;
				_isLifeTimeHit = true;
			}
			else
			{
				_wantedHitCount = 0;
				_hitDamage = MyObject.Damage * _hitDelay;
				_isLifeTimeHit = false;
			}

			if (MyObject.MyItem != null)
			{
				_weaponBeh = (GemableItemBehavior)MyObject.MyItem.GetBehaviorByType(typeof(GemableItemBehavior));
				_chanceFactor = 1.0f / (1.0f / _hitDelay * MyObject.LifeTime);
			}
			else
			{
				_weaponBeh = null;
				_chanceFactor = 1;
			}
		}

		public override void Init()
		{
			if (MyObject.Emitter != null)
			{
				MyObject.Emitter.IsEmitedByBehavior = true;
			}
			// The default width of 10 is halved and scaled by X scale: scale 2 gives 10.
			_widthHalf = Param("width", 10f) / 2 * MyObject.Scale.X;
			_hitDelay = Param("hit_delay", 1000f) / 1000; 
			_lightPart = MyObject.GetChildByIdDeep("beam_light");
		}

		#endregion

		#region Events

		protected void OnDestroy()
		{
			_startParticle?.Destroy();
			_endParticle?.Destroy();
			_midParticle?.Destroy();
			_hitEffectObject?.Destroy();
		}

		protected float GetRotation()
		{
			return Utils.GetRotationTo(_startParticle.WorldPosition, _endParticle.WorldPosition, 0);
		}

		protected virtual void OnUpdate(float elapsedTime)
		{
			if (!MyObject.IsVisible || MyObject.IsDestroyed)
			{
				OnDestroy();
				return;
			}

			if (MyObject.Emitter != null)
			{
				// Re-emits when fewer than two particles exist. The first particle is the start,
				// the last is the end, and the one before last is the middle when there are more
				// than two.
				if (MyObject.Emitter.StripLine == null || MyObject.Emitter.StripLine.ParticleList.Count < 2)
				{
					MyObject.Emitter.Reset();
					MyObject.Emitter.Emit(true);
					MyObject.Emitter.StripLine.ParentTransformation = null;
					_startParticle = MyObject.Emitter.StripLine.ParticleList[0];
					_endParticle = MyObject.Emitter.StripLine.ParticleList[MyObject.Emitter.StripLine.ParticleList.Count - 1];
					if (MyObject.Emitter.StripLine.ParticleList.Count > 2)
					{
						_midParticle = MyObject.Emitter.StripLine.ParticleList[MyObject.Emitter.StripLine.ParticleList.Count - 2];
					}
					_startupAlpha = _startParticle.Color.A;
				}
			}
			else
			{
				_startParticle = new Particle();
				_endParticle = new Particle();
			}

			_startParticle.Position = MyObject.WorldPosition;
			var rgba = _endParticle.SpriteColor;
			// RGB comes from the end particle. Alpha is _startupAlpha * object alpha / 255 in
			// integer math: 200 and 128 give 100.
			_startParticle.SpriteColor = new Color(rgba.R, rgba.G, rgba.B, (byte)(_startupAlpha * MyObject.Color.A / Byte.MaxValue));
			if (_midParticle != null)
			{
				_midParticle.SpriteColor = _startParticle.SpriteColor;
				// With a middle particle, the end fades to alpha 0 over the final stretch.
				_endParticle.SpriteColor = new Color(_startParticle.SpriteColor, 0);
			}
			else
			{
				_endParticle.SpriteColor = _startParticle.SpriteColor;
			}

			_targetObject = null;
			var rayCast = GetRayCastResult();
			_targetObject = rayCast.TargetObject;
			_collisionNormal = rayCast.CollisionNormal;

			_endParticle.Position = rayCast.CollisionPosition;

			var hitThisCount = 1;

			// clip against level size
			if (_endParticle.Position.X > MyLevel.Camera.ViewBottomRightInWorld.X + _widthHalf)
			{
				// An end past the right view edge plus half width is pulled back along the beam to
				// that edge: start (0, 0), end (200, 100) and edge 100 give end (100, 50). The hit
				// is then dropped. If the start is past the edge too, the beam collapses onto the
				// start.
				if (_startParticle.Position.X < MyLevel.Camera.ViewBottomRightInWorld.X + _widthHalf)
				{
					var x = MyLevel.Camera.ViewBottomRightInWorld.X + _widthHalf;
					_endParticle.Position.Y -= (_endParticle.Position.Y - _startParticle.Position.Y) * (_endParticle.Position.X - x) / (_endParticle.Position.X - _startParticle.Position.X);
					_endParticle.Position.X = x;
					_targetObject = null;
				}
				else
				{
					_endParticle.Position = _startParticle.Position;
				}
			}
			else if (_endParticle.Position.X < MyLevel.Camera.ViewTopLeftInWorld.X - _widthHalf)
			{
				if (_startParticle.Position.X > MyLevel.Camera.ViewTopLeftInWorld.X - _widthHalf)
				{
					var x = MyLevel.Camera.ViewTopLeftInWorld.X - _widthHalf;
					_endParticle.Position.Y -= (_endParticle.Position.Y - _startParticle.Position.Y) * (_endParticle.Position.X - x) / (_endParticle.Position.X - _startParticle.Position.X);
					_endParticle.Position.X = x;
					_targetObject = null;
				}
				else
				{
					_endParticle.Position = _startParticle.Position;
				}
			}

			if (_endParticle.Position.Y > MyLevel.Size.Y + _widthHalf)
			{
				// Vertical clipping uses the level's height from 0 to Size.Y, widened by half the
				// beam width, rather than the camera view.
				if (_startParticle.Position.Y < MyLevel.Size.Y + _widthHalf)
				{
					var y = MyLevel.Size.Y + _widthHalf;
					_endParticle.Position.X -= (_endParticle.Position.X - _startParticle.Position.X) * (_endParticle.Position.Y - y) / (_endParticle.Position.Y - _startParticle.Position.Y);
					_endParticle.Position.Y = y;
					_targetObject = null;
				}
				else
				{
					_endParticle.Position = _startParticle.Position;
				}
			}
			else if (_endParticle.Position.Y < -_widthHalf)
			{
				if (_startParticle.Position.Y > -_widthHalf)
				{
					var y = -_widthHalf;
					_endParticle.Position.X -= (_endParticle.Position.X - _startParticle.Position.X) * (_endParticle.Position.Y - y) / (_endParticle.Position.Y - _startParticle.Position.Y);
					_endParticle.Position.Y = y;
					_targetObject = null;
				}
				else
				{
					_endParticle.Position = _startParticle.Position;
				}
			}

			if (_midParticle != null)
			{
				// The middle particle sits 50 units back from the end, towards the start.
				_midParticle.Position = _endParticle.Position - Utils.GetVelocityVector2(50,
					Utils.GetRotationTo(_startParticle.WorldPosition, _endParticle.WorldPosition, 0));
			}

			if (_lightPart != null)
			{
				var diff = _endParticle.WorldPosition - _startParticle.WorldPosition;
				var len = diff.Length();

				// Values are divided by the object's Y scale: length 400, frame height 100 and
				// scale 1 give Y scale 4 at local (0, -200).
				_lightPart.SetPosition(0, -len / 2.0f / MyObject.WorldScale.Y);
				_lightPart.SetScale(_lightPart.Scale.X, len / _lightPart.FrameRectangle.Height / MyObject.WorldScale.Y);

			}

			if (_isLifeTimeHit)
			{
				// The remaining ticks set the next interval: with 3 wanted and none done, the
				// count rises to 1 and the timer resets to LifeTime / 3.
				hitThisCount = _wantedHitCount - _currHitCount;
				if (hitThisCount > 0)
				{
					_hitTimer -= elapsedTime;
					if (_hitTimer <= 0)
					{
						_currHitCount++;
						_hitTimer = MyObject.LifeTime / hitThisCount;
						_isHitReady = true;
					}
				}
			}
			else
			{
				hitThisCount = 1;
				_hitTimer -= elapsedTime;
				if (_hitTimer <= 0)
				{
					_hitTimer = _hitDelay;
					_isHitReady = true;
				}
			}

			// The item's on-hit chance re-arms when ChangeValueToTarget returns true for the 0.2 s
			// timer, or when the ray reaches a different main part.
			if (Utils.ChangeValueToTarget(ref _chanceTimer, 0, elapsedTime) ||
				(_targetObject != null && _lastChanceMainPart != _targetObject.GetMainPart()))
			{
				_chanceTimer = 0.2f;
				_lastChanceMainPart = _targetObject?.GetMainPart();
				_isChanceReady = true;
			}

			if (_targetObject != null)
			{
				var rotation = GetRotation();
				if (_hitEffectObject == null || _hitEffectObject.IsDestroyed)
				{
					_hitEffectObject = MyObject.MyLayer.CreateObjectByPartData(ParamRandomString("hit_object_id", ""), _endParticle.WorldPosition, MyObject.WorldScale, rotation);
				}
				else
				{
					_hitEffectObject.IsVisible = true;
					_hitEffectObject.SetPosition(_endParticle.WorldPosition);
					_hitEffectObject.SetRotation(rotation);
					if (_hitEffectObject.LifeTime < 0.05f)
					{
						_hitEffectObject.LifeTime = 0.05f;
					}
				}

				// Besides ticks, a Man target takes one extra hit on the first update after each
				// tick: the tick sets _isPenetrationReady, and the extra hit clears it.
				if (_isHitReady || _targetObject.TargetClass == TargetClass.Man && _isPenetrationReady)
				{
					var damageFinal = _hitDamage;
					if (_isHitReady)
					{
						_isHitReady = false;
						// On the beam's last update all remaining ticks land at once: 3 wanted
						// with 1 done before this update gives a factor of 2.
						if (MyObject.LifeTime <= elapsedTime)
						{
							damageFinal *= hitThisCount;
						}
						if (MyObject.MyItem != null && _isChanceReady)
						{
							MyObject.MyItem.DoOnHitCollision(MyObject, _targetObject, rayCast.CollisionPosition, _collisionNormal, damageFinal);
							_isChanceReady = false;
						}
						_isPenetrationReady = true;
					}
					else
					{
						_isPenetrationReady = false;
					}

					// Damage applies only to HitOnCollision objects, heroes or jetpacks that are
					// not immortal. DoOnCollision still runs on any target left alive.
					if (_targetObject.HitOnCollision || _targetObject.IsHero || (_targetObject.PhysClass & PhysClass.JetPack) != PhysClass.None)
					{
						if (!_targetObject.IsImmortal)
						{
							_targetObject.Hit(damageFinal, MyObject.DamageType, MyObject);
						}
					}
					if (!_targetObject.IsKilled && !_targetObject.IsDestroyed)
					{
						_targetObject.DoOnCollision(MyObject, rayCast.CollisionPosition, _collisionNormal);
					}
				}

			}
			else if (_hitEffectObject != null)
			{
				_hitEffectObject.Destroy();
				_hitEffectObject = null;
			}
		}

		/// <summary>
		/// Casts the centre ray and two rays offset by ±_widthHalf, each up to 2000 units long, and
		/// keeps the shortest. The centre result is returned with its end moved along the centre
		/// line to that length and with the nearer ray's target. For example, a centre hit at 500
		/// and a side hit at 300 give an end 300 along the centre with the side's target. The
		/// centre ray's normal is kept.
		/// </summary>
		protected RayCastResult GetRayCastResult()
		{
			var length = 2000f;
			var rayCast = MyObject.MyLevel.GetRayCastResult(MyObject.WorldPosition, MyObject.WorldRotation, length, _hitTo);
			var bestRayCast = rayCast;
			var bestLen = bestRayCast.Length;
			var otherRayCast = MyObject.MyLevel.GetRayCastResult(Utils.GetParallelPoint(MyObject.WorldPosition, MyObject.WorldRotation, _widthHalf), MyObject.WorldRotation, length, _hitTo);
			var otherLen = otherRayCast.Length;

			if (otherLen < bestLen)
			{
				bestLen = otherLen;
				bestRayCast = otherRayCast;
			}

			otherRayCast = MyObject.MyLevel.GetRayCastResult(Utils.GetParallelPoint(MyObject.WorldPosition, MyObject.WorldRotation, -_widthHalf), MyObject.WorldRotation, length, _hitTo);
			otherLen = otherRayCast.Length;
			if (otherLen < bestLen)
			{
				bestLen = otherLen;
				bestRayCast = otherRayCast;
			}

			if (bestRayCast != rayCast)
			{
				rayCast.CollisionPosition = rayCast.StartPoint + Utils.GetVelocityVector2(bestLen, MyObject.WorldRotation);
				rayCast.TargetObject = bestRayCast.TargetObject;
			}
			return rayCast;
		}

		#endregion
	}
}
