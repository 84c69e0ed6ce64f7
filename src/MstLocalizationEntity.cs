/*
 * Master-data row that maps a Key to a default Text, with the ja, en and id translations kept in
 * separate fields.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

[Serializable]
public class MstLocalizationEntity
{   
    #region Master参照部    
    [TableColumnWidth(50)] public int Id;
    public string Key;
    public string Text;
    #endregion
    
    #region Master拡張データ部
    public string ja;
    public string en;
    public string id;
    #endregion

}
