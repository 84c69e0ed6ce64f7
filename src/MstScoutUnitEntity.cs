/*
 * Row linking a GachaId to a UnitId, with a PercentWeight and a Rank.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>スカウトでどのキャラが出るかマスターデータ
/// </summary>
[Serializable]
public class MstScoutUnitEntity
{
    #region Master参照部
    [TableColumnWidth(50)] public int Id;
    public int GachaId;
    public int UnitId;
    public int PercentWeight;
    public int Rank;
    #endregion
}
