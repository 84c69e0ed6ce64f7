/*
 * Plain data holder describing one unit to spawn: which unit, with what stats, team and position.
 * It also carries fields for when and under which conditions the unit appears, and it has no
 * behaviour.
 */
using UnityEngine;

namespace GameModels.Unit
{
    public class SpawnInfo
    {
        public MstUnitEntity MstUnitEntity;
    	public int UsrUnitId;
        public Enums.InstrumentType InstrumentType;
        public Enums.TeamColor TeamColor;
    	public Vector3 SpawnPos;
        public Parameter Parameter;
    	public int PreparedSeq;
        public bool IsBoss;
        public float SpawnCondBaseHpRatio;
        public bool SpawnOnFlagBroken;
        public float SpawnStartSec;
        public float SpawnEndSec;
        public float SpawnLoopSec;
        public int Level;
        public Enums.Aura Aura;
        public float AbilityMoveSpeedRatio;
    }
}
