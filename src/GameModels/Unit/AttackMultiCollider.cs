/*
 * Attack with several hit areas that are used in order. OnEnterLogic resets the index,
 * GetTargetUnits reads the damageable units inside the current area, and
 * AttackLogicAfterGetTargetUnits advances to the next area. Each hit deals SpPowRatio of the skill
 * power.
 */
using System.Collections.Generic;
using Unity.VisualScripting;
using static Enums;
using Veldarex.Ixveto.Utility;
using UnityEngine;

namespace GameModels.Unit
{
    public class AttackMultiCollider : AttackBase {
        //技の各当たり判定のリスト
        [SerializeField] public List<AttackArea> AttackAreas;

        /// <summary>
        /// Starts at 0 on each attack entry; once it passes the last area, GetTargetUnits returns
        /// an empty list.
        /// </summary>
        private int HitSeq; //当たり判定の順番を指すインデックス
        [SerializeField] private float SpPowRatio=0.5f;//スキルの威力を各当たり判定にかける値
      
        public override void Init(UnitCore unitCore, float attackCT, SymphonyManager symphonyManager)
        {
            _unitCore = unitCore;
            AttackCT = attackCT;
            _symphonyManager = symphonyManager;
            _seManager = SEManager.Instance;
            this.EnemySearchArea.gameObject.layer = _unitCore.TeamColor == TeamColor.TeamBlue ? 8 : 9;
            foreach (AttackArea attackArea in AttackAreas)
            {
                // Each hit area gets the same layer as the search area: 8 for the blue team, 9 for
                // the other.
                attackArea.gameObject.layer = _unitCore.TeamColor == TeamColor.TeamBlue ? 8 : 9;
            }
            InitPostLogic();
        }
        public override void OnEnterLogic()
        {
            HitSeq = 0;
        }

        protected override float GetSpPowRatio()
        {
            return SpPowRatio;
        }
        protected override List<UnitCore> GetTargetUnits()
        {
            List<UnitCore> ret = new List<UnitCore>();
            // An index past the end gives no targets, so extra hit events do nothing.
            if (!AttackAreas.IsUnityNull() && AttackAreas.Count > HitSeq)
            {
                foreach (var collider in AttackAreas[HitSeq].ColliderList)
                {
                    var targetUnitCore = collider.gameObject.GetComponent<UnitCore>();
                    if (targetUnitCore.DamageReceiver.IsDamageable())
                    {
                        ret.Add(targetUnitCore);
                    }
                }
              
            }
            return ret;
        }

        protected override void AttackLogicAfterGetTargetUnits()
        {
// Advances after targets are read, so the next hit uses the following area.
HitSeq++;
        }
    }
}
