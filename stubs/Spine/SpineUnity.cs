// Stand-in for spine-unity (Esoteric Software): SkeletonDataAsset, SkeletonRenderer, SkeletonAnimation, SkeletonGraphic.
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
            public int intValue;
            public float floatValue;
            public string stringValue;
        }

        public List<AnimationInfo> animations = new List<AnimationInfo>();
        [NonSerialized] SkeletonData skeletonData;

        public SkeletonDataAsset Define(string animationName, float duration, params (string name, float time)[] events)
        {
            animations.RemoveAll(a => a != null && a.name == animationName);
            var info = new AnimationInfo { name = animationName, duration = duration };
            foreach (var (name, time) in events) info.events.Add(new EventInfo { name = name, time = time });
            animations.Add(info);
            return this;
        }

        public SkeletonData GetSkeletonData(bool quiet) => skeletonData ?? (skeletonData = new SkeletonData(this));
    }

    static class SkeletonSource
    {
        public static Func<SkeletonData> Of(Func<SkeletonDataAsset> asset) => () =>
        {
            var a = asset();
            return a != null ? a.GetSkeletonData(true) : null;
        };
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        [NonSerialized] public Skeleton skeleton;

        public Skeleton Skeleton
        {
            get { Initialize(false); return skeleton; }
        }

        public virtual void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite) return;
            skeleton = new Skeleton();
            if (!string.IsNullOrEmpty(initialSkinName)) skeleton.SetSkin(initialSkinName);
        }

        public virtual void Awake() => Initialize(false);

        // Drawing the skeleton is left out; nothing is rendered.
        public virtual void LateUpdate() { }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        [NonSerialized] public AnimationState state;
        public float timeScale = 1f;
        public bool loop;
        [SerializeField] protected string _animationName;

        public AnimationState AnimationState
        {
            get { Initialize(false); return state; }
        }

        public string AnimationName
        {
            get
            {
                var current = state?.GetCurrent(0);
                return current != null ? current.Animation.Name : _animationName;
            }
            set
            {
                _animationName = value;
                if (state == null) return;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }

        public override void Initialize(bool overwrite)
        {
            if (state != null && skeleton != null && !overwrite) return;
            base.Initialize(overwrite);
            state = new AnimationState(SkeletonSource.Of(() => skeletonDataAsset));
            if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
        }

        void Update() => Update(Time.deltaTime);

        public virtual void Update(float deltaTime)
        {
            Initialize(false);
            state.Update(deltaTime * timeScale);
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        [NonSerialized] Skeleton skeleton;
        [NonSerialized] AnimationState state;

        public Skeleton Skeleton
        {
            get { Initialize(false); return skeleton; }
        }

        public AnimationState AnimationState
        {
            get { Initialize(false); return state; }
        }

        public void Initialize(bool overwrite)
        {
            if (state != null && !overwrite) return;
            skeleton = new Skeleton();
            if (!string.IsNullOrEmpty(initialSkinName)) skeleton.SetSkin(initialSkinName);
            state = new AnimationState(SkeletonSource.Of(() => skeletonDataAsset));
            if (!string.IsNullOrEmpty(startingAnimation)) state.SetAnimation(0, startingAnimation, startingLoop);
        }

        void Update() => Update(Time.deltaTime);

        public virtual void Update(float deltaTime)
        {
            Initialize(false);
            state.Update(deltaTime * timeScale);
        }
    }
}
