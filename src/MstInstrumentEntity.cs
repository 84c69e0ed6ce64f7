/*
 * Master-data row for an instrument: its InstrumentType, a float Power, an image file name, and
 * name and description text each in a default field plus ja, en and id variants.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class MstInstrumentEntity
{
    [TableColumnWidth(50)] public int Id;
    public Enums.InstrumentType Type;

    public string Name;
    public string Name_ja;
    public string Name_en;
    public string Name_id;

    public float Power;

    public string Description;
    public string Description_ja;
    public string Description_en;
    public string Description_id;

    public string ImgFileName;
}
