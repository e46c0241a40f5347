/*
 * Kills the object once its timer reaches the exit time, unsubscribing from updates and marking
 * the script done first.
 */
namespace SyreVel.Script
{
	public class OnLifeTimeKill : OnLifeTimeBehavior
	{
		public override void RegisterEvents()
		{
			base.RegisterEvents();
			MyObject.OnUpdate += OnUpdate;
		}

		public override void Init()
		{
			base.Init();
			if ( HasParam( "time" ) )
			{
				_exitTimeRange = ParamRange( "time", 1000f ) / 1000f;
			}
			else
			{
				// Without a "time" parameter the range is LifeTime minus 0.033, because the
				// division binds before the subtraction.
				_exitTimeRange = new FloatRange( MyObject.LifeTime - 33 / 1000f );
			}
		}

		private void OnUpdate( float elapsedTime )
		{
			if ( MyObject.Timer >= _exitTime )
			{
				MyObject.OnUpdate -= OnUpdate;
				IsDone = true;
				MyObject.Kill();
			}
		}
	}
}
