/*
 * Row for one room level, holding a CondStageId, a Cost and a DeskNum count, shown in an Odin
 * table.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>関係者用プロマネ部屋のレベルとコストマスターデータ
/// </summary>
[Serializable]
public class MstPromRoomLevelEntity
{
    #region Master参照部
    [TableColumnWidth(50)] public int Id;
    public int CondStageId;
    public int Cost;
    public int DeskNum;
    #endregion


}
