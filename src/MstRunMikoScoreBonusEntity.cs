/*
 * Id doubles as a score value: ULMikoRunClear passes it as the node's Score, with TicketNum as the
 * ticket count.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>走れみっこスコア獲得ボーナスマスターデータ
/// </summary>
[Serializable]
public class MstRunMikoScoreBonusEntity
{
    
    #region Master参照部
    [TableColumnWidth(50)] public int Id;
    public int TicketNum;
    #endregion


}
