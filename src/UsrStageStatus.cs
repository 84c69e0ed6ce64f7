/*
 * Serializable per-stage record of clears, attempts, trophy flag and clear time.
 */
using System;

[Serializable]
public class UsrStageStatus
{
    public int MstFloorId;
    public int MstStageId;
    public int ClearedNum;
    public int ChallengedNum;
    public bool TrophyGot;
    public float ClearTimeSec;
}
