// Stand-in for spine-csharp (Esoteric Software): AnimationState, TrackEntry, Event, EventData, Skeleton, Animation.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        internal readonly List<EventData> events;

        internal Animation(string name, float duration) : this(name, duration, new List<EventData>()) { }

        internal Animation(string name, float duration, List<EventData> events)
        {
            Name = name;
            Duration = duration;
            this.events = events;
            events.Sort((a, b) => a.Time.CompareTo(b.Time));
        }

        public string Name { get; }
        public float Duration { get; }
        public override string ToString() => Name;
    }

    public class EventData
    {
        public EventData(string name) { Name = name ?? throw new ArgumentNullException(nameof(name)); }
        public string Name { get; }
        internal float Time { get; set; }
        public override string ToString() => Name;
    }

    public class Event
    {
        internal Event(EventData data) { Data = data; }

        public EventData Data { get; }
        public override string ToString() => Data.Name;
    }

    public class Skin
    {
        public Skin(string name) { Name = name ?? throw new ArgumentNullException(nameof(name)); }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class Skeleton
    {
        public Skin Skin { get; private set; }

        /// <summary>
        /// Any name gives a new skin here; spine-csharp looks the name up in the skeleton data and
        /// throws ArgumentException when it is not found.
        /// </summary>
        public void SetSkin(string skinName) => Skin = new Skin(skinName);

        // Bones and slots are not modelled (nothing is drawn), so the setup pose has nothing to restore.
        public void SetToSetupPose() { }
    }

    public class TrackEntry
    {
        internal TrackEntry next;
        internal float trackEnd = float.MaxValue;
        internal bool applied;

        internal TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            Loop = loop;
        }

        public Animation Animation { get; }
        public bool Loop { get; }
        internal float Delay { get; set; }
        internal float TrackTime { get; set; }
        /// <summary>
        /// Only stored, and used as the end time of an empty entry; no crossfade happens, whereas
        /// spine-csharp blends the outgoing animation over this time.
        /// </summary>
        public float MixDuration { get; set; }

        /// <summary>
        /// Only Complete and Event are offered; spine-csharp's TrackEntry also raises Start,
        /// Interrupt, End and Dispose.
        /// </summary>
        public event AnimationState.TrackEntryDelegate Complete;
        public event AnimationState.TrackEntryEventDelegate Event;

        internal float TrackComplete
        {
            get
            {
                float d = Animation.Duration;
                if (d > 0f)
                {
                    if (Loop) return d * (1 + (int)(TrackTime / d));
                    if (TrackTime < d) return d;
                }
                return TrackTime;
            }
        }

        internal void OnComplete() => Complete?.Invoke(this);
        internal void OnEvent(Event e) => Event?.Invoke(this, e);

        public override string ToString() => Animation.Name;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        public const float DefaultDuration = 1f;

        readonly Func<Unity.SkeletonDataAsset> asset;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();
        readonly Queue<Action> queue = new Queue<Action>();
        bool draining;

        internal AnimationState(Func<Unity.SkeletonDataAsset> asset) { this.asset = asset; }

        public float TimeScale { get; set; } = 1f;

        public TrackEntry GetCurrent(int trackIndex) => trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) =>
            SetAnimation(trackIndex, Find(animationName), loop);

        TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            var entry = new TrackEntry(animation, loop);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var entry = new TrackEntry(Find(animationName), loop);
            var last = GetCurrent(trackIndex);
            while (last?.next != null) last = last.next;
            if (last == null)
            {
                entry.Delay = Math.Max(delay, 0f);
                SetCurrent(trackIndex, entry);
            }
            else
            {
                last.next = entry;
                entry.Delay = delay <= 0f ? Math.Max(delay + last.TrackComplete, 0f) : delay;
            }
            return entry;
        }

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            var entry = SetAnimation(trackIndex, new Animation("<empty>", 0f), false);
            entry.MixDuration = mixDuration;
            entry.trackEnd = mixDuration;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            // Only empties the slot; spine-csharp also raises the entry's End and Dispose events
            // and drops the entries queued after it.
            if (GetCurrent(trackIndex) != null) tracks[trackIndex] = null;
        }

        public void ClearTracks() => tracks.Clear();

        /// <summary>
        /// Complete and Event callbacks are raised from here; spine-csharp queues them while Apply
        /// poses the skeleton, and this stub has no Apply.
        /// </summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                var entry = tracks[i];
                if (entry == null) continue;
                float d = delta;
                if (entry.Delay > 0f)
                {
                    entry.Delay -= d;
                    if (entry.Delay > 0f) continue;
                    d = -entry.Delay;
                    entry.Delay = 0f;
                }
                while (entry.next != null && d > 0f && entry.TrackTime + d >= entry.next.Delay)
                {
                    var next = entry.next;
                    float used = Math.Max(0f, next.Delay - entry.TrackTime);
                    Advance(entry, used);
                    d -= used;
                    entry.next = null;
                    next.Delay = 0f;
                    tracks[i] = next;
                    entry = next;
                }
                Advance(entry, d);
                if (entry.next == null && entry.TrackTime >= entry.trackEnd) tracks[i] = null;
            }
            Drain();
        }

        Animation Find(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException(nameof(animationName));
            var a = asset();
            // An unknown name plays for DefaultDuration with no events, whereas spine-csharp's
            // SetAnimation and AddAnimation throw ArgumentException for it.
            return (a != null ? a.FindAnimation(animationName) : null) ?? new Animation(animationName, DefaultDuration);
        }

        void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (tracks.Count <= trackIndex) tracks.Add(null);
            tracks[trackIndex] = entry;
        }

        void Advance(TrackEntry entry, float d)
        {
            float from = entry.TrackTime, to = Math.Max(0f, from + d);
            entry.TrackTime = to;
            float low = entry.applied ? from : -1f;
            entry.applied = true;
            if (to <= low) return;
            var animation = entry.Animation;
            float duration = animation.Duration;
            if (duration <= 0f)
            {
                if (low < 0f) foreach (var e in animation.events) Fire(entry, e);
                if (low < 0f || entry.Loop) queue.Enqueue(entry.OnComplete);
                return;
            }
            if (!entry.Loop)
            {
                foreach (var e in animation.events)
                    if (e.Time > low && e.Time <= to && e.Time <= duration) Fire(entry, e);
                if (low < duration && to >= duration) queue.Enqueue(entry.OnComplete);
                return;
            }
            int first = low < 0f ? 0 : (int)(low / duration), last = (int)(to / duration);
            first = Math.Max(first, last - 1000);
            for (int cycle = first; cycle <= last; cycle++)
            {
                float start = cycle * duration;
                foreach (var e in animation.events)
                    if (start + e.Time > low && start + e.Time <= to) Fire(entry, e);
                if (start + duration > low && start + duration <= to) queue.Enqueue(entry.OnComplete);
            }
        }

        void Fire(TrackEntry entry, EventData data)
        {
            var e = new Event(data);
            queue.Enqueue(() => entry.OnEvent(e));
        }

        void Drain()
        {
            if (draining) return;
            draining = true;
            try
            {
                while (queue.Count > 0)
                {
                    var callback = queue.Dequeue();
                    try { callback(); }
                    catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
                }
            }
            finally { draining = false; }
        }
    }
}
