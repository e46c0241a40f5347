/*
 * Drives the object's path speed and angle through keyframe values filled from "Speed" and "Angle"
 * timeline events. They are set up when a path exists and set up again on a path or timeline
 * change. Each value moves to its next event when its end is reached on object time. Two sentinel
 * angles stand for the path direction and the current rotation. If no angle event exists, the
 * angle keyframe is dropped.
 */
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class PathRider : BehaviorScript
	{
		public static string[] PathEvents = new string[] { "Speed", "Angle" };
		/// <summary>
		/// These statics must stay below PathEvents, because static initializers run in textual
		/// order and would otherwise read null.
		/// </summary>
		private static string _SPEED_EVENT_NAME = PathEvents[0];
		private static string _ANGLE_EVENT_NAME = PathEvents[1];
		/// <summary>
		/// An event angle equal to this is replaced by the path direction at the relevant path
		/// time.
		/// </summary>
		private const int USE_PATH_ANGLE = -999;
		/// <summary>
		/// An event angle equal to this is replaced by the object's current rotation.
		/// </summary>
		private const int USE_CURRENT_ANGLE = -998;
		private bool _isStartedUp;

		public override void RegisterEvents()
		{
			MyObject.OnUnregisterEvents += OnUnregisterEvents;
			MyObject.OnTimeLineChanged += OnTimeLineChanged;
			MyObject.OnPathChanged += OnChangePath;
			// If there is no path yet, setup waits for OnChangePath.
			if ( !_isStartedUp && MyObject.MyPath != null )
			{
				Startup();
			}
		}

		/// <summary>
		/// The keyframe values live on MyObject, so their end handlers are detached here.
		/// </summary>
		private void OnUnregisterEvents()
		{
			if ( MyObject.SpeedKeyValue != null )
			{
				MyObject.SpeedKeyValue.OnEndValueReached -= OnSpeedReached;
			}

			if ( MyObject.AngleKeyValue != null )
			{
				MyObject.AngleKeyValue.OnEndValueReached -= OnAngleReached;
			}
		}

		public override void Init()
		{
			base.Init();
		}

		private void OnUpdate( float elapsedTime )
		{
			if ( !_isStartedUp )
			{
				Startup();
				MyObject.OnUpdate -= OnUpdate;
			}

			// Свойство StartValue массива KeyValues трогать в этой функции нельзя
			// !!!! Может наступить рекурсия !!!!
		}

		/// <summary>
		/// Setup runs again on every path change, even after the first setup.
		/// </summary>
		private void OnChangePath()
		{
			Startup();
			_isStartedUp = true;
		}

		private void Startup()
		{
			if ( MyObject.SpeedKeyValue == null )
			{
				MyObject.SpeedKeyValue = new KeyFrameValue( MyObject );
			}

			// The speed starts from the object's current path speed before the next Speed event is
			// looked up.
			MyObject.SpeedKeyValue.CurrentValue = MyObject.PathSpeed;
			MyObject.SpeedKeyValue.SetupByNextEvent( _SPEED_EVENT_NAME );

			if ( !MyObject.SpeedKeyValue.NextValueFounded )
			{
				// With no later Speed event, the end value equals the start value, so the speed
				// holds steady.
				MyObject.SpeedKeyValue.EndValue = MyObject.SpeedKeyValue.StartValue;
			}

			HackPathZeroSpeed();
			// Removing before adding keeps repeated Startup calls from stacking handlers.
			MyObject.SpeedKeyValue.OnEndValueReached -= OnSpeedReached;
			MyObject.SpeedKeyValue.OnEndValueReached += OnSpeedReached;

			if ( MyObject.AngleKeyValue == null )
			{
				MyObject.AngleKeyValue = new KeyFrameValue( MyObject );
			}

			// The angle is seeded in degrees from the rotation plus the part's PathFront.
			MyObject.AngleKeyValue.CurrentValue = Utils.RadToDeg( MyObject.Rotation + MyObject.PartData.PathFront );
			MyObject.AngleKeyValue.SetupByNextEvent( _ANGLE_EVENT_NAME );
			// Outside the editor, an Angle event at time 0 overrides the seeded angle and becomes
			// the start value.
			BehaviorEvent behEvent = MyObject.GetPathEventForTime( 0, _ANGLE_EVENT_NAME );
			if ( !GameCore.IsEditorEnabled )
			{
				if ( behEvent != null )
				{
					MyObject.AngleKeyValue.CurrentValue = behEvent.ValueInt;
				}

				MyObject.AngleKeyValue.StartValue = MyObject.AngleKeyValue.CurrentValue;
			}

			if ( behEvent != null || MyObject.AngleKeyValue.NextValueFounded )
			{
				MyObject.PathFollowMode = MyObject.PartData.PathFollowMode;
				HackPathAngle();
				MyObject.AngleKeyValue.OnEndValueReached -= OnAngleReached;
				MyObject.AngleKeyValue.OnEndValueReached += OnAngleReached;
			}
			else
			{
				// With no angle event at time 0 or later, the angle keyframe is cleared, so
				// DoEvent and OnTimeLineChanged skip angle handling.
				MyObject.AngleKeyValue = null;
			}

			_isStartedUp = true;
		}

		private void OnSpeedReached()
		{
			// Only object-time values chain to their next event here.
			if ( MyObject.SpeedKeyValue.TimeSource == TimeSourceEnum.ObjectTime )
			{
				MyObject.SpeedKeyValue.SetupByNextEvent( _SPEED_EVENT_NAME );
				HackPathZeroSpeed();
			}
		}

		private void OnAngleReached()
		{
			if ( MyObject.AngleKeyValue.TimeSource == TimeSourceEnum.ObjectTime )
			{
				MyObject.AngleKeyValue.SetupByNextEvent( _ANGLE_EVENT_NAME );
				HackPathAngle();
			}
		}

		/// <summary>
		/// Applies only to path-time speeds. Example: start 0 and end 100 become start 20, start 50
		/// and end 0 become end 20, and 0 to 0 is left unchanged.
		/// </summary>
		private void HackPathZeroSpeed()
		{
			//Если текущая скорость = 0, то попробуем заменить ее на доступную.
			if ( MyObject.SpeedKeyValue != null && MyObject.SpeedKeyValue.TimeSource == TimeSourceEnum.PathTime )
			{
				float start = MyObject.SpeedKeyValue.StartValue;
				if ( MyObject.SpeedKeyValue.StartValue == 0 && MyObject.SpeedKeyValue.EndValue != 0 )
				{
					start = 20;
				}

				if ( MyObject.SpeedKeyValue.EndValue == 0 && MyObject.SpeedKeyValue.StartValue != 0 )
				{
					MyObject.SpeedKeyValue.EndValue = 20;
				}

				MyObject.SpeedKeyValue.StartValue = start;
			}
		}

		/// <summary>
		/// Replaces sentinel angles with real ones and picks the follow mode. NoMove is left
		/// untouched.
		/// </summary>
		private void HackPathAngle()
		{
			if ( MyObject.PathFollowMode == PathFollowModeEnum.NoMove )
			{
				return;
			}

			//Проверка на режим следования за путем
			if ( MyObject.AngleKeyValue.StartValue == USE_PATH_ANGLE )
			{
				MyObject.PathFollowMode = PathFollowModeEnum.Follow;
				MyObject.AngleKeyValue.StartValue = Utils.RadToDeg( MyObject.MyPath.GetDirection( MyObject.PathTime ) );
				MyObject.AngleKeyValue.CurrentValue = MyObject.AngleKeyValue.StartValue;
			}
			else if ( MyObject.AngleKeyValue.StartValue == USE_CURRENT_ANGLE )
			{
				MyObject.PathFollowMode = PathFollowModeEnum.FreeRotation;
				MyObject.AngleKeyValue.StartValue = Utils.RadToDeg( MyObject.Rotation );
				MyObject.AngleKeyValue.CurrentValue = MyObject.AngleKeyValue.StartValue;
			}
			else if ( !GameCore.IsEditorEnabled )
			{
				// Outside the editor, a numeric end angle also forces FreeRotation. For example, a
				// start of -999 with an end of 45 ends in FreeRotation, not Follow.
				MyObject.PathFollowMode = PathFollowModeEnum.FreeRotation;
			}

			//Проверка конечного угла в событии
			if ( MyObject.AngleKeyValue.EndValue == USE_PATH_ANGLE )
			{
				// The end angle uses the path direction at the keyframe's end time when that time
				// lies on the path, otherwise at the current path time.
				if ( MyObject.AngleKeyValue.IsEndTimeOnPath )
				{
					MyObject.AngleKeyValue.EndValue = Utils.RadToDeg( MyObject.MyPath.GetDirection( MyObject.AngleKeyValue.EndTime ) );
				}
				else
				{
					MyObject.AngleKeyValue.EndValue = Utils.RadToDeg(
						MyObject.MyPath.GetDirection( MyObject.PathTime ) );
				}
			}
			else if ( MyObject.AngleKeyValue.EndValue == USE_CURRENT_ANGLE )
			{
				MyObject.AngleKeyValue.EndValue = Utils.RadToDeg( MyObject.Rotation );
			}
			else if ( !GameCore.IsEditorEnabled )
			{
				MyObject.PathFollowMode = PathFollowModeEnum.FreeRotation;
			}
		}

		/// <summary>
		/// A new timeline has different events, so both values look up their next event again.
		/// </summary>
		private void OnTimeLineChanged()
		{
			if ( MyObject.CurrentTimeLine != null )
			{
				if ( MyObject.SpeedKeyValue != null )
				{
					MyObject.SpeedKeyValue.SetupByNextEvent( _SPEED_EVENT_NAME );
				}

				if ( MyObject.AngleKeyValue != null )
				{
					MyObject.AngleKeyValue.SetupByNextEvent( _ANGLE_EVENT_NAME );
				}
			}
		}

		/// <summary>
		/// Each event first sets its keyframe, then gets the same zero-speed or sentinel-angle
		/// adjustment as in Startup.
		/// </summary>
		public override void DoEvent( BehaviorEvent pathEvent, BehaviorTimeLine sourceTimeLine )
		{
			if ( MyObject.SpeedKeyValue != null && Utils.Equals( pathEvent.Name, _SPEED_EVENT_NAME ) )
			{
				MyObject.SpeedKeyValue.SetupByEvent( pathEvent );
				HackPathZeroSpeed();
			}

			if ( MyObject.AngleKeyValue != null && Utils.Equals( pathEvent.Name, _ANGLE_EVENT_NAME ) )
			{
				MyObject.AngleKeyValue.SetupByEvent( pathEvent );
				HackPathAngle();
			}
		}
	}
}
