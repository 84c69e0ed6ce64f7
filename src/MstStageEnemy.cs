/*
 * Enemy rows keyed by stage Id, queried for the full list, for a flag-triggered spawn, or for the
 * deepest floor limit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstStageEnemy : ScriptableObject
{
    public List<MstStageEnemyEntity> Entities;

    public List<MstStageEnemyEntity> GetEntitiesFromStageId(int stageId)
    {
        return Entities.Where(data => data.StageId == stageId).ToList();
    }

    /// <summary>
    /// サブフラグを持つかどうか
    /// </summary>
    /// <param name="stageId"></param>
    /// <returns></returns>
    public bool HasSubFlagTrigger(int stageId)
    {
        // Also returns false when the stage has no rows.
        return Entities.Any(data => data.StageId == stageId && data.SpawnOnFlagBroken);
    }

    /// <summary>
    /// ステージの中で最も深い指定層の深度を取得する
    /// </summary>
    /// <param name="stageId"></param>
    /// <returns></returns>
    public int GetMaxFloorLimit(int stageId)
    {
        // The stage needs at least one row, since Max over no rows throws.
        return Entities.Where(data => data.StageId == stageId).Max(data => data.FloorLimit);
    }
}
