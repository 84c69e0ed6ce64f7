/*
 * Row holding an Id, a Level, a MotivSpdBonus speed factor and a VoltMax flag, shown in an Odin
 * table.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>モチベーション状態マスターデータ
/// </summary>
[Serializable]
public class MstMotivationEntity
{
    #region Master参照部
    [TableColumnWidth(50)] public int Id;
    
    
    public int Level;
    public float MotivSpdBonus;
    public bool VoltMax;
    #endregion

}
