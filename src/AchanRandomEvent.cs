/*
 * Drives the Achan Spine skeleton. Play starts an endless chain of randomly chosen one-shot body
 * animations and subscribes to NodokaRandomEvent messages. A NodokaWokeUp message is only queued
 * by the subscriber; the next Update consumes it and switches the mouth to a looping smile, so the
 * reaction runs inside Unity's frame loop.
 */
using DarkTonic.MasterAudio;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using UniRx;

public class AchanRandomEvent : MonoBehaviour
{
    [SerializeField] public SkeletonAnimation AchanSkeletonAnimation;

    private List<string> _eventQueue;
    private HomeRandomEventManager _homeRandomEventManager;

    private enum AnimEnum
    {
        Standby_Home,
        Standby_Nobi,
    }

    /// <summary>
    /// Maps each body animation name to an integer; the whole dictionary goes to LotteryAnim, which
    /// returns one of the names.
    /// </summary>
    private Dictionary<string, int> RandomAnims = new Dictionary<string, int>()
    {
        {AnimEnum.Standby_Home.ToString(), 90},
        {AnimEnum.Standby_Nobi.ToString(), 10},
    };

    public enum AnimEvent
    {
        KoroneWaon,
    }

    private enum AnimFaceEnum
    {
        Default,
        Nico,
    }

    public AchanRandomEvent()
    {
        _eventQueue = new List<string>();
    }

    public async UniTask<UniRx.Unit> Play()
    {
        _homeRandomEventManager = SingletonMonoBehaviour<HomeRandomEventManager>.Instance;

        MessageBroker.Default.Receive<NodokaRandomEvent.AnimEvent>().Subscribe(NodokaWokeUp).AddTo(this);

        LoopAnimRandomAchan(null);

        return UniRx.Unit.Default;
    }

    public void LoopAnimRandomAchan(TrackEntry trackEntry) // 背景のアニメーションをランダムで選ぶ
    {
        string randomAnim = _homeRandomEventManager.LotteryAnim(this.RandomAnims);

        // The animation does not loop on track 100, so Complete fires and this same method picks
        // the next one. The mouth uses track 0, so this call does not replace it.
        trackEntry = AchanSkeletonAnimation.AnimationState.SetAnimation(100, randomAnim, false);
        trackEntry.Complete += LoopAnimRandomAchan;
    }

    public void NodokaWokeUp(NodokaRandomEvent.AnimEvent animEv)
    {
        if (animEv == NodokaRandomEvent.AnimEvent.NodokaWokeUp)
        {
            _eventQueue.Add(animEv.ToString());
        }
    }

    private void Update()
    {
        if (_eventQueue.Contains(NodokaRandomEvent.AnimEvent.NodokaWokeUp.ToString()))
        {
            Nikkori();
        }
        // The list is replaced every frame, so a queued event lasts for one Update only, and
        // several identical messages in one frame cause one smile.
        this._eventQueue = new List<string>();
    }

    private void Nikkori()
    {
        AchanSkeletonAnimation.AnimationState.SetAnimation(0, "Mouth/" + AnimFaceEnum.Nico.ToString(), true);
    }
}
