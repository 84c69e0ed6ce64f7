/*
 * When spawned, picks a random one-shot animation, from the running set while the game is in
 * progress and from the stop set otherwise, and plays it at 0.8 times the manager's current speed
 * ratio.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using Veldarex.Ixveto.Utility;
using DG.Tweening;

using Scenes = Veldarex.Ixveto.Utility.Scenes;

public class RunMikoComment35P : MonoBehaviour
{

    [SerializeField]
    public SkeletonAnimation SkeletonAnimation;

    private List<string> _Anims = new List<string>()
    {
        "Anim_1",
        "Anim_2",
        "Anim_3",
        "Anim_4",
        "Anim_5",
        "Anim_6",
    };
    private List<string> _StopAnims = new List<string>()
    {
        "AnimStop_1",
        "AnimStop_2",
        "AnimStop_3",
        "AnimStop_4",
        "AnimStop_5",
        "AnimStop_6",
    };

    #pragma warning disable 1998 //async not awaited
    private void Awake()
    {
        var manager = SingletonMonoBehaviour<RunMikotiManager>.Instance;
        
        bool playing = manager.IsInGame;
        float speedRatio = manager.SpeedRatio;
        var anim = RandomAnim( playing?_Anims:_StopAnims );

        SkeletonAnimation.AnimationState.TimeScale = speedRatio * 0.8f;
        SkeletonAnimation.AnimationState.SetAnimation( 0, anim, false );
    }

    private string RandomAnim( List<string> anims )
    {
        var count = anims.Count;
        // An empty list yields null instead of an index.
        if ( count <= 0 ) { return null; }

        // Integer Range excludes the upper bound, so six names give indices 0 to 5.
        var random = UnityEngine.Random.Range( 0, count );
        return anims[random];
    }

}
