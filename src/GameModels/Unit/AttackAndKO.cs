/*
 * Overrides the post-attack hook to call SetState(false) on the unit's own DamageReceiver.
 */
using UnityEngine;
using DG.Tweening;

namespace GameModels.Unit
{
    public class AttackAndKO : AttackBase
    {
        protected override void AttackPostLogic()
        {
            _unitCore.DamageReceiver.SetState(false);
        }
    }
}
