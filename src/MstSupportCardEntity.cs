/*
 * Master-data row for a support card: a localized name and description, an integer Power, and
 * float Duration and CoolTime values.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class MstSupportCardEntity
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
    
    public int Power;
    public float Duration;
    public float CoolTime;
    #endregion
}
