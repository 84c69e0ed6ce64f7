/*
 * Shows a weighted random sofa animation and reacts to the partition's bark and to clicks on the
 * sofa. Play draws from RandomAnims (85/5/5/5) through HomeRandomEventManager and subscribes to
 * PartitionRandomEvent.AnimEvent. Received KoroneWaon names are queued, read in Update and then
 * discarded each frame. With ShishiLamy, a bark opens BotanFaceEyeOpen on track 1. With UpaAkutan,
 * a click on this object plays a push animation and a random voice.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Unity.VisualScripting;
using UnityEngine;

public class SofaRandomEvent : SerializedMonoBehaviour
{
    [SerializeField]
    public Spine.Unity.SkeletonAnimation SkeletonAnimation;
    private List<string> _eventQueue = new List<string>();
    private HomeRandomEventManager _homeRandomEventManager;
    private string _currentAnim;
    /// <summary>
    /// Starts at 0, so a first draw of 0 is also redrawn once.
    /// </summary>
    private int _previousAkutanVoiceIndex = 0;
    /// <summary>
    /// Keys are AnimEnum names used directly as Spine animation names.
    /// </summary>
    private Dictionary<string, int> RandomAnims = new()
    {
        {AnimEnum.Default.ToString(), 85},
        {AnimEnum.ShishiLamy.ToString(), 5},
        {AnimEnum.UpaAkutan.ToString(), 5},
        {AnimEnum.Marine.ToString(), 5},
    };

    [SerializeField]
    private Collider2D _upaAkutanCollider;
    private enum AnimEnum
    {
        Default, 
        ShishiLamy,
        BotanFaceEyeOpen, 
        UpaAkutan,
        UpaAkutanPush, 
        Marine,
    }
    [SerializeField]
    private List<GameModels.Unit.AudioClass> AkutanRandomVoices = new List<GameModels.Unit.AudioClass>();

    //初期配置Random
    public async UniTask<UniRx.Unit> Play()
    {
        _homeRandomEventManager = SingletonMonoBehaviour<HomeRandomEventManager>.Instance;
        PlayAnimRandom(SkeletonAnimation, RandomAnims);

        // Subscribed whatever the pick is. The queued barks matter only while _currentAnim is
        // ShishiLamy.
        MessageBroker.Default.Receive<PartitionRandomEvent.AnimEvent>().Subscribe(PartitionEventSubscriber).AddTo(this);

        return UniRx.Unit.Default;
    }


    //アニメを選んで遊ばせる。
    public void PlayAnimRandom(Spine.Unity.SkeletonAnimation skeletonAnim, Dictionary<string, int> anims)
    {
        skeletonAnim.AnimationState.ClearTrack(0);
        _currentAnim = _homeRandomEventManager.LotteryAnim(anims);
        // Marine plays once. Every other pick loops.
        var loop = _currentAnim == AnimEnum.Marine.ToString() ? false : true;
        skeletonAnim.AnimationState.SetAnimation(0, _currentAnim, loop);
    }


    private void Update()
    {

        if (_currentAnim == AnimEnum.ShishiLamy.ToString())
        {
            if (_eventQueue.Contains(PartitionRandomEvent.AnimEvent.KoroneWaon.ToString()))
            {
                WakeUp();
            }
        }

        if (_currentAnim == AnimEnum.UpaAkutan.ToString())
        {
            if (Input.GetMouseButtonDown(0))
            {
                //タップ地点にオブジェクトがあるかどうか判定する
                var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                // Physics2D.Raycast along the camera ray finds the first 2D collider. Only a
                // collider on this same GameObject counts as a tap on the sofa, not one on a
                // child.
                var hit = Physics2D.Raycast(ray.origin, ray.direction);

                //以下の場合はタップ地点にオブジェクトがある。
                if (hit && hit.transform.gameObject == this.gameObject)
                {
                    // The push plays once and the UpaAkutan loop is queued to follow it, so
                    // repeated taps restart the push.
                    SkeletonAnimation.AnimationState.SetAnimation(0, AnimEnum.UpaAkutanPush.ToString(), false);
                    SkeletonAnimation.AnimationState.AddAnimation(0, AnimEnum.UpaAkutan.ToString(), true, 0f);

                    PlayAkutanRandomVoice();
                }
            }
        }

        //全部消化したらリストに溜まってたのをクリアする。
        _eventQueue = new List<string>();
    }
    private void WakeUp()
    {
        // Track 1 lays the eye-open animation over the track 0 loop without replacing it.
        SkeletonAnimation.AnimationState.SetAnimation(1, AnimEnum.BotanFaceEyeOpen.ToString(), false);  
    }

    public void PartitionEventSubscriber(PartitionRandomEvent.AnimEvent animEv)
    {
        if (animEv == PartitionRandomEvent.AnimEvent.KoroneWaon)
        {
            _eventQueue.Add(animEv.ToString());
            return;
        }
    }
    /// <summary>
    /// Requires at least one entry in AkutanRandomVoices. A repeat of the last index is redrawn
    /// only once. For example, with 3 voices and a previous index of 1, a draw of 1 triggers one
    /// more draw, which can still be 1, so repeats become rarer but not impossible.
    /// </summary>
    private void PlayAkutanRandomVoice()
    {
        //ランダムで決める
        int num = UnityEngine.Random.Range(0, AkutanRandomVoices.Count);
        //もし前回と同じ値だったら
        if (num == _previousAkutanVoiceIndex)
        {
            //もう一回ランダムに。
            num = UnityEngine.Random.Range(0, AkutanRandomVoices.Count);
        }
        //再生。
        SEManager.Instance.Play(AkutanRandomVoices[num].AudioClip, AkutanRandomVoices[num].Volume);
        //前回の番号を上書き
        _previousAkutanVoiceIndex = num;
    }
}
