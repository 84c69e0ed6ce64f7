/*
 * Attack whose effect appears once per attack, after a delay. OnEnterLogic clears the timer and
 * the cast flag, and AttackUpdateLogic counts time while the unit is in the Attack state. The
 * effect spawns once the elapsed time reaches EffectStart.
 */
using static Enums;
using Pooler;
using Veldarex.Ixveto.Utility;
using UnityEngine;

namespace GameModels.Unit
{
    public class AttackWithTimerEffect : AttackBase {
      
      
      [SerializeField] public EffectClass Effect; //攻撃エフェクト情報
      [SerializeField] public float EffectStart;

      private ElasticObjectPooler _elasticObjectPooler;
      private float AttackTimer;

      private bool EffectCasted;

       public override void InitPostLogic()
       {
            _elasticObjectPooler = ElasticObjectPooler.Instance;

                      //攻撃エフェクトのプールを行う。
            if(Effect != null && Effect.EffectPrefab != null){
            _elasticObjectPooler.Pool(Effect.EffectPrefab, 1,true, null, 0.5f);
            }
       }

        /// <summary>
        /// Without this reset the cast flag would stay true, and later attacks would show no
        /// effect.
        /// </summary>
        public override void OnEnterLogic()
        {
            AttackTimer = 0;
            EffectCasted = false;
        }

        protected override void AttackUpdateLogic()
        {
            // The timer is frozen outside the Attack state, so only time spent attacking counts
            // toward EffectStart.
            if (_unitCore.UnitStateMachine.currState() != StateBase<UnitStateMachine>.State.Attack)
            {
                return;
            }
            // The check runs before the time is added, so an EffectStart of 0 spawns on the first
            // Attack-state update.
            if (Effect != null && Effect.EffectPrefab != null && !EffectCasted && AttackTimer >= EffectStart)
            {
                GameObject __obj = _elasticObjectPooler.GetByObj(Effect.EffectPrefab);
                SkillAppearPos.AdjustAll(__obj, Effect.DependsOn, Effect.OffsetPosition, Effect.Rotation, _unitCore, _unitCore.transform.position, Effect.FlipPosX, Effect.FlipPosY, Mathf.CeilToInt(_unitCore.gameObject.transform.localScale.x),   parentObj: null);
                __obj.SetActive(true);
                EffectCasted = true;
            }
            // Frame deltas add up: at 60 fps with EffectStart 0.3, the effect fires on the update
            // after about 18 frames.
            AttackTimer += Time.deltaTime;
        }
    }
}
