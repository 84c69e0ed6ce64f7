/*
 * Row made of an Id and an Exp value, edited in an Odin table with a narrow Id column.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>必要経験値マスターデータ
/// </summary>
[Serializable]
public class MstExpEntity
{
    
    #region Master参照部
    [TableColumnWidth(50)] public int Id;
    public int Exp;
    #endregion

}
