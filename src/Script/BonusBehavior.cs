/*
 * Base for pickups: when an object with a hero collides, the subclass's ApplyBonus runs for that
 * hero. With "counted" set, Init registers the bonus as available and each such collision
 * registers it as achieved. Subclasses read _bonusValue and _textMode.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script 
{
	public abstract class BonusBehavior : BehaviorScript
	{
		#region Fields

		protected float _bonusValue;
		protected int _textMode;
		protected bool _isCounted;

		#endregion

		#region Init

		public override void RegisterEvents()
		{
			MyObject.OnCollision += OnCollision;
		}

		public override void Init()
		{
			base.Init();
			_bonusValue = Param("bonus_value", 0);
			_textMode = ParamInt("text_mode", 0);
			_isCounted = ParamBool("counted", false);
			if (_isCounted)
			{
				GameJnG.AchievementManager.RaiseLevelAvailableCount(AchievementCountTypeEnum.BonusCount);
			}
		}

		#endregion

		#region Events

		protected void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
			if (collisionObject.MyHero != null)
			{
				ApplyBonus(collisionObject.MyHero);
				if (_isCounted)
				{
					GameJnG.AchievementManager.RaiseLevelAchievedCount(AchievementCountTypeEnum.BonusCount);
				}
			}
		}

		protected abstract void ApplyBonus(Hero hero);

		#endregion
	}
}
