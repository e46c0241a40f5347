// Stand-in for the Spine runtime (namespace Spine): runs named animations on tracks by time and
// raises Start, End, Complete and Event as time passes. Timelines are not applied to bones in
// this stand-in: Apply only fires the animations' event keys and completions, and mixes only
// shorten the delay of queued animations.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class AnimationStateData
    {
        public SkeletonData SkeletonData { get; private set; }
        public float DefaultMix;
        private Dictionary<KeyValuePair<Animation, Animation>, float> _mixes =
            new Dictionary<KeyValuePair<Animation, Animation>, float>();

        public AnimationStateData(SkeletonData skeletonData)
        {
            if (skeletonData == null)
                throw new ArgumentNullException("skeletonData");
            SkeletonData = skeletonData;
        }

        /// <summary>Throws ArgumentException when either animation is unknown.</summary>
        public void SetMix(string fromName, string toName, float duration)
        {
            Animation from = SkeletonData.FindAnimation(fromName);
            if (from == null)
                throw new ArgumentException("Animation not found: " + fromName, "fromName");
            Animation to = SkeletonData.FindAnimation(toName);
            if (to == null)
                throw new ArgumentException("Animation not found: " + toName, "toName");
            _mixes[new KeyValuePair<Animation, Animation>(from, to)] = duration;
        }

        public float GetMix(Animation from, Animation to)
        {
            float duration;
            if (_mixes.TryGetValue(new KeyValuePair<Animation, Animation>(from, to), out duration))
                return duration;
            return DefaultMix;
        }
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop;
        public float Time;
        public float TimeScale = 1;
        /// <summary>Seconds after the previous entry's start at which a queued entry begins.</summary>
        public float Delay;
        internal float LastTime = -1;
        internal TrackEntry Next;

        public float EndTime
        {
            get { return Animation.Duration; }
        }
    }

    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        public event StartEndDelegate Start;
        public event StartEndDelegate End;
        public event EventDelegate Event;
        public event CompleteDelegate Complete;

        public AnimationStateData Data { get; private set; }
        public float TimeScale = 1;
        private List<TrackEntry> _tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            Data = data;
        }

        /// <summary>
        /// Moves every track on by delta. A queued entry takes over once its delay has passed; a
        /// non-looping entry that has reached its end (seen by Apply) is cleared.
        /// </summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < _tracks.Count; i++)
            {
                TrackEntry current = _tracks[i];
                if (current == null)
                    continue;
                current.Time += delta * current.TimeScale;
                TrackEntry next = current.Next;
                if (next != null)
                {
                    float nextTime = current.LastTime - next.Delay;
                    if (nextTime >= 0)
                    {
                        next.Time = nextTime;
                        SetCurrent(i, next);
                    }
                }
                else if (!current.Loop && current.LastTime >= current.EndTime)
                {
                    ClearTrack(i);
                }
            }
        }

        /// <summary>
        /// Fires the event keys passed since the last Apply and the completion of the animation
        /// (or of one more loop). Bones are not posed: timelines are not applied in this stand-in.
        /// </summary>
        public void Apply(Skeleton skeleton)
        {
            for (int i = 0; i < _tracks.Count; i++)
            {
                TrackEntry current = _tracks[i];
                if (current == null)
                    continue;
                float time = current.Time;
                float lastTime = current.LastTime;
                float endTime = current.EndTime;
                bool loop = current.Loop;
                if (!loop && time > endTime)
                    time = endTime;

                FireEvents(i, current, lastTime, time);
                if (_tracks.Count <= i || _tracks[i] != current)
                    continue;

                bool completed = loop ? (endTime > 0 && lastTime % endTime > time % endTime)
                    : (lastTime < endTime && time >= endTime);
                if (completed && Complete != null)
                    Complete(this, i, endTime > 0 ? (int)(time / endTime) : 1);
                current.LastTime = current.Time;
            }
        }

        private void FireEvents(int trackIndex, TrackEntry entry, float lastTime, float time)
        {
            List<Event> events = entry.Animation.Events;
            if (events.Count == 0 || Event == null)
                return;
            float duration = entry.Animation.Duration;
            if (entry.Loop && duration > 0)
            {
                time %= duration;
                if (lastTime >= 0)
                    lastTime %= duration;
            }
            // Wrapped around the end of a loop: the keys after lastTime first, then from the start.
            if (lastTime > time)
            {
                for (int k = 0; k < events.Count; k++)
                {
                    if (events[k].Time > lastTime)
                        Event(this, trackIndex, events[k]);
                }
                lastTime = -1;
            }
            for (int k = 0; k < events.Count; k++)
            {
                if (events[k].Time > lastTime && events[k].Time <= time)
                    Event(this, trackIndex, events[k]);
            }
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            if (trackIndex < 0 || trackIndex >= _tracks.Count)
                return null;
            return _tracks[trackIndex];
        }

        /// <summary>Throws ArgumentException for an unknown animation name.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, FindAnimation(animationName), loop);
        }

        /// <summary>Replaces the track's entry and anything queued after it.</summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null)
                throw new ArgumentNullException("animation");
            TrackEntry entry = new TrackEntry() { Animation = animation, Loop = loop };
            SetCurrent(trackIndex, entry);
            return entry;
        }

        /// <summary>Throws ArgumentException for an unknown animation name.</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, FindAnimation(animationName), loop, delay);
        }

        /// <summary>
        /// Queues the animation after the track's last entry (or plays it at once on an empty
        /// track). A delay of 0 or less counts from the end of the previous entry, less the mix.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null)
                throw new ArgumentNullException("animation");
            TrackEntry entry = new TrackEntry() { Animation = animation, Loop = loop };
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
            {
                SetCurrent(trackIndex, entry);
                return entry;
            }
            while (last.Next != null)
                last = last.Next;
            last.Next = entry;
            if (delay <= 0)
                delay += last.EndTime - Data.GetMix(last.Animation, animation);
            entry.Delay = delay;
            return entry;
        }

        public void ClearTracks()
        {
            for (int i = 0; i < _tracks.Count; i++)
                ClearTrack(i);
        }

        /// <summary>The track is emptied before End is raised, so a handler may set a new animation.</summary>
        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null)
                return;
            _tracks[trackIndex] = null;
            if (End != null)
                End(this, trackIndex);
        }

        private Animation FindAnimation(string animationName)
        {
            Animation animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null)
                throw new ArgumentException("Animation not found: " + animationName, "animationName");
            return animation;
        }

        /// <summary>
        /// The entry is in place before the old one's End is raised; when an End handler sets
        /// another animation, that one has started and this entry's Start is not raised.
        /// </summary>
        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (_tracks.Count <= trackIndex)
                _tracks.Add(null);
            TrackEntry current = _tracks[trackIndex];
            _tracks[trackIndex] = entry;
            if (current != null && End != null)
                End(this, trackIndex);
            if (_tracks[trackIndex] == entry && Start != null)
                Start(this, trackIndex);
        }
    }
}
