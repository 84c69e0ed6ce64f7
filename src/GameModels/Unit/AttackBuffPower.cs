/*
 * Buff attack. On each attack it shows an area effect at the caster, then gives power buffs to the
 * units that AttackBase passes in. Init wires the managers, sets the collider layers and pools the
 * effect. AttackLogic picks one target or all targets, based on the caster's attack target type,
 * and scales each buff with CalcBuffAdjRatio. The buff sound plays only when at least one buff was
 * added.
 */
using System.Collections.Generic;
using System.Linq;
using static Enums;
using Pooler;
using Veldarex.Ixveto.Utility;
using UnityEngine;

namespace GameModels.Unit
{
    public class AttackBuffPower : AttackBase {
        
      [SerializeField] public EffectClass BuffAreaEffect; //攻撃エフェクト情報
        private ElasticObjectPooler _elasticObjectPooler;
        public override void Init(UnitCore unitCore, float attackCT, SymphonyManager symphonyManager)
        {
            _unitCore = unitCore;
            AttackCT = attackCT;
            _symphonyManager = symphonyManager;
            _seManager = SEManager.Instance;
            _elasticObjectPooler = ElasticObjectPooler.Instance;
            // The search area and the attack area always get opposite layers of the pair 8 and 9,
            // swapped by team colour.
            this.EnemySearchArea.gameObject.layer = _unitCore.TeamColor == TeamColor.TeamBlue ? 8 : 9;
            this.AttackArea.gameObject.layer = _unitCore.TeamColor == TeamColor.TeamBlue ? 9 : 8;
            //攻撃エフェクトのプールを行う。
            if(BuffAreaEffect != null && BuffAreaEffect.EffectPrefab != null ){
            _elasticObjectPooler.Pool(BuffAreaEffect.EffectPrefab, 1, true, null, 0.5f);
            }
        }
        protected override void AttackLogic(List<UnitCore> unitCores, float symphonyPowRatio,
            float spPowRatio = 1)
        {
            // Stays false when the list is empty or the target type matches neither case, so no
            // sound plays.
            bool hasTarget = false;
              //セルフ攻撃エフェクトを出す
            if (BuffAreaEffect != null && BuffAreaEffect.EffectPrefab != null)
            {
            
                GameObject __obj = _elasticObjectPooler.GetByObj(BuffAreaEffect.EffectPrefab);
                SkillAppearPos.AdjustAll(__obj, BuffAreaEffect.DependsOn, BuffAreaEffect.OffsetPosition, BuffAreaEffect.Rotation, _unitCore, _unitCore.transform.position, BuffAreaEffect.FlipPosX, BuffAreaEffect.FlipPosY, Mathf.CeilToInt(_unitCore.gameObject.transform.localScale.x),    parentObj: null);
                __obj.SetActive(true);
  
            }
            // Only Single and Multiple add buffs. Any other target type still shows the area
            // effect but buffs no one.
            switch (_unitCore.MstUnitEntity.AtkTargetType)
            {
                case AttackTargetType.Single:
                    // Only the Value of the last entry that SortByDistance returns is buffed.
                    var sortedTargets = SortByDistance(unitCores);
                    if (sortedTargets.Count > 0)
                    {
                        UnitCore targetUnitCore = sortedTargets.Last().Value;
                        // Buff power is the caster's Unit power times CalcBuffAdjRatio, rounded.
                        // For example, a power of 100 and a ratio of 1.2 give 120.
                        targetUnitCore.BuffManager.AddBuff(
                            new Buff(10, "POW Buff", BuffType.Buff,
                                _unitCore.MstUnitEntity.BuffTime,
                                new Parameter
                                {
                                    ParameterType = ParameterType.SkillBuff,
                                    Power = Mathf.RoundToInt(_unitCore.ParameterManager
                                        .GetTotalParameter(ParameterType.Unit).Power *
                                                             CalcBuffAdjRatio(targetUnitCore))
                                },BuffIcon.Sword
                            ));
                        hasTarget = true;
                    }

                    break;
                case AttackTargetType.Multiple:
                    foreach (UnitCore targetUnitCore in unitCores)
                    {
                        targetUnitCore.BuffManager.AddBuff(
                            new Buff(10, "POW Buff", BuffType.Buff,
                                _unitCore.MstUnitEntity.BuffTime,
                                new Parameter
                                {
                                    ParameterType = ParameterType.SkillBuff,
                                    Power = Mathf.RoundToInt(_unitCore.ParameterManager
                                        .GetTotalParameter(ParameterType.Unit).Power *
                                                             CalcBuffAdjRatio(targetUnitCore))
                                },BuffIcon.Sword
                            ));
                        hasTarget = true;
                    }

                    break;
            }

            if (hasTarget) _seManager.Play(SEManager.RegularSE.Buff, 0.8f);
        }

        /// <summary>
        /// Scales the buff by the ratio of target cost to caster cost, and damps that ratio above
        /// 1. For example, target cost 4 and caster cost 2 give a quotient of 2, which becomes
        /// (2-1)/5+1 = 1.2. If the target itself attacks Multiple, that halves to 0.6.
        /// </summary>
        protected virtual float CalcBuffAdjRatio(UnitCore targetUnitCore)
        {
            float adjCost = Utility.Devide(targetUnitCore.MstUnitEntity.Cost, _unitCore.MstUnitEntity.Cost);
            // Ratios at or below 1 pass through unchanged, so only costlier targets get the damped
            // increase.
            if (adjCost > 1)
            {
                adjCost = (adjCost - 1) / 5f + 1;
            }

            // The halving depends on the target's own attack type, not the caster's.
            if (targetUnitCore.MstUnitEntity.AtkTargetType == AttackTargetType.Multiple)
            {
                adjCost = Utility.Devide(adjCost, 2);
            }

            return adjCost;
        }
    }
}
