/*
 * Support effect that plays a one-shot Spine animation and deals damage in a short window. Execute
 * starts the animation with the collider off. The animation event turns the collider on and plays
 * a sound, then DisableCollideWithDelay turns it off 100 ms later; OnTriggerEnter2D damages
 * damageable units touched in between. On completion the track is cleared and the object
 * deactivated, ready for the next ExecuteBase.
 */
using Cysharp.Threading.Tasks;
using Spine;
using UnityEngine;
using UniRx;
using GameModels.Unit;
using Spine.Unity;

[RequireComponent(typeof(BoxCollider2D))]
public class SupportEffect_GorillaFist : SupportEffect_Base
{
    [SerializeField]
    private SkeletonAnimation _skeletonAnimation;
    [SerializeField] 
    private Collider2D _collider2D;
    [SerializeField]
    private AudioClass _audioClass;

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
        var et = _skeletonAnimation.AnimationState.SetAnimation(0, "animation", false);
        _skeletonAnimation.skeleton.SetToSetupPose();
        // Handlers attach to this run's track entry, so each Execute subscribes anew.
        et.Event += OnShootDamage;
        et.Complete += OnSpineComplete;
    }

    private void Update()
    {
    }
    
    private void OnShootDamage(TrackEntry trackEntry, Spine.Event e)
    {
        _collider2D.enabled = true;
        SEManager.Play(_audioClass.AudioClip, _audioClass.Volume);
        DisableCollideWithDelay().Forget();
    }

    private async UniTask<UniRx.Unit> DisableCollideWithDelay()
    {
        await UniTask.Delay(100);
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
            // Damage comes from the card's power scaled by the average level given to SetParam,
            // and is sent with an empty Parameter.
            int power = StatusCalculator.CalcSupportCardDamage(_mstSupportCard.Power, _avgLevel);
            unitCore.DamageReceiver.ApplyDamage(new Damage(power, Damage.DamageAffectTypeEnum.Hit), new Parameter());
        }
    }
    
    private void OnSpineComplete(TrackEntry trackEntry)
    {
        _skeletonAnimation.AnimationState.ClearTrack(0);
        
        gameObject.SetActive(false);
    }
}
