/*
 * Hero item scripts: a parameter modifier and several activatable devices. ItemModifyParameter
 * adjusts one named parameter for matching items, either by overwriting it or by adding to it; in
 * gem mode it applies only to the gun in the slot paired with its gem slot. The rotary cage,
 * flipper and drone radius devices set a target when activated and move a current value toward it
 * in Update, so the change shows gradually. The energy barrier and hull boost devices spend 100
 * mana and spawn child effect objects on the hero.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using System;

namespace SyreVel.Script
{
	#region Hero
	public class ItemModifyParameter : ItemBehaviorScript
	{
		private string _paramName;
		private float _percent;
		private float _increase;
		private float _set;
		private bool _isGem;

		public override void StartInSlot()
		{
			base.StartInSlot();
		}

		public override void RecalculateParams()
		{
			base.RecalculateParams();
			_paramName = ParamString("parameter");
			_percent = Param("percent") / 100f;
			_increase = Param("increase");
			// -9999 marks "no set value", so the additive path is used unless a "set" parameter is
			// given.
			_set = Param("set", -9999f);
			_isGem = ParamBool("gem");
		}

		/// <summary>
		/// Returns true only when this script changed the modifier for the requested parameter.
		/// </summary>
		public override bool UpdateParamModifier(ref ParamModifier modifier, string paramName, HeroItem item)
		{
			if (_isGem) 
			{
				if (item != null) 
				{
					// In gem mode the target must sit in the gun slot that matches this gem's
					// slot, for example gem_top with top_gun; with no item at all, nothing is
					// changed.
					if (!(
						(MyItem.MySlot.SlotType == HeroSlotEnum.gem_front && item.MySlot.SlotType == HeroSlotEnum.front_gun) || 
						(MyItem.MySlot.SlotType == HeroSlotEnum.gem_top && item.MySlot.SlotType == HeroSlotEnum.top_gun) || 
						(MyItem.MySlot.SlotType == HeroSlotEnum.gem_bottom && item.MySlot.SlotType == HeroSlotEnum.bottom_gun) || 
						(MyItem.MySlot.SlotType == HeroSlotEnum.gem_rear && item.MySlot.SlotType == HeroSlotEnum.rear_gun))) 
					{
						return false;
					}
				} else {
					return false;
				}
			}
			if (Utils.Equals(paramName, _paramName))
			{
				if (_set != -9999)
				{
					// A set value replaces the increase, clears any percentage and tells the
					// modifier to ignore the base value, so set 50 always yields 50.
					modifier.Increase = _set;
					modifier.Percentage = 0;
					modifier.IgnoreBaseValue = true;
				}
				else
				{
					// Additive scripts stack: percent 10 and increase 5 from two items each give
					// +0.2 percentage and +10 flat.
					modifier.Increase += _increase;
					modifier.Percentage += _percent;
				}
				return true;
			}
			return false;
		}
	}

	public class HeroDeviceRotaryCage : ItemBehaviorScript
	{
		private HeroSlot _topSlot;
		private HeroSlot _bottomSlot;

		private float _angleOffset;
		private float _targetAngleOffset;
		private float _rotationStep;
		private float _maxAngleOffset;

		public override void RegisterEvents()
		{
			MyItem.OnActivated += OnActivated;
		}

		public override void StartInSlot()
		{
			_topSlot = MyHero.GetSlot(HeroSlotEnum.top_gun);
			_bottomSlot = MyHero.GetSlot(HeroSlotEnum.bottom_gun);
			_rotationStep = Utils.DegToRad(45);
			// The maximum angle grows by 45° per level: level 0 allows 45°, level 2 allows 135°.
			_maxAngleOffset = (MyItem.Level + 1) * MathHelper.Pi / 4;

			// Clamps a target that a lower level can no longer reach.
			if(_targetAngleOffset >= _maxAngleOffset)
			{
				_targetAngleOffset = _maxAngleOffset;
			}
		}

		private void OnActivated()
		{
			MyHero.MyObject.PlaySound("device_rotary_cage", 100, false);

			// Each activation adds 45°. At level 1 (max 90°) the target goes 0 → 45° → 90°, and
			// the next step, 135°, exceeds the max and wraps back to 0.
			_targetAngleOffset += _rotationStep;

			if (_targetAngleOffset == _maxAngleOffset && _maxAngleOffset > 0) 
			{
				_targetAngleOffset = _maxAngleOffset;
				return;
			}
			if (_targetAngleOffset > _maxAngleOffset)
			{
				_targetAngleOffset = 0;
				_rotationStep = Utils.DegToRad(45);
				return;
			}
			if (_targetAngleOffset <= 0)
			{
				_targetAngleOffset = 0;
				_rotationStep = Utils.DegToRad(45);
			}
		}

		public override void Update(float elapsedTime)
		{
			// The angle moves toward the target at 3 rad/s, and at (Level+1)×3 rad/s when
			// returning to 0, so it closes faster than it opens.
			Utils.ChangeValueToTarget(ref _angleOffset, _targetAngleOffset, ((_targetAngleOffset==0)? (MyItem.Level + 1) * 3 : 3) * elapsedTime);
			// The top slot turns by the negative offset and the bottom by the positive one, so the
			// two guns spread symmetrically.
			_topSlot.Rotation = _topSlot.DefaultRotation - _angleOffset;
			_bottomSlot.Rotation = _bottomSlot.DefaultRotation + _angleOffset;
		}
	}

	public class HeroDeviceFlipper : ItemBehaviorScript
	{
		private int _flipDirection;
		private float _currRotation;
		private float _targetRotation;
		private float _flipEndTimer;

		public override void RegisterEvents()
		{
			MyItem.OnActivated += OnActivated;
			// Direction 0 means no flip is in progress, and Update does nothing while it holds.
			_flipDirection = 0;
		}

		private void OnActivated()
		{
			_currRotation = MyHero.MyObject.Rotation;
			// A short hold, scaled by the game time factor, that must run out after the target is
			// reached before the flip ends.
			_flipEndTimer = 0.05f * GameCore.TimeFactor;
			if(_flipDirection != 0)
			{
				// Activating mid-flip reverses it: -1 becomes 1 and aims back to 0 or -180°, and 1
				// becomes -1 and aims on to -180° or -360°.
				_flipDirection *= -1;
				if (_flipDirection < 1)
				{
					_targetRotation = _currRotation > Utils.DegToRad(-180) ? Utils.DegToRad(-180) : Utils.DegToRad(-360);
				}
				else
				{
					_targetRotation = _currRotation > Utils.DegToRad(-180) ? 0 : Utils.DegToRad(-180);
				}
			}
			else
			{
				// A fresh flip always turns another half turn in the negative direction from the
				// current rotation.
				if (_currRotation > Utils.DegToRad(-180))
				{
					_targetRotation = Utils.DegToRad(-180);
				}
				else
				{
					_targetRotation = Utils.DegToRad(-360);
				}
				_flipDirection = -1;
			}
		}

		public override void Update(float elapsedTime)
		{
			if(_flipDirection != 0)
			{
				// The && short-circuits, so the hold timer only counts down once the rotation (at
				// 7 rad/s) has reached its target.
				if(Utils.ChangeValueToTarget(ref _currRotation, _targetRotation, 7*elapsedTime) && 
					Utils.ChangeValueToTarget(ref _flipEndTimer, 0, elapsedTime))
				{
					_flipDirection = 0;
					// A rotation of -360° is reset to 0, which keeps the hero's angle from
					// drifting ever further negative.
					if(_currRotation <= Utils.DegToRad(-360))
					{
						_currRotation = 0;
					}
				}
				MyHero.MyObject.SetRotation(_currRotation);
			}
		}
	}

	public class HeroDeviceDroneRadius : ItemBehaviorScript
	{
		/// <summary>
		/// Static, so the mode is shared by every instance and carries over to any new drone radius
		/// item.
		/// </summary>
		static int _mode;
		private float _targetRadiusFactor;

		public override void StartInSlot()
		{
			// Reapplies the shared mode so the target factor matches it when the item starts.
			SetMode(_mode);
		}

		public override void RegisterEvents()
		{
			MyItem.OnActivated += OnActivated;
		}

		private void SetMode(int mode)
		{
			_mode = mode;
			// Modes 1 and 3 both give a factor of 1; mode 0 gives 1.5 and mode 2 gives 0.5.
			switch (_mode)
			{
				case 0:
					{
						_targetRadiusFactor = 1.5f;
						break;
					}
				case 1:
					{
						_targetRadiusFactor = 1f;
						break;
					}
				case 2:
					{
						_targetRadiusFactor = 0.5f;
						break;
					}
				case 3:
					{
						_targetRadiusFactor = 1;
						break;
					}
			}
		}

		private void OnActivated()
		{
			// DroneRadiusChangingItem acts as a lock: only a free hero or the item already driving
			// the change may switch modes.
			if(MyHero.DroneRadiusChangingItem == null || MyHero.DroneRadiusChangingItem == MyItem)
			{
				// Activation toggles between wide and narrow: modes 0 and 1 go to 2 (0.5), and
				// modes 2 and 3 go to 0 (1.5).
				switch (_mode)
				{
					case 0:
						{
							SetMode(2);
							break;
						}
					case 1:
						{
							SetMode(2);
							break;
						}
					case 2:
						{
							SetMode(0);
							break;
						}
					case 3:
						{
							SetMode(0);
							break;
						}
				}

				MyHero.DroneRadiusChangingItem = MyItem;
				MyObject.PlaySound("device_drone_radius", 100, false);
			}
		}

		public override void Update(float elapsedTime)
		{
			if (MyHero.DroneRadiusChangingItem == MyItem)
			{
				// The factor moves 3 units per second, so 1.5 → 0.5 takes about a third of a
				// second; the lock is released when the target is reached.
				if (Utils.ChangeValueToTarget(ref MyHero.DroneRadiusFactor, _targetRadiusFactor, 3 * elapsedTime))
				{
					MyHero.DroneRadiusChangingItem = null;
				}
			}
		}
	}

	public class HeroDeviceEnergyBarrier : ItemBehaviorScript
	{
		private GameObject _effectObject;
		private float _duration;
		private float _totalDPSFactor;

		public override void RecalculateParams()
		{
			base.RecalculateParams();
			_duration = Param("duration");
			_totalDPSFactor = Param("total_dps_percent", 100) / 100f;
		}

		public override void RegisterEvents()
		{
			MyItem.OnActivated += OnActivated;
		}

		private void OnActivated()
		{
			// Removes the previous barrier, so one activation never stacks on top of another.
			_effectObject?.Destroy();
			PartData partData = GameCore.GetPartData($"device_energy_barrier_{MyItem.Level}", true);
			_effectObject = MyHero.MyObject.CreateChildByPartData(partData, true);

			_effectObject.LifeTime = _duration;
			// Damage is fixed at activation from the hero's total DPS; the default
			// total_dps_percent of 100 uses the full DPS.
			_effectObject.Damage = MyHero.GetTotalDPS() * _totalDPSFactor;
			_effectObject.MyItem = MyItem;
			MyHero.UseMana(100);
		}
	}

	public class HeroDeviceHullBoost : ItemBehaviorScript
	{
		private PartData _effectData;
		private PartData _effectData2;
		private float _HPpercent;
		private float _duration;

		private bool _effectCreated;

		private float _timer;

		public override void Init()
		{
			base.Init();

			_effectData = GameCore.GetPartData("device_hull_boost", true);
			_effectData2 = GameCore.GetPartData("device_hull_boost_2", true);
		}

		public override void RecalculateParams()
		{
			base.RecalculateParams();

			_duration = Param("duration");
			// The default hp_percent of 100 heals the full MaxHP.
			_HPpercent = Param("hp_percent", 100f) / 100f;
		}

		public override void RegisterEvents()
		{
			MyItem.OnActivated += OnActivated;
			// Starts as true so Update does nothing before the first activation.
			_effectCreated = true;
		}

		private void OnActivated()
		{
			MyHero.AddHP(_HPpercent * MyHero.MyObject.MaxHP);
			MyHero.UseMana(100);

			// Effects left from an earlier activation are removed before new ones are created.
			MyHero.MyObject.GetChildByPartDataFlat(_effectData)?.Destroy();
			MyHero.MyObject.GetChildByPartDataFlat(_effectData2)?.Destroy();

			GameObject go = MyHero.MyObject.CreateChildByPartData(_effectData, false);

			_effectCreated = false;
			// The second effect appears 0.4 s later through Update, and only that one gets the
			// duration as its lifetime.
			_timer = 0.4f;
		}

		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);
			if (!_effectCreated)
				if (Utils.ChangeValueToTarget(ref _timer, 0, elapsedTime))
				{
					_effectCreated = true;
					GameObject go = MyHero.MyObject.CreateChildByPartData(_effectData2, false);
					go.LifeTime = _duration;
				}
		}
	}
	#endregion
}
