/*
 * Abstract base that drives the object's SpeedKeyValue. RegisterEvents creates the key if it is
 * absent and listens for its end value. SetSpeedKey, called by subclasses, sets the start and
 * optionally the end speed, and reaching the end value starts the exit once. Init records which of
 * start_speed and end_speed were actually given, because their presence, not their value, decides
 * what SetSpeedKey changes.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public abstract class SpeedKeyValueBehavior : ExitStateBehavior
	{
		private float _startSpeed;
		private float _endSpeed;
		private float _duration;
		private bool _useStartSpeed;
		private bool _useEndSpeed;



		// ------------------------------------------------
		// RegisterEvents
		// ------------------------------------------------

		public override void RegisterEvents()
		{
			// Lets the end-value subscription be removed when the object unregisters its events.
			MyObject.OnUnregisterEvents += OnUnregisterEvents;

			// Reused when the object already has a key, so any other user of this key on the same
			// object works with the same instance.
			if (MyObject.SpeedKeyValue == null)
			{
				MyObject.SpeedKeyValue = new KeyFrameValue(MyObject);
			}
			MyObject.SpeedKeyValue.OnEndValueReached += OnSpeedReached;
		}

		private void OnUnregisterEvents()
		{
			MyObject.SpeedKeyValue.OnEndValueReached -= OnSpeedReached;
		}


		// ------------------------------------------------
		// Init
		// ------------------------------------------------

		public override void Init()
		{
			base.Init();

			// HasParam is used so that an explicit value of 0 still counts as given.
			if (HasParam("start_speed"))
			{
				_startSpeed = Param("start_speed", 0);
				_useStartSpeed = true;
			}
			else
			{
				_useStartSpeed = false;
			}

			if (HasParam("end_speed"))
			{
				_endSpeed = Param("end_speed", 0);
				// duration is divided by 1000 and defaults to 0. It is read only alongside
				// end_speed.
				_duration = Param("duration", 0) / 1000f;
				_useEndSpeed = true;
			}
			else
			{
				_useEndSpeed = false;
			}
		}


		// ------------------------------------------------
		// OnSpeedReached
		// ------------------------------------------------

		private void OnSpeedReached()
		{
			// The handler removes itself, so StartExit runs once per subscription.
			MyObject.SpeedKeyValue.OnEndValueReached -= OnSpeedReached;
			StartExit();
		}

		// --------------------------------
		// SetSpeedKey
		// --------------------------------

		protected void SetSpeedKey()
		{
			float startSpeed;

			// A moving object starts from its current speed; for example, velocity (3,4) gives 5.
			// Only a stopped object uses start_speed, or else the key's current value, or else 0.
			if (MyObject.Velocity == Vector2.Zero)
			{
				if (_useStartSpeed)
				{
					startSpeed = _startSpeed;
				}
				else
				{
					startSpeed = MyObject.SpeedKeyValue != null ? MyObject.SpeedKeyValue.CurrentValue : 0;
				}
			}
			else
			{
				startSpeed = MyObject.Velocity.Length();
			}

			// With end_speed, the key ramps in object time from startSpeed now to end_speed at now
			// plus duration. Without it, the key is restarted at the current time with the start
			// speed only when start_speed is given, and otherwise it is left untouched.
			if (_useEndSpeed)
			{
				MyObject.SpeedKeyValue.SetAll(TimeSourceEnum.ObjectTime, startSpeed, MyObject.Timer, _endSpeed, MyObject.Timer + _duration);
				MyObject.SpeedKeyValue.IsEndTimeOnPath = false;
			}
			else
			{
				if (_useStartSpeed)
				{
					MyObject.SpeedKeyValue.SetStartTimeToCurrentTime();
					MyObject.SpeedKeyValue.StartValue = startSpeed;
					MyObject.SpeedKeyValue.CurrentValue = startSpeed;
				}
			}
		}
	}
}
