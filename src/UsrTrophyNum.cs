/*
 * Serializable trophy count for one type; GetTrophyNum reads the first match.
 */
using System;

[Serializable]
public class UsrTrophyNum
{
    public Enums.TrophyType Type;
    public int Num;
}
