/*
 * Item behavior scripts that copy an item's configured parameters onto the hero or onto a weapon's
 * gem behavior. ItemBehaviorShockBase loads its shock settings in RecalculateParams, and a
 * subclass uses them when it calls Shock. HeroWeaponFactor and HeroFactor turn percent parameters
 * into fractions: they multiply factors and add flat bonuses. After the item finishes starting in
 * its slot, HeroFactor also derives burn and acid DPS from the paired weapon's DPS. HeroFeature
 * can only switch hero flags on, and ItemOnHeroHitActivate activates its item whenever the hero
 * begins taking a hit.
 */
using System.Collections.Generic;
using SyreVel.JnG;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	/// <summary>
	/// Shock uses the fields exactly as RecalculateParams last set them, so it must run after that
	/// method or every value stays zero.
	/// </summary>
	public abstract class ItemBehaviorShockBase : ItemBehaviorScript
	{
		private float _radius;
		private long _damage;
		private float _physForce;
        private DamageTypeEnum _damageType;
		private TargetClass _targetClass = TargetClass.Enemy | TargetClass.LayLazar | TargetClass.Bonus_to_Bonus;

		public override void RecalculateParams()
		{
			base.RecalculateParams();
			_radius = Param("radius", 100);
			// Without a script "damage" parameter, the item's own "damage" value is used, then 0;
			// the cast to long drops any fraction.
			_damage = (long)Param("damage", MyItem.GetParam("damage", 0));
			_physForce = Param("phys_force", 500);
            _damageType = DataUtils.GetDamageTypeByString(ParamString("damage_type", "explosion"));
		}

		public void Shock(Vector2 epicentrumPos, List<GameObject> ignoreList)
		{
			MyLevel.ShockHit(MyObject, epicentrumPos, _radius, _targetClass, _damageType, _damage, _physForce, ignoreList, false, false);
		}
	}

	public class HeroWeaponFactor : ItemBehaviorScript
	{
		public override void ApplyToItem(HeroItem item)
		{
			base.ApplyToItem(item);
			if (item.GetBehaviorByType(typeof(GemableItemBehavior)) is GemableItemBehavior behavior)
			{
				// Percent factors multiply, so two items with damage_factor 20 give 1.2 × 1.2 =
				// 1.44, not 1.4; a missing parameter gives a factor of 1.
				behavior.DamageFactor *= 1f + Param("damage_factor") / 100;
				behavior.FireRateFactor *= 1f + Param("fire_rate_factor") / 100;
				behavior.LifeTimeFactor *= 1f + Param("life_time_factor") / 100;
				behavior.HeatFactor *= 1f + Param("heat_factor") / 100;
				// The angle spread adds up across items and is stored in radians.
				behavior.StreamAngleRandom += Utils.DegToRad(Param("stream_angle_random"));

				behavior.DynamoCount += ParamInt("dynamo_count");
				// Plain assignment, not addition: the last item applied that has the parameter
				// sets the value.
				if (HasParam("dynamo_damage_from_total_dps"))
					behavior.DynamoDamageFromTotalDPS = Param("dynamo_damage_from_total_dps") / 100;
				// These bonuses add rather than multiply: criterion_factor 15 adds 0.15.
				behavior.BonusCriterionFactor += Param("criterion_factor") / 100;
				behavior.BonusAnglerManglerFactor += Param("angler_mangler_factor") / 100;
				// Chance bonuses are added as whole numbers, with no conversion.
				behavior.BonusChanceToBurn += ParamInt("chance_to_burn");
				behavior.BonusChanceToAcid += ParamInt("chance_to_acid");
				behavior.BonusChanceToLightning += ParamInt("chance_to_lightning");
				behavior.BonusChanceToWave += ParamInt("chance_to_wave");
			}
		}
	}

	public class HeroFactor : ItemBehaviorScript
	{
		public override void StartInSlot()
		{
			base.StartInSlot();
			// Each hero factor compounds the same way as the weapon factors: hp_factor 10 on two
			// items gives 1.1 × 1.1 = 1.21.
			MyHero.ShipMaxHPFactor *= 1f + Param("hp_factor") / 100f;
			MyHero.CoolingFactor *= 1f + Param("cooling_factor") / 100f;
			MyHero.HeatFactor *= 1f + Param("heat_factor") / 100f;
			MyHero.CollisionDamageFactor *= 1f + Param("collision_damage_factor") / 100f;

			if (HasParam("heat_to_damage_factor"))
			{
				MyHero.HeatToDamageFactor += Param("heat_to_damage_factor") / 100f;
			}
			if(HasParam("shell_grenadier_factor"))
			{
				// This value and the supercharged bomb values are assigned, not added, so the last
				// item to start with the parameter decides them.
				MyHero.ShellGrenadierFactor = Param("shell_grenadier_factor") / 100f;
			}
			if (HasParam("supercharged_bomb_probability"))
			{
				MyHero.SuperchargedBombProbability = ParamInt("supercharged_bomb_probability");
			}
			if (HasParam("supercharged_bomb_total_dps"))
			{
				MyHero.SuperchargedBombTotalDPSFactor = Param("supercharged_bomb_total_dps") / 100f;
			}
		}
		public override void RegisterEvents()
		{
			base.RegisterEvents();
			// DPS from the weapon is read in the slot-end handler rather than in StartInSlot.
			MyItem.OnStartInSlotEnd += OnStartInSlotEnd;
		}

		private void OnStartInSlotEnd()
		{
			HeroItem weaponItemForGem = MyItem.GetWeaponItemForGem();
			if (weaponItemForGem != null)
			{
				// Falls back from "dps" to "collision_dps", and then to 0 when neither exists.
				if (!weaponItemForGem.TryGetBaseParamSummary("dps", out _, out float weaponDPS) &&
					!weaponItemForGem.TryGetBaseParamSummary("collision_dps", out _, out weaponDPS))
				{
					weaponDPS = 0f;
				}

				// burn_dps_from_weapon_dps 25 with a weapon DPS of 400 adds 0.25 × 400 = 100 burn
				// DPS.
				MyHero.BurnDPS += Param("burn_dps_from_weapon_dps") / 100f * weaponDPS;
				MyHero.AcidDPS += Param("acid_dps_from_weapon_dps") / 100f * weaponDPS;
			}
		}
	}

	public class HeroFeature : ItemBehaviorScript
	{
		public override void StartInSlot()
		{
			base.StartInSlot();
			// Each flag is only ever set to true here; a false or missing parameter leaves the
			// current hero value unchanged.
			if (ParamBool("device_connector", false))
			{
				MyHero.IsConnectedDevicesEnabled = true;
			}

			if (ParamBool("demolisher", false))
			{
				MyHero.IsDemolisherEnabled = true;
			}

			if (ParamBool("el_diablo", false))
			{
				MyHero.IsElDiabloEnabled = true;
			}

			if (ParamBool("main_gem", false))
				MyHero.IsMainGemEnabled = true;

			if (ParamBool("bomb_duplicator", false))
				MyHero.IsBombDuplicatorEnabled = true;

			if (ParamBool("quazitron", false))
				MyHero.IsQuazitronEnabled = true;

			if (ParamBool("carnage_tv", false))
				MyHero.IsCarnageTVEnabled = true;

			if (ParamBool("zeldor_panzer", false))
				MyHero.IsZeldorPanzerEnabled = true;

            if (ParamBool("set_enabler", false))
				MyHero.IsSetEnablerEnabled = true;
		}
	}

	public class ItemOnHeroHitActivate : ItemBehaviorCreateBase
	{
		public override void RegisterEvents()
		{
			MyHero.OnHitBegin += OnHitBegin;
		}

		/// <summary>
		/// Damage is received by reference but left as is; the hit only triggers activation.
		/// </summary>
		private void OnHitBegin(ref float damage, DamageTypeEnum damageType, GameObject hittingObject)
		{
			MyItem.Activate();
		}
	}

}
