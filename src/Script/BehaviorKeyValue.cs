/*
 * Tracks one named value that changes linearly between events on an object's timeline or path.
 * OnEvent takes a matching event as the start. UpdateByNextEvent then looks up the next event of
 * the same name as the target, first on a timeline and then on the path. TryGetValueAtTime
 * interpolates between start and target by timeline or path time. InitTargetValueByObject seeds
 * the target from time 0 before any event arrives.
 */
using System;

namespace SyreVel.Script 
{
	public struct BehaviorEventType
	{
		public string Name;
		public BehaviorEventTypeEnum Type;

		public BehaviorEventType(string name, BehaviorEventTypeEnum type)
		{
			Type = type;
			Name = name;
		}
	}

	public class BehaviorKeyValue
	{

		#region Fields

		public bool IsEvaluated;
		/// <summary>
		/// Chooses the clock: timeline time when the target came from a timeline, path time
		/// otherwise.
		/// </summary>
		public bool IsTargetOnTimeLine;
		public bool IsTargetValueFounded;

		public string EventName;
		public float StartValue;
		public float StartTime;
		public float TargetValue;
		public float TargetTime;

		#endregion

		#region Constructors

		public BehaviorKeyValue(string eventName)
		{
			EventName = eventName;
		}

		#endregion

		#region Methods

		/// <summary>
		/// StartValue is left as it is; when no event is found, the target falls back to it and
		/// interpolation is off.
		/// </summary>
		public void InitTargetValueByObject(GameObject go)
		{
			BehaviorEvent nextEvent = null;
			var tl = go.GetMainPart().CurrentTimeLine;
			if (tl != null)
			{
				nextEvent = tl.GetNextEvent(0, EventName, go);
			}
			if (nextEvent == null)
			{
				nextEvent = go.GetNextPathEvent(0, EventName);
				IsTargetOnTimeLine = false;
			}
			else
			{
				IsTargetOnTimeLine = true;
			}
			if (nextEvent != null)
			{
				TargetValue = nextEvent.ValueInt;
				TargetTime = nextEvent.EventNode.Time;
				IsTargetValueFounded = true;
			}
			else
			{
				TargetValue = StartValue;
				IsTargetValueFounded = false;
			}
		}

		public void UpdateByNextEvent(BehaviorEvent currEvent, BehaviorTimeLine sourceTimeLine)
		{
			BehaviorEvent nextEvent = null;
			if (sourceTimeLine != null)
			{
				nextEvent = sourceTimeLine.GetNextEvent(currEvent.Time, EventName, currEvent.MyObject);
				if (nextEvent == null)
				{
					// When the timeline has no next event, the path takes over, and the start is
					// moved to the current path time and resampled there.
					nextEvent = currEvent.MyObject.GetNextPathEvent(currEvent.MyObject.PathTime, EventName);
					IsTargetOnTimeLine = false;
					if (nextEvent != null)
					{
						StartTime = currEvent.MyObject.PathTime;
						TryGetValueAtTime(currEvent.MyObject, ref StartValue);
					}
				}
				else
				{
					IsTargetOnTimeLine = true;
				}
			}
			else
			{
				var tl = currEvent.MyObject.GetMainPart().CurrentTimeLine;
				if (tl != null)
				{
					nextEvent = tl.GetNextEvent(currEvent.MyObject.GetMainPart().TimeLineTime, EventName, currEvent.MyObject);
				}
				if (nextEvent == null)
				{
					nextEvent = currEvent.MyObject.GetNextPathEvent(currEvent.Time, EventName);
					IsTargetOnTimeLine = false;
				}
				else
				{
					IsTargetOnTimeLine = true;
					StartTime = currEvent.MyObject.TimeLineTime;
					TryGetValueAtTime(currEvent.MyObject, ref StartValue);
				}
			}
			if (nextEvent != null)
			{
				TargetValue = nextEvent.ValueInt;
				TargetTime = nextEvent.EventNode.Time;
				IsTargetValueFounded = true;
			}
			else
			{
				TargetValue = StartValue;
				IsTargetValueFounded = false;
			}
		}

		public bool OnEvent(BehaviorEvent behaviorEvent, BehaviorTimeLine sourceTimeLine)
		{
			if (Utils.Equals(behaviorEvent.Name, EventName))
			{
				// A path event is ignored, with an error counted on its node, when the current
				// target lies on a timeline and the object runs a timeline other than the event's
				// own.
				if (sourceTimeLine == null && 
					behaviorEvent.MyObject.CurrentTimeLine != null && IsTargetOnTimeLine && 
					behaviorEvent.MyObject.CurrentTimeLine != behaviorEvent.EventNode.TimeLine)
				{
					if (Options.DebugPath)
					{
						GameCore.LogErr("Path event '{0}' on time {1} is ignored due same next time event is present", behaviorEvent.Name, Utils.FormatFloat2(behaviorEvent.Time));
					}
					behaviorEvent.EventNode.ErrorCount++;
					return false;
				}

				StartTime = behaviorEvent.Time;
				StartValue = behaviorEvent.ValueInt;
				TargetTime = behaviorEvent.Time;
				UpdateByNextEvent(behaviorEvent, sourceTimeLine);
				IsEvaluated = true;
				return true;

			}
			return false;
		}

		public bool TryGetValueAtTime(GameObject go, ref float result)
		{
			if (!IsTargetValueFounded)
			{
				return false;
			}
			var currentTime = IsTargetOnTimeLine ? go.TimeLineTime : go.PathTime;
			// Past the target time, or when start equals target, the target is returned. A start
			// of 10 at time 2 and a target of 30 at time 6 give 15 at time 3; before StartTime the
			// value extrapolates.
			if (currentTime >= TargetTime || StartValue == TargetValue)
			{
				result = TargetValue;
				return true;
			}
			var fullTime = TargetTime - StartTime;
			var relTime = currentTime - StartTime;
			var diff = TargetValue - StartValue;
			result = StartValue + diff * (relTime / fullTime);
			return true;
		}

		#endregion
	}
}
