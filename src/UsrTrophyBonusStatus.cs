/*
 * Serializable trophy bonus state: bonus Id, trophy type and viewed flag.
 */
using System;

[Serializable]
public class UsrTrophyBonusStatus
{
    public int MstTrophyBonusId;
    public Enums.TrophyType TrophyType;
    public bool Viewed;
}
