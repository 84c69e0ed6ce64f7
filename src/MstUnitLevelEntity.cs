/*
 * Row pairing a level Id with a CoinCost value, shown in an Odin table.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>ユニットレベルマスターデータ
/// </summary>
[Serializable]
public class MstUnitLevelEntity
{
    #region Master参照部
    [TableColumnWidth(50)] public int Id;
    
    public int CoinCost;
    #endregion

}
