/*
 * State logic whose attack completion knocks the unit out instead of running the base completion
 * handling.
 */
using Spine;
using UnityEngine;


/// <summary>
/// 攻撃完了時に自死する挙動を持つStateLogic
/// </summary>
public class StateLogicSSRB : GameModels.Unit.UnitStateLogicBase
{
    /// <summary>
    /// 攻撃完了時に自死
    /// </summary>
    public override void AttackOnSpineComplete(TrackEntry trackEntry)
    {
        this.UnitCore.KnockOut.KnockedOut(true, false);
    }
}
