/*
 * Master-data row for one BGM track, holding an id, a file name, a Japanese song title and a
 * credit string.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.Serialization;

[Serializable]
public class MstBgmEntity
{   
    #region Master参照部    
    [TableColumnWidth(50)] public int Id;
    public string FileName;
    public string SongNameJp;
    #endregion
    
    #region Master拡張データ部
    public string Credit;
    #endregion
    
}
