/*
 * Master-data row for a hint, holding a LevelCond value and the hint text in a default field plus
 * ja, en and id variants.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class MstHintEntity
{
    [TableColumnWidth(50)] public int Id;
    public int LevelCond;
    
    public string Hint;
    public string Hint_ja;
    public string Hint_en;
    public string Hint_id;
}
