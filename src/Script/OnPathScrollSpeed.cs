namespace SyreVel.Script
{
	public class OnPathScrollSpeed : BehaviorScript
	{
		public static string[] PathEvents = new string[] { "speed", "change_speed" };
		private float _targetSpeed;
		private float _changeSpeed;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
		}

		private void OnUpdate( float elapsedTime )
		{
			// A negative change speed snaps the scroll to the target at once. Either way, the
			// handler unsubscribes after the target is reached, until a later speed event resubscribes it.
			if ( _changeSpeed < 0 || Utils.ChangeValueToTarget( ref MyObject.MyLayer.MyLevel.ScrollSpeed.X, _targetSpeed, _changeSpeed * elapsedTime ) )
			{
				MyObject.MyLayer.MyLevel.ScrollSpeed.X = _targetSpeed;
				MyObject.OnUpdate -= OnUpdate;
			}
		}

		public override void DoEvent( BehaviorEvent behEvent, BehaviorTimeLine sourceTimeLine )
		{
			if ( Utils.Equals( behEvent.Name, "speed" ) )
			{
				// Event values are integers, so the speeds are whole numbers.
				_targetSpeed = behEvent.ValueInt;
				MyObject.OnUpdate -= OnUpdate;
				MyObject.OnUpdate += OnUpdate;
			}
			else if ( Utils.Equals( behEvent.Name, "change_speed" ) )
			{
				_changeSpeed = behEvent.ValueInt;
			}
		}
	}
}
