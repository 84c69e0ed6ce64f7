/*
 * Serializable owned support card: its table Id and limit break level.
 */
using System;

[Serializable]
public class UsrSupportCard
{
    public int MstSupportCardId;
    public int LimitBreak;
}
