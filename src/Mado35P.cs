/*
 * Plays a one-shot Appear animation on track 0 at start, plays the BuniSE clip at full volume for
 * each Spine event that entry fires, and then replaces it with a looping Standby animation.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using Veldarex.Ixveto.Utility;
using DG.Tweening;

using Scenes = Veldarex.Ixveto.Utility.Scenes;

public class Mado35P : MonoBehaviour
{
    [SerializeField]
    public SkeletonAnimation skeletonAnimation;
    [SerializeField]
    public MeshRenderer meshRenderer;

    [SerializeField]
    public AudioClip BuniSE;

    // Start is called before the first frame update
    void Start()
    {
        //アニメーション開始
        var entry = skeletonAnimation.AnimationState.SetAnimation( 0, animName.Appear.ToString(), false );
        entry.Event += PlayBuniSE;
        // Complete fires when the non-looping Appear entry ends, so Standby starts right after it.
        entry.Complete += OnSpineCompleteAppear;
    }

    public void OnSpineCompleteAppear( TrackEntry trackEntry )
    {
        trackEntry = skeletonAnimation.AnimationState.SetAnimation( 0, animName.Standby.ToString(), true );
    }

    public void PlayBuniSE( TrackEntry trackEntry, Spine.Event e )
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play( BuniSE, 1.0f );
    }

    private enum animName
    {
        Appear,
        Standby,
    }

}
