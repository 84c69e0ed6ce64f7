/*
 * Plays a Spine animation and, at its event, gives every unit in the blue team's spawned list a
 * temporary power buff. The buff's size comes from the support card's power and from the unit's
 * cost and attack target type. The object deactivates itself when the animation completes.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Veldarex.Ixveto.Utility;
using Spine;
using Spine.Unity;
using GameModels.Unit;
using UniRx;
using UnityEngine;

public class SupportEffect_PowUp : SupportEffect_Base
{
    [SerializeField] private SkeletonAnimation _skeletonAnimation;
    
    private BlueTeamSpawner _blueTeamSpawner;

    public override void SetPos(Vector3 pos)
    {
        transform.position = pos;
    }

    private void Start()
    {
        
    }

    public override void Execute()
    {
        var track = _skeletonAnimation.AnimationState.SetAnimation(0, "animation", false);
        _skeletonAnimation.skeleton.SetToSetupPose();
        track.Event += OnShootDamage;
        track.Complete += OnSpineComplete;
        // The spawner is looked up here so that OnShootDamage can iterate the currently spawned
        // units when the event fires.
        _blueTeamSpawner = SingletonMonoBehaviour<BlueTeamSpawner>.Instance;
    }

    // Update is called once per frame
    private void Update()
    {
        
    }

    private void OnShootDamage(TrackEntry trackEntry, Spine.Event e)
    {
        SEManager.Play(SEManager.RegularSE.Buff);

        foreach (var unit in _blueTeamSpawner.SpawnedUnitList)
        {
            // Only units present at the event are buffed; each gets buff id 10 lasting the card's
            // Duration, with Power rounded to the nearest int.
            var adjuestedDamage = StatusCalculator.CalcSupportCardDamage(_mstSupportCard.Power, _avgLevel);
            unit.BuffManager.AddBuff(new Buff(
                buffId: 10,
                buffName: "POW Buff",
                buffType: Enums.BuffType.Buff,
                duration: _mstSupportCard.Duration,
                parameter: new Parameter()
                {
                    ParameterType = Enums.ParameterType.SkillBuff,
                    Power = Mathf.RoundToInt(adjuestedDamage * CalcBuffAdjRatio(unit))
                },
                buffIcon: Enums.BuffIcon.Sword)
            );
        }
    }

    //　スパイン再生完了
    private void OnSpineComplete(TrackEntry trackEntry)
    {
        _skeletonAnimation.AnimationState.ClearTrack(0);
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Virtual so subclasses can change the per-unit scaling of the buff.
    /// </summary>
    protected virtual float CalcBuffAdjRatio(UnitCore targetUnitCore)
    {
        // コストによる補正
        var reval = targetUnitCore.MstUnitEntity.Cost.Devide(10);
        if (reval > 1)
        {
            // Values above 1 keep only a fifth of their excess: 3 becomes (3 - 1) / 5 + 1 = 1.4,
            // while values at or below 1 pass through unchanged.
            reval = (reval - 1) / 5f + 1;
        }

        // ターゲットタイプによる補正 範囲2体攻撃は半減
        if (targetUnitCore.MstUnitEntity.AtkTargetType is Enums.AttackTargetType.Multiple)
        {
            reval = reval.Devide(2);
        }

        return reval;
    }
}
