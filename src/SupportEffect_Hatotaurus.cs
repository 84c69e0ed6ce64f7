/*
 * Plays a one-shot Spine attack and uses its trigger collider as a short damage window. Execute
 * starts the animation, and each Spine event on that track opens the collider for about 80 ms.
 * Every damageable unit that enters during that window takes support-card damage. When the
 * animation completes, the track is cleared and the object is deactivated.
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
public class SupportEffect_Hatotaurus : SupportEffect_Base
{
    [SerializeField] private SkeletonAnimation _skeletonAnimation;

    [SerializeField] private Collider2D _collider2D;

    [SerializeField] private AudioClass ImpactAudio;

    [SerializeField] private AudioClass WarpAudio;

    public override void SetPos(Vector3 pos)
    {
        transform.position = pos;
    }

    private void Start()
    {
    }

    public override void Execute()
    {
        // The collider stays off until the animation's event, so nothing is hit before the impact
        // point of the animation.
        _collider2D.enabled = false;

        SEManager.Play(WarpAudio.AudioClip, WarpAudio.Volume);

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
        _collider2D.enabled = true;
        SEManager.Play(ImpactAudio.AudioClip, ImpactAudio.Volume);

        // Forget starts the delay without awaiting it; the collider closes 80 ms later in scaled
        // time, since ignoreTimeScale is false.
        DisableCollideWithDelay().Forget();
    }

    private async UniTask<UniRx.Unit> DisableCollideWithDelay()
    {
        await UniTask.Delay(80, false, PlayerLoopTiming.Update, default);
        _collider2D.enabled = false;
        return UniRx.Unit.Default;
    }


    public void OnTriggerEnter2D(Collider2D col)
    {
        var unitCore = col.gameObject.GetComponent<UnitCore>();
        if (unitCore == null)
        {
            return;
        }

        if (unitCore.DamageReceiver.IsDamageable())
        {
            // There is no per-unit flag, so each unit entering the open window is damaged. For
            // example, a calculated 40 becomes 80 against a Red-aura unit.
            var damage = StatusCalculator.CalcSupportCardDamage(_mstSupportCard.Power, _avgLevel);
            if (unitCore.Aura == Enums.Aura.Red)
            {
                damage *= 2;
            }

            unitCore.DamageReceiver.ApplyDamage(
                new Damage(damage, Damage.DamageAffectTypeEnum.Hit),
                new Parameter()
            );
        }
    }

    //　スパイン再生完了
    private void OnSpineComplete(TrackEntry trackEntry)
    {
        _skeletonAnimation.AnimationState.ClearTrack(0);
        gameObject.SetActive(false);
    }
}
