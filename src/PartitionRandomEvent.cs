/*
 * Shows a weighted random idle animation on the partition skeleton and reacts to Nodoka animation
 * events. Play caches HomeRandomEventManager and calls PlayAnimRandom, which draws a name from
 * RandomAnims through LotteryAnim and, for OkaKoro or Mio, subscribes to
 * NodokaRandomEvent.AnimEvent on the MessageBroker. The handlers only queue event names, and
 * Update acts on the queue once per frame and then empties it. For OkaKoro, a sleep event whose
 * TryToWakeUp succeeds plays a bark and republishes its KoroneWaon Spine event for other
 * listeners. For Mio, the events run the sleep and wake sequences.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using Spine;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using static NodokaRandomEvent;

public class PartitionRandomEvent : MonoBehaviour
{
    [SerializeField]
    public Spine.Unity.SkeletonAnimation PartitionSkeletonAnimation;
    /// <summary>
    /// Holds Nodoka event names received since the last frame. Because Update only tests Contains,
    /// a duplicate entry has the same effect as a single one.
    /// </summary>
    private List<string> _eventQueue = new List<string>();
    private HomeRandomEventManager _homeRandomEventManager;
    /// <summary>
    /// Draw weights for LotteryAnim, 90/5/5. The keys are AnimEnum names and are also used as Spine
    /// animation names.
    /// </summary>
    private Dictionary<string, int> RandomAnims = new() 
    {
        {AnimEnum.Default.ToString(), 90 }, 
        {AnimEnum.OkaKoro.ToString(),  5},
        {AnimEnum.Mio.ToString(), 5},
    };
    /// <summary>
    /// Set only by PlayAnimRandom. Waon, MioSleep and MioWakeUp leave it unchanged, so after a bark
    /// or a sleep it still reads OkaKoro or Mio and later events still match.
    /// </summary>
    private string CurrAnimName;
    /// <summary>
    /// Member names reach Spine through ToString, so each one must match an animation on the
    /// skeleton.
    /// </summary>
    private enum AnimEnum
    {
        Default, 
        OkaKoro,
        OkaKoro_Hoeru,
        Mio, 
        Mio_SleepStart,
        Mio_SleepLoop, 
        Mio_WakeUp,
    }
    /// <summary>
    /// Published on MessageBroker.Default when the bark reaches its KoroneWaon key; SofaRandomEvent
    /// subscribes to it.
    /// </summary>
    public enum AnimEvent
    {
        KoroneWaon,
    }
    public async UniTask<UniRx.Unit> Play()
    {
        // Update reads this field, so Play must run before any queued event can be handled.
        _homeRandomEventManager = SingletonMonoBehaviour<HomeRandomEventManager>.Instance;
        PlayAnimRandom(PartitionSkeletonAnimation, RandomAnims);

        return UniRx.Unit.Default;
    }
    public void PlayAnimRandom(Spine.Unity.SkeletonAnimation skeletonAnim, Dictionary<string, int> anims)
    {
        skeletonAnim.AnimationState.ClearTrack(0);
        CurrAnimName = _homeRandomEventManager.LotteryAnim(anims);

        skeletonAnim.AnimationState.SetAnimation(0, CurrAnimName, true);

        // With Default nothing is subscribed, so the queue stays empty and Update does nothing.
        if (CurrAnimName == AnimEnum.OkaKoro.ToString() || CurrAnimName == AnimEnum.Mio.ToString())
        {
            // AddTo(this) disposes the subscription when this component is destroyed.
            MessageBroker.Default.Receive<NodokaRandomEvent.AnimEvent>().Subscribe(NodokaSlept).AddTo(this);
        }

        if (CurrAnimName == AnimEnum.Mio.ToString())
        {
            // Mio also needs wake events. Each handler keeps only its own enum value, so the two
            // subscriptions never queue the same event.
            MessageBroker.Default.Receive<NodokaRandomEvent.AnimEvent>().Subscribe(NodokaWokeUp).AddTo(this);
        }
    }
    // Nodoka関連のアニメイベントを受け取るやつ
    public void NodokaSlept(NodokaRandomEvent.AnimEvent animEv)
    {
        if (animEv == NodokaRandomEvent.AnimEvent.NodokaSleep)
        {
            _eventQueue.Add(animEv.ToString());
            return;
        }
        return;
    }
    public void NodokaWokeUp(NodokaRandomEvent.AnimEvent animEv)
    {
        if (animEv == NodokaRandomEvent.AnimEvent.NodokaWokeUp)
        {
            _eventQueue.Add(animEv.ToString());
            return;
        }
    }
    /// <summary>
    /// Hooked to the bark's track entry. It forwards only the Spine event named KoroneWaon and
    /// ignores any other key.
    /// </summary>
    private void AnimEvWaon(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name != AnimEvent.KoroneWaon.ToString())
            return;

        MessageBroker.Default.Publish(AnimEvent.KoroneWaon);
    }

    private void Update()
    {
        if (_eventQueue.Contains(NodokaRandomEvent.AnimEvent.NodokaSleep.ToString()))
        {
            // The && short-circuits, so TryToWakeUp is asked only while the partition's pick is
            // OkaKoro.
            if (CurrAnimName == AnimEnum.OkaKoro.ToString() && _homeRandomEventManager._nodokaRandomEvent.TryToWakeUp())
            {
                Waon();
            }

            if (CurrAnimName == AnimEnum.Mio.ToString())
            {
                MioSleep();
            }
        }

        // If sleep and wake arrive in the same frame, MioSleep runs first and MioWakeUp then
        // replaces track 0, so the wake sequence is what plays.
        if (_eventQueue.Contains(NodokaRandomEvent.AnimEvent.NodokaWokeUp.ToString()))
        {
            if (CurrAnimName == AnimEnum.Mio.ToString())
            {
                MioWakeUp();
            }
        }

        //全部消化したらリストに溜まってたのをクリアする。
        _eventQueue = new List<string>();
    }
    /// <summary>
    /// Plays OkaKoro_Hoeru once, blended in over 0.3 s. When it completes, the OkaKoro loop is set
    /// again on track 0.
    /// </summary>
    private void Waon()
    {
        var state = PartitionSkeletonAnimation.AnimationState;
        var animeWaon = state.SetAnimation(0, AnimEnum.OkaKoro_Hoeru.ToString(), false);
        animeWaon.MixDuration = 0.3f;
        animeWaon.Event += AnimEvWaon;
        animeWaon.Complete += trackEntry =>
        {
            trackEntry = PartitionSkeletonAnimation.AnimationState.SetAnimation(0, AnimEnum.OkaKoro.ToString(), loop: true);
        };
    }

    /// <summary>
    /// SetAnimation interrupts track 0 at once. AddAnimation with delay 0 queues the sleep loop to
    /// start when SleepStart ends.
    /// </summary>
    private void MioSleep()
    {
        PartitionSkeletonAnimation.AnimationState.SetAnimation(0,
            AnimEnum.Mio_SleepStart.ToString(), false);

        PartitionSkeletonAnimation.AnimationState.AddAnimation(0,
            AnimEnum.Mio_SleepLoop.ToString(), true, 0f);
    }

    /// <summary>
    /// Same pattern as MioSleep: the wake-up animation plays once and is followed by the looping
    /// Mio idle.
    /// </summary>
    private void MioWakeUp()
    {
        PartitionSkeletonAnimation.AnimationState.SetAnimation(0,
            AnimEnum.Mio_WakeUp.ToString(), false);

        PartitionSkeletonAnimation.AnimationState.AddAnimation(0,
            AnimEnum.Mio.ToString(), true, 0f);
    }

}
