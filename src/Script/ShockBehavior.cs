/*
 * Base for area-damage behaviors. Init reads damage type, target classes, damage, force and radius
 * from parameters. Shock passes these to the level's ShockHit around a given point. It then rolls
 * an acid effect for each object returned.
 */
namespace SyreVel.Script
{
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using SyreVel.JnG;

	public abstract class ShockBehavior : BehaviorScript
	{
		protected DamageTypeEnum _damageType;
		protected float _radius;
		/// <summary>
		/// This default set is replaced entirely when target_class is given.
		/// </summary>
		protected TargetClass _targetClass = TargetClass.Man | TargetClass.Destructible | TargetClass.Group |
				TargetClass.Non_Pickable | TargetClass.Undefined | TargetClass.Selectable;
		protected float _damage;
		protected bool _useDamageFactor;
		protected float _chanceToAcid;
		protected float _chanceToBurn;
		protected float _physForce;

		public override void Init()
		{
			base.Init();
			_damageType = DataUtils.GetDamageTypeByString(ParamString("damage_type", "explosion"));
			string[] s = ParamStringArray("target_class");
			if (s != null)
				_targetClass = DataUtils.GetTargetClassByStringArray(s);
			// A negative damage is a percentage of the object's own damage; the default -100 uses
			// it in full.
			_damage = Param("damage", -100);
			_useDamageFactor = ParamBool("use_damage_factor", true);
			_physForce = Param("phys_force", 0);
			_chanceToAcid = Param("chance_to_acid", 0);
			_chanceToBurn = Param("chance_to_burn", 0);
			_radius = Param("radius", 200);
		}

		public float GetShockDamage()
		{
			// Example: object damage 40 with damage -50 gives 20, while damage 30 gives 30; unless
			// use_damage_factor is false, the global damage factor then scales it.
			float d = _damage < 0 ? MyObject.Damage * _damage / -100f : _damage;
			if (_useDamageFactor)
				d *= FactorManager.DamageFactor;
			return d;
		}

		public void Shock(Vector2 epicentrumPos, List<GameObject> ignoreList = null)
		{
			List<GameObject> goList = MyLevel.ShockHit(MyObject, epicentrumPos, _radius, _targetClass, _damageType,
				GetShockDamage(), _physForce, ignoreList, false, true);
			if (goList != null)
			{
				if (_chanceToAcid > 0 || _chanceToBurn > 0)
				{
					foreach (GameObject go in goList)
					{
						// chance_to_acid is a percentage rolled once per hit object.
						if (_chanceToAcid > Utils.GetRandom(0, 99, false))
						{
							// Acid is credited to the object's hero, else the hero of the object
							// that last hit it, else the first hero.
							FxEffect.StartAcid(go, (MyObject.MyHero ?? MyObject.LastHittingObject?.MyHero ?? GameJnG.HeroList[0]));
						}
					}
				}
			}
			// The hit list is handed back to the allocator after use.
			GameCore.Allocator.DeleteAliasingGameObjectList(goList);
		}
	}
}
