/*
 * Master-data row of trophy bonuses. Each row carries a Type, a TrophyNumCond count, volt speed
 * and initial bonuses, and HP, power, defense and knockback ratio bonuses per colour. SumBonus
 * lets one instance serve as a running total over many rows.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class MstTrophyBonusEntity
{
    #region Master参照部
    [TableColumnWidth(50)] public int Id;
    public Enums.TrophyType Type;
    public int TrophyNumCond;
    public float VltSpdBonus;
    public int VltInitialBonus;

    public float HpRatioBonus;

    public float PowerRatioBonus;
    public float BluePowerRatioBonus;
    public float BlueDefenseRatioBonus;
    public float BlueKnockRatioBonus;

    public float RedPowerRatioBonus;
    public float RedDefenseRatioBonus;
    public float RedKnockRatioBonus;
    
    public float BlackPowerRatioBonus;
    public float BlackDefenseRatioBonus;
    public float BlackKnockRatioBonus;
    
    public float GoldPowerRatioBonus;
    public float GoldDefenseRatioBonus;
    public float GoldKnockRatioBonus;
    #endregion
    
    #region Public Method

    /// <summary>
    /// Adds every bonus field of bonusEntity into this instance and returns this, so calls can be
    /// chained. The receiver is changed in place, not copied. For example, starting from a new
    /// instance and summing rows with HpRatioBonus 0.05 and 0.1 leaves 0.15.
    /// </summary>
    public MstTrophyBonusEntity SumBonus(MstTrophyBonusEntity bonusEntity)
    {
        // The identity fields are overwritten on every call (Id 0, Type Total, TrophyNumCond 0),
        // marking the result as an aggregate; the receiver's own Id and Type are lost after the
        // first sum.
        Id = 0;
        Type = Enums.TrophyType.Total;
        TrophyNumCond = 0;
        VltSpdBonus += bonusEntity.VltSpdBonus;
        VltInitialBonus += bonusEntity.VltInitialBonus;
        HpRatioBonus += bonusEntity.HpRatioBonus;
        PowerRatioBonus += bonusEntity.PowerRatioBonus;
        BluePowerRatioBonus += bonusEntity.BluePowerRatioBonus;
        BlueDefenseRatioBonus += bonusEntity.BlueDefenseRatioBonus;
        BlueKnockRatioBonus += bonusEntity.BlueKnockRatioBonus;
        RedPowerRatioBonus += bonusEntity.RedPowerRatioBonus;
        RedDefenseRatioBonus += bonusEntity.RedDefenseRatioBonus;
        RedKnockRatioBonus += bonusEntity.RedKnockRatioBonus;
        BlackPowerRatioBonus += bonusEntity.BlackPowerRatioBonus;
        BlackDefenseRatioBonus += bonusEntity.BlackDefenseRatioBonus;
        BlackKnockRatioBonus += bonusEntity.BlackKnockRatioBonus;
        GoldPowerRatioBonus += bonusEntity.GoldPowerRatioBonus;
        GoldDefenseRatioBonus += bonusEntity.GoldDefenseRatioBonus;
        GoldKnockRatioBonus += bonusEntity.GoldKnockRatioBonus;

        return this;
    }

    #endregion

}
