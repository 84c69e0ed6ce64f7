/*
 * Master-data row defining a unit: division, rank, localized name and description, unlock stage,
 * instrument, season, attack, target and formation kinds, cost and timing values, and initial HP
 * and power with GrowthHP and GrowthPower. It also holds defense, penetration, knockback and
 * per-colour attack, defense and knockback factors. Its localized fields use a _jp suffix where
 * other rows use _ja.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>ユニットマスターデータ
/// </summary>
[Serializable]
public class MstUnitEntity
{
    
    #region Master参照部
    [TableColumnWidth(50)] public int Id;
    public Enums.UnitDivision UnitDivision;
    public int Rank;
    
    public string Name;
    public string Name_jp;
    public string Name_en;
    public string Name_id;
    
    public string Description;
    public string Description_jp;
    public string Description_en;
    public string Description_id;
    
    
    public int UnlockCondStageId;
    public Enums.InstrumentType InstrumentType;
    public Enums.Season Season;
    public Enums.AttackType AttackType;
    public Enums.Formation Formation;
    public float AtkScoreAdjust;
    public int Cost;
    public float CoolTime;
    public float WalkSpeed;
    public Enums.AttackTargetType AtkTargetType;
    public float AtkDuration;
    public float BuffTime;
    
    public int InitialHP;
    public int InitialPower;
    public float Defense;
    public float Penetration;
    public float KnockbackRatio;
    public int GrowthHP;
    public int GrowthPower;
    
    public float BlueAttack;
    public float BlueDefense;
    public float BlueKnock;
    public float RedAttack;
    public float RedDefense;
    public float RedKnock;
    public float BlackAttack;
    public float BlackDefense;
    public float BlackKnock;
    public float GoldAttack;
    public float GoldDefense;
    public float GoldKnock;
    #endregion

}
