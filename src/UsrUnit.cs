/*
 * Serializable owned unit: Ids, level, limit break and ability Id list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UsrUnit
{
    public int UsrUnitId;
    public int MstUnitId;
    public int Level;
    public int LimitBreak;
    public List<int> MstAbilityIdList = new List<int>();
}
