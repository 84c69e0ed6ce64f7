// Stand-in for spine-unity (Esoteric Software): SkeletonDataAsset, SkeletonAnimation, SkeletonGraphic.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    // Without the exported skeleton files, the asset lists each animation's length and its events;
    // an animation missing from the list plays for AnimationState.DefaultDuration with no events.
    public class SkeletonDataAsset : ScriptableObject
    {
        [Serializable]
        public class AnimationInfo
        {
            public string name;
            public float duration = AnimationState.DefaultDuration;
            public List<EventInfo> events = new List<EventInfo>();
        }

        [Serializable]
        public class EventInfo
        {
            public string name;
            public float time;
        }

        public List<AnimationInfo> animations = new List<AnimationInfo>();

        public SkeletonDataAsset Define(string animationName, float duration, params (string name, float time)[] events)
        {
            animations.RemoveAll(a => a != null && a.name == animationName);
            var info = new AnimationInfo { name = animationName, duration = duration };
            foreach (var (name, time) in events) info.events.Add(new EventInfo { name = name, time = time });
            animations.Add(info);
            return this;
        }

        internal Animation FindAnimation(string animationName)
        {
            foreach (var a in animations)
            {
                if (a == null || a.name != animationName) continue;
                var events = new List<EventData>();
                if (a.events != null)
                    foreach (var e in a.events) events.Add(new EventData(e.name) { Time = e.time });
                return new Animation(a.name, a.duration, events);
            }
            return null;
        }
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public float timeScale = 1f;
        [NonSerialized] public Skeleton skeleton;
        [NonSerialized] public AnimationState state;

        public AnimationState AnimationState
        {
            get { Initialize(); return state; }
        }

        void Initialize()
        {
            if (state != null) return;
            skeleton = new Skeleton();
            state = new AnimationState(() => skeletonDataAsset);
        }

        void Awake() => Initialize();

        void Update() => Update(Time.deltaTime);

        /// <summary>
        /// Only advances the state; spine-unity also applies it to the skeleton and updates the
        /// world transforms here.
        /// </summary>
        public void Update(float deltaTime)
        {
            Initialize();
            state.Update(deltaTime * timeScale);
        }

        // Drawing the skeleton is left out; nothing is rendered.
        public void LateUpdate() { }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        [NonSerialized] Skeleton skeleton;
        [NonSerialized] AnimationState state;

        public Skeleton Skeleton
        {
            get { Initialize(); return skeleton; }
        }

        public AnimationState AnimationState
        {
            get { Initialize(); return state; }
        }

        void Initialize()
        {
            if (state != null) return;
            skeleton = new Skeleton();
            state = new AnimationState(() => skeletonDataAsset);
        }

        /// <summary>
        /// Unlike spine-unity's SkeletonGraphic, no time scale is read, and the state is neither
        /// applied to the skeleton nor drawn.
        /// </summary>
        void Update()
        {
            Initialize();
            state.Update(Time.deltaTime);
        }
    }
}
