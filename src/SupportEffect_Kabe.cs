/*
 * Places a wall that knocks back units touching it. Execute enables the collider, and Update
 * counts elapsed time until the support card's Duration passes. It then closes the wall once and
 * plays a knock-down animation, whose completion resets the timer and deactivates the object.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Veldarex.Ixveto.Utility;
using Spine;
using Spine.Unity;
using GameModels.Unit;
using UniRx;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class SupportEffect_Kabe : SupportEffect_Base
{
    public float timer;

    [SerializeField] private SkeletonAnimation _skeletonAnimation;

    [SerializeField] private Collider2D _collider2D;

    public void OnTriggerEnter2D(Collider2D col)
    {
        var unitCore = col.gameObject.GetComponent<UnitCore>();
        if (unitCore == null)
        {
            return;
        }

        if (unitCore.DamageReceiver.IsDamageable())
        {
            // Every damageable unit entering is knocked back with strength 1 and switched to the
            // knockback state; no damage is applied.
            unitCore.DamageReceiver.KnockBackManager.KnockBack(1f);
            unitCore.UnitStateMachine.ChangeToKnockback();
        }
    }

    public override void SetPos(Vector3 pos)
    {
        // The wall is placed one unit further along x than the requested point.
        pos.x += 1;
        transform.position = pos;
    }

    public override void Execute()
    {
        _collider2D.enabled = true;
        _skeletonAnimation.AnimationState.SetAnimation(0, "animation", false);
        _skeletonAnimation.skeleton.SetToSetupPose();
    }

    // Update is called once per frame
    private void Update()
    {
        timer += Time.deltaTime;
        
        // timer runs whenever the object is active, not from Execute, and is reset only when
        // KnockDown completes. The enabled check makes this branch run once: with Duration 5, it
        // fires on the first frame past 5 s.
        if (timer > _mstSupportCard.Duration && _collider2D.enabled)
        {
            _collider2D.enabled = false;
            var track = _skeletonAnimation.AnimationState.SetAnimation(0, "KnockDown", false);
            _skeletonAnimation.skeleton.SetToSetupPose();
            track.Complete += OnSpineComplete;
        }
    }

    // スパイン再生完了
    private void OnSpineComplete(TrackEntry trackEntry)
    {
        timer = 0;
        _skeletonAnimation.AnimationState.ClearTrack(0);
        gameObject.SetActive(false);
    }
}
