/*
 * Plays a one-shot Spine strike that damages at most one unit per Execute. Each Spine event opens
 * the trigger collider for about 50 ms, and the first damageable unit to enter takes support-card
 * damage, after which the collider closes. When the animation completes, the track is cleared and
 * the object is deactivated.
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
public class SupportEffect_SingleTarget : SupportEffect_Base
{
    [SerializeField] private SkeletonAnimation _skeletonAnimation;

    [SerializeField] private Collider2D _collider2D;
    [SerializeField] private AudioClass _audioClass;

    private bool appliedDamage;

    public override void SetPos(Vector3 pos)
    {
        transform.position = pos;
    }

    private void Start()
    {
    }

    public override void Execute()
    {
        _collider2D.enabled = false;
        // Reset on every Execute so a reactivated effect can hit again; without it, a second
        // Execute would deal no damage.
        appliedDamage = false;
        var track = _skeletonAnimation.AnimationState.SetAnimation(0, "animation", false);
        _skeletonAnimation.skeleton.SetToSetupPose();
        track.Event += OnShootDamage;
        track.Complete += OnSpineComplete;
    }

    // Update is called once per frame
    private void Update()
    {
    }

    private void OnShootDamage(TrackEntry trackEntry, Spine.Event e)
    {
        // This null check and the one after the delay guard against a missing or destroyed
        // collider in these callbacks.
        if (_collider2D != null)
        {
            _collider2D.enabled = true;
        }

        SEManager.Play(_audioClass.AudioClip, _audioClass.Volume);

        DisableCollideWithDelay().Forget();
    }

    private async UniTask<UniRx.Unit> DisableCollideWithDelay()
    {
        await UniTask.Delay(50, false, PlayerLoopTiming.Update, default);
        if (_collider2D != null)
        {
            _collider2D.enabled = false;
        }

        return UniRx.Unit.Default;
    }


    public void OnTriggerEnter2D(Collider2D col)
    {
        var unitCore = col.gameObject.GetComponent<UnitCore>();
        if (unitCore == null)
        {
            return;
        }

        // Checked before damageability so that any later entrants in the same window are ignored,
        // even if the trigger fires for several units in one physics step.
        if (appliedDamage)
        {
            return;
        }

        if (unitCore.DamageReceiver.IsDamageable())
        {
            var adjuestedDamage = StatusCalculator.CalcSupportCardDamage(_mstSupportCard.Power, _avgLevel);

            unitCore.DamageReceiver.ApplyDamage(new Damage(adjuestedDamage, Damage.DamageAffectTypeEnum.Hit),
                new Parameter());
            appliedDamage = true;
            _collider2D.enabled = false;
        }
    }

    //　スパイン再生完了
    private void OnSpineComplete(TrackEntry trackEntry)
    {
        _skeletonAnimation.AnimationState.ClearTrack(0);
        gameObject.SetActive(false);
    }
}
