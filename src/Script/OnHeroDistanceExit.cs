/*
 * Starts this behavior's exit once any hero comes within min_distance or reaches max_distance. It
 * stops listening for updates before exiting.
 */
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnHeroDistanceExit : ExitStateBehavior
	{
		float _minDistance;
		float _maxDistance;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
		}

		public override void Init()
		{
			base.Init();
			// The default of -1 means the near condition can never trigger.
			_minDistance = Param("min_distance", -1);
			_maxDistance = Param("max_distance", 9999999.0f);
		}

		void OnUpdate(float elepsedTime)
		{
			foreach(Hero hero in GameJnG.HeroList)
			{
				float dist = Utils.GetDistance(MyObject.WorldPosition, hero.MyObject.WorldPosition);
				if(dist <= _minDistance || dist >= _maxDistance)
				{
					// Unsubscribing first ensures StartExit runs only once.
					MyObject.OnUpdate -= OnUpdate;
					StartExit();
					break;
				}
			}
		}
	}
}
