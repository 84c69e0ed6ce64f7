/*
 * Master-data row for one ability. AbilityModel reads AbilityType to choose the effect, Rarity for
 * the draw weight and Ratio as the amount.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;


[Serializable]
public class MstAbilityEntity
{
    [TableColumnWidth(50)] public int Id;
    public Enums.AbilityType AbilityType;
    public int Rarity;
    public float Ratio;
    
    public string Name;
    public string Name_ja;
    public string Name_en;
    public string Name_id;

}
