/*
 * Serializable user save record holding a list of cleared floor ids.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UsrFloors
{
    public List<int> UsrFloorCleared;
}
