/*
 * Master-data row for a floor: its FloorType, a name in a default field plus ja, en and id, a
 * CondFloorId, and coin, ticket, unit and support card bonus values.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class MstFloorEntity
{

    [TableColumnWidth(50)] public int Id;
    public Enums.FloorType FloorType;
    
    public string FloorName;
    public string FloorName_ja;
    public string FloorName_en;
    public string FloorName_id;

    public int CondFloorId;
    public int BonusCoin;
    public int BonusTicket;
    public int BonusMstUnitId;
    public int BonusMstSuppCardId;
    
}
