/*
 * Interpolates one float linearly between a start and an end value over a time range. The clock is
 * the object's own timer, its main part's path time, or its timeline time. SetAll and the two
 * event-based setup methods set the range, and UpdateCurrentValue is then called repeatedly to
 * recompute CurrentValue. OnEndValueReached fires once each time the value arrives at EndValue and
 * is re-armed when the value moves away.
 */
using Microsoft.Xna.Framework;
using SyreVel.Script;
using System;

namespace SyreVel
{
  public class KeyFrameValue
  {
    public delegate void OnEventHandler();
    public event OnEventHandler OnEndValueReached;

    public TimeSourceEnum TimeSource;
    public float StartValue;
    public float EndValue;
    public float StartTime;
    public float EndTime;
    public float CurrentValue;

    public GameObject MyObject;

    /// <summary>
    /// Set only by SetupByNextEvent, telling whether a next event was found.
    /// </summary>
    public bool NextValueFounded = false;

    /// <summary>
    /// True when EndTime is measured on the path clock rather than the timeline clock.
    /// </summary>
    public bool IsEndTimeOnPath;

    /// <summary>
    /// Guard that makes OnEndValueReached fire once per arrival instead of on every update.
    /// </summary>
    private bool _endReached;

    /// <summary>
    /// Note the parameter order: start value, start time, end value, end time.
    /// </summary>
    public void SetAll(TimeSourceEnum timeSource, float startValue, float startTime, float endValue, float endTime)
    {
      TimeSource = timeSource;
      StartValue = startValue;
      StartTime = startTime;
      EndValue = endValue;
      EndTime = endTime;
      CurrentValue = startValue;
    }

    public KeyFrameValue(GameObject go)
    {
      MyObject = go;
      // With Undefind as the source, the time reads 0 and OnEndValueReached never fires.
      TimeSource = TimeSourceEnum.Undefind;
    }

    /// <summary>
    /// ObjectTime reads MyObject itself, while path and timeline time come from its main part. A
    /// missing path or timeline, or an Undefind source, gives 0.
    /// </summary>
    private float GetTimeBySource()
    {
      var go = MyObject.GetMainPart();

      switch (TimeSource)
      {
        case TimeSourceEnum.ObjectTime:
          return MyObject.Timer;
        case TimeSourceEnum.PathTime:
          if (go.MyPath != null)
            return go.PathTime;
          else
            return 0f;
        case TimeSourceEnum.TimeLineTime:
          if (go.CurrentTimeLine != null)
            return go.TimeLineTime;
          break;
      }
      return 0f;
    }

    /// <summary>
    /// Pulls EndTime up so the range never runs backwards. For example, start 5 and end 3 makes the
    /// end 5, so an update at time 5 or later jumps straight to EndValue.
    /// </summary>
    public void SetStartTimeToCurrentTime()
    {
      StartTime = GetTimeBySource();
      if (EndTime < StartTime)
        EndTime = StartTime;
    }

    /// <summary>
    /// Continues from the current value towards the next event named eventName, using that event's
    /// ValueInt. The clock is the timeline or the path, depending on where the event lies. If no
    /// event is found, only StartValue changes.
    /// </summary>
    public void SetupByNextEvent(string eventName)
    {
      StartValue = CurrentValue;

      var go = MyObject.GetMainPart();

      BehaviorEvent pathEvent = MyObject.FindNextEventFromCurrentTime(eventName);
      if (pathEvent != null)
      {
        EndTime = pathEvent.Time;
        EndValue = pathEvent.ValueInt;

        if (pathEvent.EventNode.IsOnTimeLine)
        {
          StartTime = go.TimeLineTime;
          TimeSource = TimeSourceEnum.TimeLineTime;
          IsEndTimeOnPath = false;
        }
        else
        {
          StartTime = go.PathTime;
          TimeSource = TimeSourceEnum.PathTime;
          IsEndTimeOnPath = true;
        }

        NextValueFounded = true;
      }
      else
        NextValueFounded = false;
    }

    /// <summary>
    /// Starts at this event's value and heads for the next event with the same name.
    /// </summary>
    public void SetupByEvent(BehaviorEvent pathEvent)
    {
      var go = MyObject.GetMainPart();

      BehaviorEvent nextPathEvent = MyObject.FindNextEventFromCurrentTime(pathEvent.Name);
      var timeLine = go.CurrentTimeLine;
      
      StartValue = pathEvent.ValueInt;
      CurrentValue = StartValue;

      // With no later event, the range collapses to one point with the same start and end value.
      // The source is always defined here, so the first update sets EndValue and fires
      // OnEndValueReached.
      if (nextPathEvent == null)
      {
        TimeSource = timeLine != null? 
          TimeSourceEnum.TimeLineTime : TimeSourceEnum.PathTime;

        StartTime = timeLine != null ? 
          go.TimeLineTime : go.PathTime;

        EndValue = StartValue;
        EndTime = StartTime;

        IsEndTimeOnPath = false;
      }
      else
      {
        // Both branches choose the clock only from where the next event lies, so the result is the
        // same whether or not the current event is on the timeline.
        if (timeLine != null && pathEvent.EventNode.IsOnTimeLine)
        {
          if (nextPathEvent.EventNode.IsOnTimeLine)
          {
            TimeSource = TimeSourceEnum.TimeLineTime;
            StartTime = go.TimeLineTime;
            EndTime = nextPathEvent.Time;
            IsEndTimeOnPath = false;
          }
          else
          {
            TimeSource = TimeSourceEnum.PathTime;
            StartTime = go.PathTime;
            EndTime = nextPathEvent.Time;
            IsEndTimeOnPath = true;
          }

          EndValue = nextPathEvent.ValueInt;
        }
        else
        {
          if (nextPathEvent.EventNode.IsOnTimeLine)
          {
            TimeSource = TimeSourceEnum.TimeLineTime;
            StartTime = go.TimeLineTime;
            EndTime = nextPathEvent.Time;
            IsEndTimeOnPath = false;
          }
          else
          {
            TimeSource = TimeSourceEnum.PathTime;
            StartTime = go.PathTime;
            EndTime = nextPathEvent.Time;
            IsEndTimeOnPath = true;
          }

          EndValue = nextPathEvent.ValueInt;
        }
      }
    }

    /// <summary>
    /// Reaching the end is checked first. A time before the start, a collapsed or backwards range,
    /// or equal values all give StartValue, which also avoids division by zero. For example, value
    /// 10 at time 2 and 20 at time 6, read at time 3, gives factor 0.25 and a value of 12.5.
    /// </summary>
    public void UpdateCurrentValue()
    {
      float currentTime = GetTimeBySource();

      if (currentTime >= EndTime)
        CurrentValue = EndValue;
      else if (EndTime <= StartTime || currentTime <= StartTime || EndValue == StartValue)
        CurrentValue = StartValue;
      else
      {
        float factor = ((currentTime - StartTime) / (EndTime - StartTime));
        CurrentValue = StartValue + (EndValue - StartValue) * factor;
      }

      // Uses exact equality, so in practice the end counts as reached only once time reaches
      // EndTime or when the start and end values are equal. An exception from a handler is logged,
      // and the end is still marked as reached so the handler is not retried every frame.
      if (CurrentValue == EndValue && TimeSource != TimeSourceEnum.Undefind)
      {
        if (!_endReached)
        {
          try
          {
            OnEndValueReached?.Invoke();
          }
          catch (Exception ex)
          {
            GameCore.LogErr("Key Value end reached exception: {0}", ex);
          }

          _endReached = true;
        }
      }
      else
        _endReached = false;
    }
  }
}
