/*
 * During Init, copies the main part's damage onto this object, then marks itself done.
 */
namespace SyreVel.Script
{
	public class OnInitDamageFromMain : BehaviorScript
	{
		public override void RegisterEvents()
		{
		}

		public override void Init()
		{
			base.Init();
			MyObject.Damage = MyObject.GetMainPart().Damage;
			IsDone = true;
		}
	}
}
