/*
 * Debuff attack that lowers the defense of the units passed in from AttackBase. InitPostLogic
 * pools the hit effect. AttackLogic debuffs the last sorted target for Single, or every unit for
 * Multiple, and spawns a hit effect on each debuffed unit through PlayHitEffect. The sound plays
 * once if anything was debuffed.
 */
using System.Collections.Generic;
using System.Linq;
using static Enums;
using Pooler;
using Veldarex.Ixveto.Utility;
using UnityEngine;

namespace GameModels.Unit
{
    public class AttackDebuffGuard : AttackBase {
        
      [SerializeField] public EffectClass HitEffect; //攻撃エフェクト情報
        private ElasticObjectPooler _elasticObjectPooler;

        /// <summary>
        /// The pooler reference is set only when a hit effect is configured. PlayHitEffect checks
        /// the same condition, so it never touches the pooler otherwise.
        /// </summary>
        public override void InitPostLogic()
        {
            //攻撃エフェクトのプールを行う。
        if (HitEffect != null && HitEffect.EffectPrefab != null)
            {
                _elasticObjectPooler = ElasticObjectPooler.Instance;
                _elasticObjectPooler.Pool(HitEffect.EffectPrefab, 1, true, null, 0.5f);
            }
        }
        protected override void AttackLogic(List<UnitCore> unitCores, float symphonyPowRatio,
            float spPowRatio = 1)
        {
            // Stays false on an empty list, so the sound is skipped.
            bool hasTarget = false;
            switch (_unitCore.MstUnitEntity.AtkTargetType)
            {
                case AttackTargetType.Single:
                    var sortedTargets = SortByDistance(unitCores);
                    if (sortedTargets.Count > 0)
                    {
                        // Uses the Value of the last entry from SortByDistance as the single
                        // target.
                        var targetUnitCore = sortedTargets.Last().Value;
                        // Defense change is -0.3 minus caster power times 0.0002. For example, a
                        // power of 100 gives -0.3 - 0.02 = -0.32.
                        targetUnitCore.BuffManager.AddBuff(
                            new Buff(10, "Def Debuff", BuffType.Debuff,
                                _unitCore.MstUnitEntity.BuffTime,
                                new Parameter
                                {
                                    ParameterType = ParameterType.SkillDebuff,
                                    Defense = -0.3f -
                                              _unitCore.ParameterManager.GetTotalParameter(ParameterType.Unit).Power *
                                              0.02f * 0.01f
                                   
                                },BuffIcon.Shield
                            ));
                        //敵オブジェクトと、生成場所のベクトルの位置の位置にエフェクトを生成する
                        PlayHitEffect(targetUnitCore.gameObject);
                        hasTarget = true;
                    }

                    break;
                case AttackTargetType.Multiple:
                    foreach (UnitCore targetUnitCore in unitCores)
                    {
                        targetUnitCore.BuffManager.AddBuff(
                            new Buff(10, "Def Debuff", BuffType.Debuff,
                                _unitCore.MstUnitEntity.BuffTime,
                                new Parameter
                                {
                                    ParameterType = ParameterType.SkillDebuff,
                                    Defense = -0.3f -
                                              _unitCore.ParameterManager.GetTotalParameter(ParameterType.Unit).Power *
                                              0.02f * 0.01f
                                },BuffIcon.Shield
                            ));
                          //敵オブジェクトと、生成場所のベクトルの位置の位置にエフェクトを生成する
                        PlayHitEffect(targetUnitCore.gameObject);
                        hasTarget = true;
                    }

                    break;
            }

            if (hasTarget) _seManager.Play(SEManager.RegularSE.Buff, 0.8f);
        }
        
        /// <summary>
        /// Positions the pooled effect from the caster's position and scale, with targetObj passed
        /// so that AdjustAll can place it relative to the debuffed unit.
        /// </summary>
        private void PlayHitEffect(GameObject targetObj){
              if (HitEffect != null && HitEffect.EffectPrefab != null)
            {
                GameObject __obj = _elasticObjectPooler.GetByObj(HitEffect.EffectPrefab);
                SkillAppearPos.AdjustAll(__obj, HitEffect.DependsOn, HitEffect.OffsetPosition, HitEffect.Rotation, _unitCore, _unitCore.transform.position, HitEffect.FlipPosX, HitEffect.FlipPosY, Mathf.CeilToInt(_unitCore.gameObject.transform.localScale.x),   parentObj: null, targetObj:targetObj);
                __obj.SetActive(true);
            }
        }
    }
}
