/*
 * Master-data row for one enemy spawn rule of a stage; several rows can share a StageId, each with
 * its own unit and timing. The timing fields are in seconds. SpawnCondBaseHpRatio is a fraction
 * from 0 to 1, so 0.5 stands for half of the ally base HP. Rank, FloorLimit and RandomAura are
 * stored alongside the spawn settings.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>ステージの敵データ
/// </summary>
[Serializable]
public class MstStageEnemyEntity
{   
    #region Master参照部    
    [TableColumnWidth(50)] public int Id;
    public int StageId;

    /// <summary>どのキャラを出すか</summary>
    public int MstUnitId;

    /// <summary>味方基地ダメージで勝利するボス敵か</summary>
    public bool IsBoss;

    /// <summary>スポーン開始条件、味方基地HPの割合（0〜1）</summary>
    public float SpawnCondBaseHpRatio;

    /// <summary>基地破壊準備状態に入った時にスポーン開始するか</summary>
    public bool SpawnOnFlagBroken;

    /// <summary>開始直後の最初のスポーン開始時刻</summary>
    public float SpawnStartSec;

    /// <summary>最後にスポーンする時刻</summary>
    public float SpawnEndSec;

    /// <summary>何秒おきに再スポーンさせるか</summary>
    public float SpawnLoopSec;
    
    /// <summary>出てくる時のレベル</summary>
    public int Level;
    
    /// <summary>出てくる時のオーラ</summary>
    public Enums.Aura Aura;
    
    /// <summary>出てくる時の陣形</summary>
    public Enums.Formation Formation;

    /// <summary>出てくる時のコストレンジ</summary>
    public Enums.CostRange CostRange;

    public int Rank;
    
    public int FloorLimit;

    public Enums.RandomAura RandomAura;
    
    #endregion

}
