/*
 * Plays one randomly chosen looping animation on the front-space skeleton. Play fetches the shared
 * HomeRandomEventManager and calls PlayAnimRandom once, and nothing here draws a new choice
 * afterwards.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;



public class FrontSpaceRandomEvent : SerializedMonoBehaviour
{
    [SerializeField] public SkeletonAnimation SkeletonAnimation;

    private List<string> _eventQueue;
    private HomeRandomEventManager _homeRandomEventManager;

    private string _currentAnim;

    private enum AnimEnum
    {
        Default,
        Gura,
    }

    private Dictionary<string, int> RandomAnims = new Dictionary<string, int>()
    {
        {AnimEnum.Default.ToString(), 95},
        {AnimEnum.Gura.ToString(), 5},
    };

    public FrontSpaceRandomEvent()
    {
        _eventQueue = new List<string>();
    }

    public async UniTask<UniRx.Unit> Play()
    {
        _homeRandomEventManager = SingletonMonoBehaviour<HomeRandomEventManager>.Instance;

        PlayAnimRandom(SkeletonAnimation, RandomAnims);

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Requires Play to have set _homeRandomEventManager first. The track is cleared, a name is
    /// drawn from the given name-to-integer map, and that animation loops on track 0 until another
    /// call replaces it.
    /// </summary>
    public void PlayAnimRandom(SkeletonAnimation skeletonAnim, Dictionary<string, int> anims)
    {
        skeletonAnim.AnimationState.ClearTrack(0);
        this._currentAnim = _homeRandomEventManager.LotteryAnim(anims);
        skeletonAnim.AnimationState.SetAnimation(0, _currentAnim, true);
    }

    private void Update()
    {
        this._eventQueue = new List<string>();
    }
}
