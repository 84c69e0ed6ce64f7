/*
 * Splits skill power evenly across hits, so a HitNum of 4 gives 0.25 per hit.
 */
using static Enums;
using Pooler;
using Veldarex.Ixveto.Utility;
using UnityEngine;


namespace GameModels.Unit
{
    public class AttackMultiHit : AttackWithEffect
    {
        [SerializeField] public int HitNum;//ヒット回数
        protected override float GetSpPowRatio()
        {
            return (float)1/HitNum;
        }
    }
}
