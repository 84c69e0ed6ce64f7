/*
 * Runs Nodoka's idle cycle on track 0. Play starts a Standby animation whose completion feeds
 * LoopAnimRandomNodoka, which keeps drawing the next one-shot animation. Drawing Standby_SleepFall
 * leads into a looping sleep with a countdown. Either the countdown reaching zero or a KoroneWaon
 * message from PartitionRandomEvent arriving during sleep triggers WakeUp, which plays the wake-up
 * animation and then returns to the random loop. Spine events inside the fall and wake-up
 * animations are republished through MessageBroker as NodokaSleep and NodokaWokeUp for other
 * objects to react to.
 */
using Cysharp.Threading.Tasks;
using DarkTonic.MasterAudio;
using Veldarex.Ixveto.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using UniRx;


public class NodokaRandomEvent : MonoBehaviour
{
    [SerializeField] public SkeletonAnimation NodokaChanSkeletonAnimation;
    [SerializeField] public GameObject NodokaAbsentObj;

    private enum AnimEnum
    {
        Standby,
        Standby_AshiBurabura,
        Standby_SleepFall,
        Standby_Sleeping,
        Standby_WakeUp,
    }

    public enum AnimEvent
    {
        NodokaSleep,
        NodokaWokeUp,
    }

    private List<string> _eventQueue;
    private HomeRandomEventManager _homeRandomEventManager;

    private Dictionary<string, int> NodokaAnims = new Dictionary<string, int>()
    {
        {AnimEnum.Standby.ToString(), 83},
        {AnimEnum.Standby_AshiBurabura.ToString(), 14},
        {AnimEnum.Standby_SleepFall.ToString(), 3},
    };

    /// <summary>
    /// Seconds left in the current sleep. It is above zero only between StartLoopSleeping and
    /// WakeUp, and Update and PartitionSubscriber use that as the asleep test.
    /// </summary>
    private float sleepingRemainingTime;
    private bool goingToWakeUp;

    public NodokaRandomEvent()
    {
        this._eventQueue = new List<string>();
    }

    public async UniTask<UniRx.Unit> Play()
    {
        this._homeRandomEventManager = SingletonMonoBehaviour<HomeRandomEventManager>.Instance;

        if (UnityEngine.Random.value >= 0.0f)
        {
            NodokaChanSkeletonAnimation.gameObject.SetActive(true);
            NodokaAbsentObj.SetActive(false);
            NodokaChanSkeletonAnimation.AnimationState.ClearTrack(0);
            NodokaChanSkeletonAnimation.AnimationState.SetAnimation(0, AnimEnum.Standby.ToString(), false).Complete += LoopAnimRandomNodoka;

            MessageBroker.Default.Receive<PartitionRandomEvent.AnimEvent>().Subscribe(PartitionSubscriber).AddTo(this);
        }
        else
        {
            NodokaChanSkeletonAnimation.gameObject.SetActive(false);
            NodokaAbsentObj.SetActive(true);
        }

        return UniRx.Unit.Default;
    }

    private void Update()
    {
        // This check runs before the countdown, and WakeUp zeroes the timer. So a frame with both
        // a queued message and an expiring timer calls WakeUp only once.
        if (_eventQueue.Contains(PartitionRandomEvent.AnimEvent.KoroneWaon.ToString()))
        {
            WakeUp();
        }
        this._eventQueue = new List<string>();

        if (this.sleepingRemainingTime > 0.0f)
        {
            this.sleepingRemainingTime -= Time.deltaTime;
            if (this.sleepingRemainingTime <= 0.0f)
            {
                WakeUp();
            }
        }
    }

    private void WakeUp()
    {
        this.sleepingRemainingTime = 0.0f;
        TrackEntry trackEntry = NodokaChanSkeletonAnimation.AnimationState.SetAnimation(0, AnimEnum.Standby_WakeUp.ToString(), false);
        trackEntry.Event += AnimEvWokeUp;
        trackEntry.Complete += LoopAnimRandomNodoka;
        this.goingToWakeUp = false;
    }

    /// <summary>
    /// Returns true and sets the flag only when no wake-up is pending; WakeUp clears the flag again
    /// when it runs.
    /// </summary>
    public bool TryToWakeUp()
    {
        // 2重に WakeUp() されないように
        if (this.goingToWakeUp)
        {
            return false;
        }

        this.goingToWakeUp = true;
        return true;
    }

    public void LoopAnimRandomNodoka(TrackEntry trackEntry) // 背景のアニメーションをランダムで選ぶ
    {
        NodokaChanSkeletonAnimation.AnimationState.ClearTrack(0);
        string anim = this._homeRandomEventManager.LotteryAnim(this.NodokaAnims);

        // Only the sleep-fall branch leads into sleeping; every other result chains straight back
        // to this method when it completes.
        if (anim == AnimEnum.Standby_SleepFall.ToString())
        {
            trackEntry = NodokaChanSkeletonAnimation.AnimationState.SetAnimation(0, anim, false);
            trackEntry.Complete += StartLoopSleeping;
            trackEntry.Event += AnimEvSleepFall;
        }
        else
        {
            trackEntry = NodokaChanSkeletonAnimation.AnimationState.SetAnimation(0, anim, false);
            trackEntry.Complete += LoopAnimRandomNodoka;
        }
    }

    private void StartLoopSleeping(TrackEntry trackEntry)
    {
        // Random.value lies in [0, 1], so the sleep lasts 8 to 16 seconds; for example, 0.25 gives
        // 10.
        this.sleepingRemainingTime = UnityEngine.Random.value * 8.0f + 8.0f;
        trackEntry = NodokaChanSkeletonAnimation.AnimationState.SetAnimation(0, AnimEnum.Standby_Sleeping.ToString(), true);
    }

    private void AnimEvSleepFall(TrackEntry trackEntry, Spine.Event e)
    {
        // The handler receives every event in the animation, so it ignores names other than
        // NodokaSleep.
        if (e.Data.Name != AnimEvent.NodokaSleep.ToString())
        {
            return;
        }
        MessageBroker.Default.Publish(AnimEvent.NodokaSleep);
    }

    private void AnimEvWokeUp(TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name != AnimEvent.NodokaWokeUp.ToString())
        {
            return;
        }
        MessageBroker.Default.Publish(AnimEvent.NodokaWokeUp);
    }

    public void PartitionSubscriber(PartitionRandomEvent.AnimEvent animEv)
    {
        // Messages outside the sleeping loop are dropped, including those during the fall
        // animation itself, because the timer is still zero then.
        if (animEv == PartitionRandomEvent.AnimEvent.KoroneWaon && this.sleepingRemainingTime > 0.0f )
        {
            _eventQueue.Add(animEv.ToString());
        }
    }
}
