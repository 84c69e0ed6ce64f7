/*
 * Master-data row for a mail message. Start, End and DispDate are stored as strings, Important is
 * a flag, Ticket, Coin and MstUnitId hold attached amounts and a unit id, and the title and
 * message come in default, ja, en and id forms.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class MstMailEntity
{
    
    #region Master参照部
    [TableColumnWidth(50)] public int Id;
    public string Start;
    public string End;
    public string DispDate;
    public bool Important;

    public int Ticket;
    public int Coin;
    public int MstUnitId;
    
    public string Title;
    public string Title_ja;
    public string Title_en;
    public string Title_id;

    public string Message;
    public string Message_ja;
    public string Message_en;
    public string Message_id;

    #endregion

}
