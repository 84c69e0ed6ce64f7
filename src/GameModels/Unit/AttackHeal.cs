/*
 * Heal attack. Init wires the managers, sets the collider layers and pools the effect. Each
 * AttackLogic call shows the effect at the caster, then heals the last sorted target for Single,
 * or every passed unit for Multiple. The heal amount is the caster's Unit power scaled by the Bell
 * symphony buff, and the heal sound plays only if someone was healed.
 */
using System.Collections.Generic;
using System.Linq;
using static Enums;
using Pooler;
using Veldarex.Ixveto.Utility;
using UnityEngine;

namespace GameModels.Unit
{
    public class AttackHeal : AttackBase {
        
      [SerializeField] public  EffectClass Effect; //攻撃エフェクト情報
        private ElasticObjectPooler _elasticObjectPooler;
        public override void Init(UnitCore unitCore, float attackCT, SymphonyManager symphonyManager)
        {
            _unitCore = unitCore;
            AttackCT = attackCT;
            _seManager = SEManager.Instance;
            _elasticObjectPooler = ElasticObjectPooler.Instance;
            _symphonyManager = SymphonyManager.Instance;
            // The search and attack areas get opposite layers of 8 and 9, chosen by team colour.
            this.EnemySearchArea.gameObject.layer = _unitCore.TeamColor == TeamColor.TeamBlue ? 8 : 9;
            this.AttackArea.gameObject.layer = _unitCore.TeamColor == TeamColor.TeamBlue ? 9 : 8;
                      //攻撃エフェクトのプールを行う。
            if(Effect != null && Effect.EffectPrefab != null){
            _elasticObjectPooler.Pool(Effect.EffectPrefab, 1,true, null, 0.5f);
            }
        }
        protected override void AttackLogic(List<UnitCore> unitCores,float symphonyPowRatio,
            float spPowRatio = 1)
        {
            bool hasTarget = false;

                      //セルフ攻撃エフェクトを出す
            if (Effect != null && Effect.EffectPrefab != null)
            {
            
                GameObject __obj = _elasticObjectPooler.GetByObj(Effect.EffectPrefab);
                SkillAppearPos.AdjustAll(__obj, Effect.DependsOn, Effect.OffsetPosition, Effect.Rotation, _unitCore, _unitCore.transform.position, Effect.FlipPosX, Effect.FlipPosY, Mathf.CeilToInt(_unitCore.gameObject.transform.localScale.x),   parentObj: null);
                __obj.SetActive(true);
  
            }
            // Power and ratio are read once, so every target in the Multiple case gets the same
            // amount.
            float power = _unitCore.ParameterManager.GetTotalParameter(ParameterType.Unit).Power;
            // Heal is power times (1 + Bell buff), rounded. For example, a power of 50 with a Bell
            // buff of 0.2 heals 60.
            float symPowRatio = 1 + SymphonyManager.Instance.GetSymphonyBuffPower(InstrumentType.Bell);
            switch (_unitCore.MstUnitEntity.AtkTargetType)
            {
                case AttackTargetType.Single:
                    var sortedTargets = SortByDistance(unitCores);
                    if (sortedTargets.Count > 0)
                    {
                        var targetUnitCore = sortedTargets.Last().Value;
                        targetUnitCore.DamageReceiver.ApplyHeal(Mathf.RoundToInt(power * symPowRatio));
                        hasTarget = true;
                    }

                    break;
                case AttackTargetType.Multiple:
                    foreach (UnitCore targetUnitCore in unitCores)
                    {
                        targetUnitCore.DamageReceiver.ApplyHeal(Mathf.RoundToInt(power * symPowRatio));
                        hasTarget = true;
                    }

                    break;
            }

            if (hasTarget) _seManager.Play(SEManager.RegularSE.Heal, 0.6f);
        }
    }
}
