/*
 * Master-data row for one scout option. It holds a localized name and description, a Ticket count,
 * a CondStageId, and the SelectableTicketNum described below, shown in an Odin table.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>スカウトマスターデータ
/// </summary>
[Serializable]
public class MstScoutEntity
{
    #region Master参照部
    [TableColumnWidth(50)] public int Id;
    
    public string Name;
    public string Name_ja;
    public string Name_en;
    public string Name_id;

    public string Description;
    public string Description_ja;
    public string Description_en;
    public string Description_id;


    public int Ticket;
    
    public int CondStageId;

    /// <summary>どれだけチケットを使うか１０枚以下でスカウト催促してくるか</summary>
    public int SelectableTicketNum;
    #endregion


}
