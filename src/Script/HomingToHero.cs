/*
 * Supplies HomingToTarget with the nearest hero object, passing the "jet_pack_mode" parameter
 * (default 0) to the search.
 */
namespace SyreVel.Script
{
	using Microsoft.Xna.Framework;

	public class HomingToHero : HomingToTarget
	{

		int _jetPackMode;

		public override void Init()
		{
			base.Init();
			_jetPackMode = ParamInt("jet_pack_mode", 0);
		}

		protected override GameObject GetTargetObject()
		{
			return MyObject.FindNearestHeroObject(_jetPackMode);
		}
	}
}
