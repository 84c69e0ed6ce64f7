using Plugins.IxvetoPlugins.IxvetoUtility;
using Enums;
using Pooler;
using Veldarex.Ixveto.Utility;
using UnityEngine;


namespace Unit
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
