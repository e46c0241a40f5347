/*
 * While alive, keeps level Quake at 8 and raises the owning hero's DamageFactorDoubleDragon to at
 * least this object's Damage. On destroy it resets the factor to 1 and spawns the end effect on
 * the hero.
 */
using SyreVel.JnG;

namespace SyreVel.Script 
{
	public class BonusDoubleDragon : BehaviorScript
	{
		#region Fields

		private Hero _myHero;
		private PartData _effectEndData;

		#endregion

		#region Init

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			MyObject.OnDestroy += OnDestroy;
            MyObject.GetMainPart().DestroySameChildren(MyObject);
        }

		public override void Init()
		{
			base.Init();
			_myHero = MyObject.GetMainPart().MyHero;
			_effectEndData = GameCore.GetPartData("hero_double_dragon_end");
		}

		#endregion

		#region Events

		private void OnUpdate(float elapsedTime)
	    {
	        // Only raises the factor, so a higher existing value is kept.
	        if (_myHero != null && _myHero.DamageFactorDoubleDragon < MyObject.Damage)
	        {
	            _myHero.DamageFactorDoubleDragon = MyObject.Damage;
	        }
            MyLevel.Quake = 8;
        }

	    private void OnDestroy()
	    {
	        if (_myHero != null)
	        {
	            _myHero.DamageFactorDoubleDragon = 1.0f;
			    _myHero.MyObject.CreateChildByPartData(_effectEndData, false);
	        }

		}

		#endregion

	}
}
