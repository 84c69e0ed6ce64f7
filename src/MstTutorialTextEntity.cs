/*
 * Master-data row for a tutorial line, keyed by a Key string. It holds an IconId plus a Name and a
 * Text, each in default, ja, en and id forms.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class MstTutorialTextEntity
{
    #region Master参照部
    [TableColumnWidth(50)] public int Id;
    public string Key;
    public int IconId;
    
    public string Name;
    public string Name_ja;
    public string Name_en;
    public string Name_id;
    
    public string Text;
    public string Text_ja;
    public string Text_en;
    public string Text_id;
    #endregion
    
}
