/*
 * Runs the mana-cost hero devices and the lightning bolt effect. ManaDeviceBehaviorScript reads a
 * mana cost and shows a ready indicator while the hero's mana is full. The HeroDeviceBlast
 * subclasses fire volleys of shots on item activation, using direction arrays that each subclass
 * sets in StartInSlot. The other devices hook the item's OnActivated event and spend mana in their
 * own ways. Lightning builds a particle strip from its object to the nearest raycast hit, damages
 * what it hits, and may spawn one chained copy aimed at a nearby target.
 */
using System.Collections.Generic;
using SyreVel.JnG;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Script
{
	/// <summary>
	/// Base for devices that cost mana. Init reads the optional indicator part, StartInSlot reads
	/// the cost, and Update adds or removes the indicator child on the slot object.
	/// </summary>
	public class ManaDeviceBehaviorScript : ItemBehaviorScript
	{
		/// <summary>
		/// Stays null when there is no "ready_id" param, and then no indicator is ever created.
		/// </summary>
		protected PartData _readyObjectData;
		protected GameObject _readyObject;

		/// <summary>
		/// Amount that subclasses pass to UseMana on activation; it comes from the "mana" param,
		/// which defaults to 100.
		/// </summary>
		protected float _mana;
		/// <summary>
		/// True while a blast volley and its after-delay run; while it is true the indicator stays
		/// hidden.
		/// </summary>
		protected bool _isActive;

		public override void Init()
		{
			base.Init();
			string name = ParamString("ready_id");
			if (name != null)
			{
				_readyObjectData = GameCore.GetPartData(name, true);
			}
		}

		public override void RegisterEvents()
		{
			base.RegisterEvents();

			// Drops any indicator left from an earlier registration; Update recreates it once the
			// conditions hold again.
			if (_readyObject != null)
			{
				_readyObject.Destroy();
			}
			_readyObject = null;
		}

		public override void StartInSlot()
		{
			base.StartInSlot();

			_mana = Param("mana", 100);
		}

		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			// The indicator exists only while the device is idle and mana is at maximum; any other
			// state destroys it, so spending mana hides it on the next update.
			if (!_isActive && MyHero.Mana >= MyHero.MaxMana)
			{
				if (_readyObject == null && _readyObjectData != null)
				{
					_readyObject = MySlot.MyObject.CreateChildByPartData(_readyObjectData, false);
					// The x offset from the slot object depends on the slot: -10 for the primary
					// device slot and 20 for any other.
					if (MySlot.SlotType == HeroSlotEnum.primary_device)
					{
						_readyObject.SetPosition(-10, 0);
					}
					else
					{
						_readyObject.SetPosition(20, 0);
					}
				}
			}
			else
			{
				if (_readyObject != null)
				{
					_readyObject.Destroy();
					_readyObject = null;
				}
			}
		}
	}

	/// <summary>
	/// Subclasses must fill _rotationArray in StartInSlot, because Update loops over it for every
	/// shot and divides damage by its length.
	/// </summary>
	public abstract class HeroDeviceBlast : ManaDeviceBehaviorScript
	{
		protected float _shotTimer;
		protected float _activateTimer;
		/// <summary>
		/// Shots left in the current volley; OnActivated sets it to _shotCount and Update counts it
		/// down.
		/// </summary>
		protected float _shotCounter;
		protected float _totalDamageFactor;
		protected float _shotSpeed;
		protected int _zorder;
		protected PartData _partData;
		protected float[] _rotationArray;
		protected float _shotDelay;
		protected float _activateDelay;
		protected int _shotCount;
		protected DamageTypeEnum _damageType;
		protected PartData _startObjectData;
		/// <summary>
		/// When true, shots are created as children of the slot object instead of free objects on
		/// the layer.
		/// </summary>
		protected bool asChild;

		public override void RegisterEvents()
		{
			base.RegisterEvents();

			MyItem.OnActivated += OnActivated;
		}

		public override void Init()
		{
			base.Init();
			asChild = ParamBool("as_child", false);
		}

		public override void StartInSlot()
		{
			base.StartInSlot();
			_partData = GameCore.GetPartData(ParamString("shot_id"), true);

			// Converts params to working units: a percent becomes a factor (150 -> 1.5) and
			// milliseconds become seconds (shot_delay 200 -> 0.2).
			_totalDamageFactor = Param("total_damage_percent", 0f) / 100;
			_shotDelay = Param("shot_delay", 200f) / 1000;
			_activateDelay = Param("activate_delay", 500f) / 1000;
			_shotCount = ParamInt("shot_count", 1);
			_shotSpeed = Param("shot_speed", 1000f);
			_zorder = ParamInt("zorder", 1);
			_damageType = DataUtils.GetDamageTypeByString(ParamString("damage_type", "energy"));

			string name = ParamString("start_id");
			if (name != null)
			{
				_startObjectData = GameCore.GetPartData(name, true);
			}

			_shotTimer = 0;
			// Before any activation, Update runs the else branch and drains this timer, so
			// OnActivated must restore it for the after-volley delay.
			_activateTimer = _activateDelay;
			_isActive = false;
		}

		public virtual void OnActivated()
		{
			// Activations during a running volley are ignored, so they neither spend mana nor
			// restart the shot count.
			if (!_isActive)
			{
				MyHero.UseMana(_mana);
				_shotCounter = _shotCount;
				_isActive = true;
				_activateTimer = _activateDelay;
			}
		}

		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			// Shot cooldown moves toward zero each frame; a new set of shots fires once it is at
			// or below zero.
			Utils.ChangeValueToTarget(ref _shotTimer, 0, elapsedTime);

			// While shots remain, one set fires per _shotDelay. After the last set, the else
			// branch runs _activateTimer down before _isActive clears. Example with 3 shots, 0.2 s
			// delay and 0.5 s activate delay: sets fire near 0, 0.2 and 0.4 s, and the device
			// stays active about 0.5 s more.
			if (_shotCounter > 0 && _isActive)
			{
				if (_shotTimer <= 0)
				{
					_shotCounter--;

					if (_startObjectData != null)
					{
						MySlot.MyObject.CreateChildByPartData(_startObjectData, false);
					}

					_shotTimer = _shotDelay;

					// With the shrinker on, both shot speed and per-shot damage are halved.
					float shrink = MyHero.IsShrinkerEnabled ? 0.5f : 1f;

					for (int i = 0; i < _rotationArray.Length; i++)
					{
						float relativeRotation = _rotationArray[i];
						// World angle for free shots is the device's world rotation plus the array
						// angle; child shots get only the array angle via SetRotation.
						float rotation = relativeRotation + MyObject.WorldRotation;

						GameObject shot;
						if (asChild)
						{
							shot = MySlot.MyObject.CreateChildByPartData(_partData, true);
							shot.SetRotation(_rotationArray[i]);
							shot.Activate();
						}
						else
						{
							shot = MyObject.MyLayer.CreateObjectByPartData(_partData, MyObject.WorldPosition, MyHero.MyObject.Scale, rotation, MyObject.WorldZOrder + _zorder);
							// Layer scroll speed is added so the shot's velocity includes the
							// layer's scrolling.
							shot.SetVelocity(Utils.GetVelocityVector2(_shotSpeed * shrink, rotation) + MyLayer.ScrollSpeed);
						}
						shot.MyHero = MyHero;

						// Damage goes on a nested "hit" child when the shot part has one,
						// otherwise on the shot itself.
						GameObject hitObject = shot.GetChildByIdDeep("hit");
						if (hitObject == null)
						{
							hitObject = shot;
						}

						// Total damage is split across directions. Example: factor 1.0 and total
						// DPS 400 with 4 directions gives 100 per shot, or 50 with the shrinker.
						hitObject.Damage = _totalDamageFactor * shrink * MyHero.GetTotalDPS() / _rotationArray.Length;
						hitObject.DamageType = _damageType;
						hitObject.MyHero = MyHero;
					}
				}
			}
			else
			{
				// The returned flag is treated as the timer having reached zero, which ends the
				// active state.
				if (Utils.ChangeValueToTarget(ref _activateTimer, 0, elapsedTime))
				{
					_isActive = false;
				}
			}
		}

	}

	public class HeroDeviceFrontBlast : HeroDeviceBlast
	{
		public override void StartInSlot()
		{
			base.StartInSlot();
			_rotationArray = new float[] { Utils.DegToRad(90f) };
		}
	}

	public class HeroDeviceBounceX : HeroDeviceBlast
	{
		public override void StartInSlot()
		{
			base.StartInSlot();
			// Below level 2 there are four shots at 60, 120, 240 and 300 degrees. From level 2
			// there are eight, in pairs 10 degrees either side of those angles. Per-shot damage
			// drops as the count grows, so the total stays the same.
			if (MyItem.Level < 2)
			{
				_rotationArray = new float[] { Utils.DegToRad(60f), Utils.DegToRad(120f), Utils.DegToRad(240f), Utils.DegToRad(300f) };
			}
			else
			{
				_rotationArray = new float[] { Utils.DegToRad(50f), Utils.DegToRad(70f), Utils.DegToRad(110f), Utils.DegToRad(130f), Utils.DegToRad(230f), Utils.DegToRad(250f), Utils.DegToRad(290f), Utils.DegToRad(310f) };
			}
		}
	}

	public class HeroDeviceArmagedonator : HeroDeviceBlast
	{
		public override void StartInSlot()
		{
			base.StartInSlot();
			_rotationArray = new float[] { Utils.DegToRad(90f) };
		}

		public override void OnActivated()
		{
			// base.OnActivated does nothing during a volley, so heat is added only when this call
			// actually starts one.
			bool wasActive = _isActive;
			base.OnActivated();
			if (!wasActive && _isActive)
			{
				MyHero.AddHeat(100f);
			}
		}
	}
	
	/// <summary>
	/// On activation, spends a fixed 100 mana and starts a no-heat timer whose length comes from
	/// the "duration" param, which defaults to 5.
	/// </summary>
	public class HeroDeviceTotalCooler : ItemBehaviorScript
	{
		public override void RegisterEvents()
		{
			MyItem.OnActivated += OnActivated;
		}

		private void OnActivated()
		{
			MyHero.UseMana(100);
			MyHero.AddNoHeatTimer(Param("duration", 5));
		}
	}

	/// <summary>
	/// Two-stage shock wave around the hero. OnActivated attaches OnUpdate to this device's own
	/// object, and OnUpdate advances through _phase using _hitTimer.
	/// </summary>
	internal class HeroDeviceMrShock : ManaDeviceBehaviorScript
	{
		private PartData _effectData;
		private float _totalDamageFactor;
		private float _hitTimer;
		private float _damage;
		/// <summary>
		/// 0 waits for the main blast, 1 waits for the secondary blasts, and 2 means the wave is
		/// finished.
		/// </summary>
		private int _phase;
		/// <summary>
		/// Positions of targets destroyed by the main blast; null when nothing was destroyed, which
		/// skips phase 1.
		/// </summary>
		private List<Vector2> _destroyedList;

		public override void Init()
		{
			base.Init();
			_effectData = GameCore.GetPartData("hero_mr_shock", true);
		}
		public override void RegisterEvents()
		{
			base.RegisterEvents();
			MyItem.OnActivated += OnActivated;
		}

		public override void RecalculateParams()
		{
			base.RecalculateParams();
			_totalDamageFactor = Param("total_damage_percent", 0f) / 100;
		}

		private void OnActivated()
		{
			MyHero.MyObject.CreateChildByPartData(_effectData, false);
			// Damage is fixed at activation, so later changes to the hero's DPS do not affect a
			// running wave.
			_damage = _totalDamageFactor * MyHero.ShrinkDamageFactor * MyHero.GetTotalDPS();
			_hitTimer = 0.15f;
			_phase = 0;
			_destroyedList = null;

			MyObject.MyHero = MyHero;
			// Removing the handler before adding it keeps repeated activations from subscribing
			// twice; in phase 2 the handler stays attached but only decrements the timer.
			MyObject.OnUpdate -= OnUpdate;
			MyObject.OnUpdate += OnUpdate;

			MyHero.UseMana(_mana);
		}

		private void OnUpdate(float elepsedTime)
		{
			// Main blast, about 0.15 s after activation: a shock hit of radius 600 around the hero
			// with the full snapshot damage.
			if (_phase == 0 && _hitTimer <= 0)
			{
				List<GameObject> targetList = MyLevel.ShockHit(MyObject, MyHero.MyObject.WorldPosition, 600, TargetClass.Man | TargetClass.Monster | TargetClass.Guard | TargetClass.Building | TargetClass.Other | TargetClass.MissileEnemy, DamageTypeEnum.Energy, _damage, 100, null);

				foreach (var target in targetList)
				{
					if (target.IsDestroyed)
					{
						target.MyLayer.CreateObjectByPartData(_effectData, target.WorldPosition, new Vector2(0.5f), 0, 0, false);
						if (_destroyedList == null)
						{
							_destroyedList = new List<Vector2>();
						}
						_destroyedList.Add(target.Position);
					}
				}

				// Lists from the level queries are returned to the allocator once they have been
				// walked.
				GameCore.Allocator.DeleteAliasingGameObjectList(targetList);

				// Enemy missiles and containers within 600 that are still alive also receive a
				// collision from this object with an upward normal.
				targetList = MyLevel.GetPhysPartsInRangeInAllPhsLayers(MyHero.MyObject.WorldPosition, TargetClass.MissileEnemy | TargetClass.Container, 600, null);
				foreach (var target in targetList)
				{
					if (target.IsAlive)
					{
						target.DoOnCollision(MyObject, target.WorldPosition, new Vector2(0, -1));
					}
				}

				GameCore.Allocator.DeleteAliasingGameObjectList(targetList);

				// Nothing destroyed ends the wave; otherwise the secondary blasts follow after
				// another 0.15 s.
				if (_destroyedList == null)
				{
					_phase = 2;
				}
				else
				{
					_phase = 1;
					_hitTimer = 0.15f;
				}
			}
			else if (_phase == 1 && _hitTimer <= 0)
			{
				_phase = 2;
				foreach (var pos in _destroyedList)
				{
					// Each destroyed target's stored position gets its own shock of radius 300 at
					// half damage.
					MyLevel.ShockHit(MyObject, pos, 300, TargetClass.Man | TargetClass.Monster | TargetClass.Guard | TargetClass.Building | TargetClass.Other | TargetClass.MissileEnemy, DamageTypeEnum.Energy, _damage / 2, 100, null, true, false);
				}
			}

			// Decremented after the checks, so the timer keeps falling below zero once the wave is
			// over.
			_hitTimer -= elepsedTime;
		}

	}

	/// <summary>
	/// Releases a burst of balls after activation, one every 0.25 s. _ballCount counts released
	/// balls, and the burst stops when it reaches _maxBallCount.
	/// </summary>
	public class HeroDeviceArcaball : ItemBehaviorScript
	{
		private PartData _ballData;
		private float _timer = 0;
		private int _ballCount;
		private int _maxBallCount;
		private float _totalDamageFactor;

		public override void Init()
		{
			base.Init();
			_ballData = GameCore.GetPartData("bomb_arcaball", true);
		}

		public override void RegisterEvents()
		{
			MyItem.OnActivated += OnActivated;
			// Setting the count to its maximum keeps the device idle until OnActivated resets it.
			_ballCount = _maxBallCount;
		}

		public override void RecalculateParams()
		{
			base.RecalculateParams();
			_maxBallCount = ParamInt("ball_count", 3);
			_totalDamageFactor = Param("total_damage_percent", 100) / 100;
			_ballCount = _maxBallCount;
		}

		private void OnActivated()
		{
			MyHero.UseMana(100);
			// Setting count and timer to zero makes the first ball spawn on the next Update.
			_ballCount = 0;
			_timer = 0;
		}

		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			if (_ballCount < _maxBallCount)
			{
				if (Utils.ChangeValueToTarget(ref _timer, 0, elapsedTime))
				{
					_ballCount++;
					_timer = 0.25f;
					GameObject go = MyLayer.CreateObjectByPartData(_ballData, MyHero.MyObject.WorldPosition, MyHero.MyObject.WorldScale, 0f, MyHero.MyObject.ZOrder - 1);
					// Ball damage scales with the ball's own x scale as well as the hero's DPS.
					go.Damage = _totalDamageFactor * go.Scale.X * MyHero.GetTotalDPS();
					go.MyHero = MyHero;

					// Direction depends on item level and ball index. Level 0 sends every ball at
					// 135 degrees. Higher levels give the first balls distinct angles, and later
					// balls reuse the last branch. Example at level 2 with 3 balls: 135, 45 and
					// 150 degrees at 0, 0.25 and 0.5 s. No velocity is set for levels outside 0 to
					// 3.
					switch (MyItem.Level)
					{
						case 0:
							go.SetVelocity(Utils.GetVelocityVector2(1600, Utils.DegToRad(135f)));
							break;
						case 1:
							if (_ballCount == 1)
							{
								go.SetVelocity(Utils.GetVelocityVector2(1600, Utils.DegToRad(135f)));
							}
							else
							{
								go.SetVelocity(Utils.GetVelocityVector2(1600, Utils.DegToRad(45f)));
							}
							break;
						case 2:
							if (_ballCount == 1)
							{
								go.SetVelocity(Utils.GetVelocityVector2(1600, Utils.DegToRad(135f)));
							}
							else if (_ballCount == 2)
							{
								go.SetVelocity(Utils.GetVelocityVector2(1600, Utils.DegToRad(45f)));
							}
							else
							{
								go.SetVelocity(Utils.GetVelocityVector2(1600, Utils.DegToRad(150f)));
							}
							break;
						case 3:
							if (_ballCount == 1)
							{
								go.SetVelocity(Utils.GetVelocityVector2(1600, Utils.DegToRad(135f)));
							}
							else if (_ballCount == 2)
							{
								go.SetVelocity(Utils.GetVelocityVector2(1600, Utils.DegToRad(45f)));
							}
							else if (_ballCount == 3)
							{
								go.SetVelocity(Utils.GetVelocityVector2(1600, Utils.DegToRad(150f)));
							}
							else
							{
								go.SetVelocity(Utils.GetVelocityVector2(1600, Utils.DegToRad(30f)));
							}
							break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Keeps one timed effect child on the hero and stores the damage multiplier on it.
	/// </summary>
	public class HeroDeviceDoubleDragon : ItemBehaviorScript
	{
		private float _damageFactor;
		private float _duration;
		private GameObject _effectObject;
		private PartData _effectData;

		public override void Init()
		{
			base.Init();
			_effectData = GameCore.GetPartData("hero_double_dragon", true);
		}

		public override void RecalculateParams()
		{
			base.RecalculateParams();
			// Percent becomes a multiplier: the default 200 gives 2.
			_damageFactor = Param("damage_factor", 200) / 100;
			_duration = Param("duration", 0);
		}

		public override void RegisterEvents()
		{
			MyItem.OnActivated += OnActivated;
		}

		private void OnActivated()
		{
			// Destroys both the tracked effect and any existing hero child built from the same
			// part data, so only one copy exists after activation.
			if (_effectObject != null)
			{
				_effectObject.Destroy();
			}

			_effectObject = MyHero.MyObject.GetChildByPartDataFlat(_effectData);
			if (_effectObject != null)
			{
				_effectObject.Destroy();
			}

			_effectObject = MyHero.MyObject.CreateChildByPartData(_effectData, false);
			if (MyItem.Level > 0)
			{
				// Scale grows by a tenth per level; level 3 gives 1.3.
				_effectObject.SetScale(1 + MyItem.Level / 10f);
			}
			_effectObject.LifeTime = _duration;
			// The effect's Damage holds the multiplier, not an absolute damage value.
			_effectObject.Damage = _damageFactor;
			MyHero.UseMana(100);
		}

		public override void Update(float elapsedTime)
		{
			// Releases the tracked effect once it is no longer alive, for example after its
			// LifeTime runs out.
			if (_effectObject != null && !_effectObject.IsAlive)
			{
				_effectObject.Destroy();
				_effectObject = null;
			}
		}
	}

	/// <summary>
	/// Behavior for a bolt object with a particle emitter. The first update raycasts, builds the
	/// strip with Build, and applies hits. Later updates only keep the strip ends attached to the
	/// source and end effect, and may spawn one chained bolt.
	/// </summary>
	public class Lightning : BehaviorScript
	{
		public Lightning() : base()
		{
		}

		/// <summary>
		/// Set by Build; it keeps the raycast and build step to a single run per object.
		/// </summary>
		private bool _isBuilded;
		private PartData _endEffectObjectData;
		private GameObject _endEffectObject;

		/// <summary>
		/// Physics classes the raycasts can hit.
		/// </summary>
		protected PhysClass _hitTo;
		/// <summary>
		/// Extra classes for the first chain search, added when the weapon can also hit enemy
		/// missiles.
		/// </summary>
		protected TargetClass _extraTargetClass;
		/// <summary>
		/// Undefined means any hit target takes damage; otherwise only targets whose class overlaps
		/// this mask do.
		/// </summary>
		protected TargetClass _damageClass;
		protected bool _isChainCreated;
		protected GameObject _targetObject;
		/// <summary>
		/// Random 0.09 to 0.12 s; the chain is spawned once MyObject.Timer passes it.
		/// </summary>
		protected float _chainDelay;
		protected int _maxChainCount;
		/// <summary>
		/// Offset of the two side raycasts, and also the margin past the screen edge used when
		/// clipping the end point.
		/// </summary>
		protected float _widthHalf = 30;
		protected float _maxLength;

		public override void RegisterEvents()
		{
			// Without an emitter, no update handler is attached, so the bolt never builds.
			if (MyObject.Emitter != null)
			{
				MyObject.OnUpdate += OnUpdate;

				if (_doInEditor)
				{
					MyObject.OnEditorUpdate += OnUpdate;
				}
			}
		}

		public override void Init()
		{
			base.Init();
			_maxChainCount = ParamInt("chain_count", 10);
			_maxLength = Param("max_length", 2000);

			var ta = ParamStringArray("target_class");
			if (ta != null)
			{
				var tc = DataUtils.GetTargetClassByStringArray(ta);
				_hitTo = DataUtils.GetPhysClassByTargetClass(tc);
			}
			else
			{
				_hitTo = PhysClass.Man | PhysClass.Monster | PhysClass.Guard | PhysClass.Building | PhysClass.Other | PhysClass.MissileEnemy;
			}

			ta = ParamStringArray("damage_class");
			if (ta != null)
			{
				_damageClass = DataUtils.GetTargetClassByStringArray(ta);
			}
			else
			{
				_damageClass = TargetClass.Undefined;
			}

			if (MyObject.MyItem != null)
			{
				// The weapon's extra hit classes widen the raycast mask; enemy missiles are also
				// added to the chain's target classes.
				if (MyObject.MyItem.GetBehaviorByType(typeof(ItemWeapon)) is ItemWeapon weapon)
				{
					if (weapon.ExtraHitTo != PhysClass.Undefined)
					{
						_hitTo |= weapon.ExtraHitTo;
						if ((weapon.ExtraHitTo & PhysClass.MissileEnemy) != 0)
						{
							_extraTargetClass |= TargetClass.MissileEnemy;
						}
					}
				}
			}

			if (MyObject.Emitter == null)
			{
				LogErr("No emitter defined");
			}
			else
			{
				MyObject.Emitter.IsEmitedByBehavior = true;
			}
			string name = ParamString("end_object");
			if (name != null)
			{
				_endEffectObjectData = GameCore.GetPartData(name, true);
			}
		}

		/// <summary>
		/// Resets the emitter, then emits a start particle, interior particles spaced about 60
		/// units apart along the segment, and an end particle. It then places the optional end
		/// effect on the target and picks the chain delay.
		/// </summary>
		protected void Build(Vector2 startPos, Vector2 endPos, GameObject targetObject)
		{
			MyObject.Emitter.Reset();
			Vector2 toward = Vector2.Normalize(endPos - startPos);
			float dist = Utils.GetDistance(startPos, endPos);
			float interval = 60;
			float rotation = Utils.GetRotationFromZero(toward);
			Matrix matrix = Matrix.CreateRotationZ(rotation);
			// Example: distance 250 gives count 4 and a real spacing of 62.5, so 3 interior
			// particles sit between the start and end particles. With a count of 0 or 1, no
			// interior particles are emitted.
			int count = (int)(dist / interval);
			float realInterval;
			if (count > 0)
			{
				realInterval = dist / count;
			}
			else
			{
				realInterval = 10;
			}

			float speed = Utils.GetRandom(40, 100, true);
			Vector2 currentPos = startPos;
			Particle particle = MyObject.Emitter.Emit(true);
			particle.Position = currentPos;
			// Start and end particles get zero alpha, so the strip fades out at both ends.
			particle.SpriteColor = new Color(particle.SpriteColor, 0);
			if (count > 1)
			{
				// The sideways wiggle is a sine wave with 1 to 5 cycles along the bolt. Its
				// amplitude grows with the count, e.g. count 4 gives radius 6 and offsets between
				// 3 and 6.
				float shift = 6.2831855f / count * Utils.GetRandom(1f, 5f);
				float startPhase = Utils.GetRandom(-6.2831855f, 6.2831855f);
				float radius = count * 1.5f;
				for (int i = 0; i < count - 1; i++)
				{
					currentPos += toward * realInterval;
					particle = MyObject.Emitter.Emit(true);
					particle.Position = currentPos;
					particle.Position = particle.Position + Vector2.Transform(new Vector2(Utils.Sin(startPhase + shift * i) * (Utils.GetRandom(radius / 2, radius)), 0), matrix);
					// Velocity is built in the bolt's frame and then rotated: a forward speed plus
					// a random part, and a sideways part that grows more negative further along.
					particle.StartupVelocity = Vector2.Transform(new Vector2(speed + Utils.GetRandom(20, 90, true), i * -10 + Utils.GetRandom(-30, -90)), matrix);
				}
			}
			Particle endParticle = MyObject.Emitter.Emit(true);
			endParticle.Position = endPos;
			endParticle.SpriteColor = new Color(endParticle.SpriteColor, 0);
			// Copies 1.2 times the last emitted particle's velocity; when there are no interior
			// particles, that is the start particle.
			endParticle.StartupVelocity = particle.StartupVelocity * 1.2f;

			MyObject.Emitter.StripLine.ParentTransformation = null; // to cancel parent translation
			MyObject.Emitter.StripLine.IsTextureCoordYFixed = true;

			if (_endEffectObject != null)
			{
				_endEffectObject.Destroy();
			}
			if (_endEffectObjectData != null && targetObject != null)
			{
				// The end effect becomes a child of the target. The world point is corrected for
				// layer parallax before converting to local space, and scale is divided by the
				// target's scale so the effect's world size matches the bolt's.
				_endEffectObject = targetObject.CreateChildByPartData(_endEffectObjectData, true);
				_endEffectObject.SetPosition(targetObject.GetRelativePosition(endParticle.WorldPosition - targetObject.MyCamera.Position * (Vector2.One - targetObject.MyLayer.ScrollFactor)));
				_endEffectObject.SetRotation(rotation);
				_endEffectObject.SetScale(MyObject.WorldScale.X / targetObject.WorldScale.X, MyObject.WorldScale.Y / targetObject.WorldScale.Y);
				_endEffectObject.Activate();
				_endEffectObject.IsMovable = true;
				Vector2 vel = targetObject.GetTargetWorldPosition() - _endEffectObject.WorldPosition;
				// Drifts toward the target's aim point at 10 times the distance, clamped to 10 to
				// 100: a distance of 5 gives 50, and 20 or more gives 100.
				_endEffectObject.SetVelocity(Vector2.Normalize(vel) * Utils.Clamp(vel.Length() * 10, 10, 100));
			}

			_chainDelay = Utils.GetRandom(0.09f, 0.12f);
			_isBuilded = true;
		}

		protected void OnUpdate(float elapsedTime)
		{
			if (!_isBuilded)
			{
				_targetObject = null;
				if (MyObject.LinkedObjectList != null && MyObject.LinkedObjectList.Count > 0)
				{
					// Aims at the first linked object, the chain target. Non-main parts subtract
					// the parent's world rotation and add a small random jitter.
					if (MyObject.IsMainPart)
					{
						MyObject.SetRotation(MyObject.GetRotationToTarget(MyObject.LinkedObjectList[0]));
					}
					else
					{
						MyObject.SetRotation(MyObject.GetRotationToTarget(MyObject.LinkedObjectList[0]) - MyObject.ParentObject.WorldRotation + Utils.GetRandom(-0.02f, 0.02f));
					}
				}

				var rayCast = GetRayCastResult();

				_targetObject = rayCast.TargetObject;
				Vector2 startPos = MyObject.GetMainLayerPosition();
				Vector2 endPos = rayCast.CollisionPosition;

				// Clips the end point to the visible x range plus _widthHalf by sliding it along
				// the segment. Example: start (0,0), end (1000,500) and limit 800 give y = 500 -
				// 500*200/1000 = 400. The target is dropped because the hit lies off-screen.
				if (endPos.X > MyLevel.Camera.ViewBottomRightInWorld.X + _widthHalf)
				{
					float destX = MyLevel.Camera.ViewBottomRightInWorld.X + _widthHalf;
					endPos.Y = endPos.Y - (endPos.Y - startPos.Y) * (endPos.X - destX) / (endPos.X - startPos.X);
					endPos.X = destX;
					_targetObject = null;
				}
				else if (endPos.X < MyLevel.Camera.ViewTopLeftInWorld.X - _widthHalf)
				{
					float destX = MyLevel.Camera.ViewTopLeftInWorld.X - _widthHalf;
					endPos.Y = endPos.Y - (endPos.Y - startPos.Y) * (endPos.X - destX) / (endPos.X - startPos.X);
					endPos.X = destX;
					_targetObject = null;
				}

				Build(startPos, endPos, _targetObject);

				if (_targetObject != null)
				{
					if (MyObject.MyItem != null)
					{
						MyObject.MyItem.DoOnHitCollision(MyObject, _targetObject, rayCast.CollisionPosition, rayCast.CollisionNormal, MyObject.Damage);
					}

					// The item hook runs for every hit target, but damage applies only when
					// _damageClass allows the target's class.
					if (_damageClass == TargetClass.Undefined || (_targetObject.TargetClass & _damageClass) != 0)
					{
						_targetObject.Hit(MyObject.Damage, MyObject.DamageType, MyObject);
					}

					// The collision is passed on only to targets that survived the hit.
					if (!_targetObject.IsKilled && !_targetObject.IsDestroyed)
					{
						_targetObject.DoOnCollision(_endEffectObject, rayCast.CollisionPosition, rayCast.CollisionNormal);
					}
				}

				// A small shock of radius 60 at the end point, limited to the Man class.
				MyLevel.ShockHit(MyObject, endPos, 60, TargetClass.Man, MyObject.DamageType, MyObject.Damage, 100, null, false, false);
			}

			if (MyObject.Emitter != null)
			{
				if (MyObject.Emitter.StripLine != null)
				{
					// Each frame, the first particle snaps to the object's position, and the first
					// third of the strip follows with falloff. Example: 9 particles give lim 3, so
					// particles 1 and 2 move by diff/2 and diff/3.
					int count = MyObject.Emitter.StripLine.ParticleList.Count;
					if (count > 0)
					{
						Particle p0 = MyObject.Emitter.StripLine.ParticleList[0];
						Vector2 diff = MyObject.WorldPosition - p0.Position;
						p0.Position = MyObject.WorldPosition;
						int lim = MyObject.Emitter.StripLine.ParticleList.Count / 3;
						for (int i = 1; i < lim; i++)
						{
							MyObject.Emitter.StripLine.ParticleList[i].Position += diff / (i + 1);
						}
						Particle p = MyObject.Emitter.StripLine.ParticleList[count - 1];
						p.StartupColor = new Color(p.StartupColor, 0);
						if (_endEffectObject != null)
						{
							// The tail end follows the moving end effect the same way, and the
							// effect is turned to match the last segment.
							diff = _endEffectObject.GetMainLayerPosition() - p.Position;
							_endEffectObject.ResetPrecalculations();
							p.Position = _endEffectObject.GetMainLayerPosition();
							lim = MyObject.Emitter.StripLine.ParticleList.Count / 3;
							for (int i = 1; i < lim; i++)
							{
								MyObject.Emitter.StripLine.ParticleList[MyObject.Emitter.StripLine.ParticleList.Count - i - 1].Position += diff / (i + 1);
							}
							if (count > 1)
							{
								Particle p1 = MyObject.Emitter.StripLine.ParticleList[count - 2];
								float angle = Utils.GetRotationTo(p.WorldPosition, p1.WorldPosition, 0);
								_endEffectObject.SetRotation(angle);
							}
						}
					}
				}
			}

			// Only one chain attempt per object, made after the random delay.
			if (!_isChainCreated && MyObject.Timer >= _chainDelay && _maxChainCount > 0)
			{
				CreateChain();
			}

			if (_endEffectObject != null && _endEffectObject.IsDestroyed)
			{
				_endEffectObject = null;
			}
		}

		private void CreateChain()
		{
			// No chain without a target or end effect, or once the linked list is longer than
			// chain_count. Links grow along the chain, so this limits its length.
			if (_targetObject == null || _endEffectObject == null || (MyObject.LinkedObjectList != null && MyObject.LinkedObjectList.Count > _maxChainCount))
			{
				_isChainCreated = true;
				return;
			}

			// Excludes everything already linked, the current target, and its main part, so the
			// chain does not jump back.
			List<GameObject> excludedList = GameCore.Allocator.GetGameObjectList();
			if (MyObject.LinkedObjectList != null)
			{
				excludedList.AddRange(MyObject.LinkedObjectList);
			}
			excludedList.Add(_targetObject);
			if (!_targetObject.IsMainPart)
			{
				excludedList.Add(_targetObject.GetMainPart());
			}

			GameObject target = null;
			// Building and Other targets always search Man and Monster (plus the extra classes);
			// other targets do so only when the random roll is non-zero. The broad fallback search
			// is used only for targets that are neither Building nor Other.
			if ((_targetObject.TargetClass == TargetClass.Building || _targetObject.TargetClass == TargetClass.Other || Utils.GetRandom(3) != 0))
			{
				target = _endEffectObject.FindNearestTarget(TargetClass.Man | TargetClass.Monster | _extraTargetClass, 800, 100, excludedList, true);
			}

			if (target == null && _targetObject.TargetClass != TargetClass.Building && _targetObject.TargetClass != TargetClass.Other)
			{
				target = _endEffectObject.FindNearestTarget(TargetClass.Man | TargetClass.Monster | TargetClass.Guard | TargetClass.Building | TargetClass.Other | TargetClass.MissileEnemy, 800, 100, excludedList, true);
			}

			if (target != null)
			{
				GameObject parent = _endEffectObject.ParentObject;
				GameObject chainObject;
				// A main-part end effect spawns the chain on its layer; a child end effect spawns
				// it under the same parent, with the parallax-corrected position and relative
				// scale used in Build.
				if (_endEffectObject.IsMainPart)
				{
					chainObject = _endEffectObject.MyLayer.CreateObjectByPartData(MyObject.PartData, _endEffectObject.WorldPosition, MyObject.WorldScale, 0f, MyObject.ZOrder);
				}
				else
				{
					chainObject = _endEffectObject.ParentObject.CreateChildByPartData(MyObject.PartData, true);
					chainObject.SetPosition(parent.GetRelativePosition(_endEffectObject.WorldPosition - parent.MyCamera.Position * (Vector2.One - parent.MyLayer.ScrollFactor)));
					chainObject.SetScale(MyObject.WorldScale.X / parent.WorldScale.X, MyObject.WorldScale.Y / parent.WorldScale.Y);
					chainObject.Activate();
				}
				chainObject.MyItem = MyObject.MyItem;
				chainObject.Damage = MyObject.Damage;
				// The target is linked first, so it sits at index 0; OnUpdate aims at it and
				// GetRayCastResult does not exclude it.
				chainObject.AddLinkedObject(target);
				Utils.AddList(chainObject.LinkedObjectList, excludedList);
			}
			GameCore.Allocator.DeleteAliasingGameObjectList(excludedList);
			_isChainCreated = true;
		}

		protected RayCastResult GetRayCastResult()
		{
			// Excludes linked objects after index 0, and this object's main part, from the
			// raycasts.
			List<GameObject> excludedList = GameCore.Allocator.GetGameObjectList();
			if (MyObject.LinkedObjectList != null && MyObject.LinkedObjectList.Count > 1)
			{
				int count = MyObject.LinkedObjectList.Count;
				for (int i = 1; i < count; i++)
				{
					excludedList.Add(MyObject.LinkedObjectList[i]);
				}
			}
			excludedList.Add(MyObject.GetMainPart());

			// main part caster
			RayCastResult rayCastResult = MyObject.MyLevel.GetRayCastResult(MyObject.WorldPosition, MyObject.WorldRotation, _maxLength, _hitTo, excludedList);
			// Three parallel rays, from the centre and at plus and minus _widthHalf, are cast and
			// the shortest wins, so anything within the bolt's width stops it.
			float minLength = rayCastResult.Length;

			MyObject.ResetPrecalculations();

			// left part caster
			RayCastResult rayCastResultLeft = MyObject.MyLevel.GetRayCastResult(Utils.GetParallelPoint(MyObject.WorldPosition, MyObject.WorldRotation, _widthHalf), MyObject.WorldRotation, _maxLength, _hitTo, excludedList);
			float rayCastLeftLength = rayCastResultLeft.Length;
			if (rayCastLeftLength < minLength)
			{
				minLength = rayCastLeftLength;
				rayCastResult = rayCastResultLeft;
			}

			// right part caster
			RayCastResult rayCastResultRight = MyObject.MyLevel.GetRayCastResult(Utils.GetParallelPoint(MyObject.WorldPosition, MyObject.WorldRotation, -_widthHalf), MyObject.WorldRotation, _maxLength, _hitTo, excludedList);
			float rayCastRightLength = rayCastResultRight.Length;
			if (rayCastRightLength < minLength)
			{
				minLength = rayCastRightLength;
				rayCastResult = rayCastResultRight;
			}

			GameCore.Allocator.DeleteAliasingGameObjectList(excludedList);
			return rayCastResult;
		}
	}

}
