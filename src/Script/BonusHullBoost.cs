/*
 * Holds the owning hero's HullBoostHPFactor at 0.5 on every update and restores it to 1.0 on
 * destroy. Nothing happens when the main part has no hero.
 */
using SyreVel.JnG;

namespace SyreVel.Script 
{
	public class BonusHullBoost : BehaviorScript
	{

		#region Fields

		private Hero _myHero;

		#endregion

		#region Init

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			MyObject.OnDestroy += OnDestroy;
		}

		public override void Init()
		{
			base.Init();
			_myHero = MyObject.GetMainPart().MyHero;
		}

		#endregion

		#region Events

		private void OnUpdate(float elapsedTime)
	    {
	        if (_myHero != null)
	        {
				_myHero.HullBoostHPFactor = 0.5f;
	        }

	    }

	    private void OnDestroy()
	    {
	        if (_myHero != null)
	        {
				_myHero.HullBoostHPFactor = 1.0f;
	        }
	    }

		#endregion

	}
}
