/*
 * Pushes a unit along x with a one-second DOTween move away from its team's side, and can stop
 * that push partway.
 */
using DG.Tweening;
using UnityEngine;

namespace GameModels.Unit
{
    // ノックバックを管理する
    public class KnockBackManager
    {
        private UnitCore UnitCore;
        private Sequence sequence;

        public KnockBackManager(UnitCore unitCore)
        {
            UnitCore = unitCore;
        }

        public void KnockBack(float knockBackPower)
        {
            // Red moves toward smaller x and the others toward larger: at x 3 with power 2, red
            // ends at 1 and blue at 5.
            float dir = UnitCore.TeamColor == Enums.TeamColor.TeamRed ? 1f : -1f;
            float dstX = UnitCore.transform.position.x - knockBackPower * dir;
            float duration = 1f;
            // Killing the old sequence keeps two pushes from fighting over x.
            sequence?.Kill();
            sequence = DOTween.Sequence()
                .Append(UnitCore.transform.DOMoveX(dstX, duration));
        }

        public void ReturnFromKnockBack()
        {
            sequence?.Kill();
        }
    }
}
