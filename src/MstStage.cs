/*
 * Stage rows, looked up by Id or listed per floor in three ways: sorted by Id, key stages only, or
 * as a prerequisite tree flattened in visit order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstStage : ScriptableObject
{
    public List<MstStageEntity> Entities;
    public MstStageEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }

    public List<MstStageEntity> GetEntitiesFromFloorId(int floorId)
    {
        // The result is sorted ascending by Id, whatever the table order.
        return Entities.Where(data => data.FloorId == floorId).OrderBy(data => data.Id).ToList();
    }

    /// <summary>
    /// ノードの表示で使用する関数
    /// </summary>
    /// <param name="floorId"></param>
    /// <returns></returns>
    public List<MstStageEntity> GetKeyStageListFromFloorId(int floorId)
    {
        var res = new List<MstStageEntity>();

        foreach (var entity in this.Entities)
        {
            if (entity.FloorId != floorId) continue;
            // Key stages keep table order and are not sorted.
            if (!entity.KeyStage) continue;

            res.Add(entity);
        }

        return res;
    }

    public List<MstStageEntity> GetSequentialStageListFromFloorId(int floorId)
    {
        // Roots are the floor's stages whose CondStageId is 0, and each root starts its own
        // subtree.
        var parentStages = Entities
            .Where(data => data.FloorId == floorId && data.CondStageId == 0)
            .ToList();

        var res = new List<MstStageEntity>();

        foreach (var stage in parentStages)
        {
            GetStageTree(res, floorId, stage);
        }

        return res;
    }

    /// <summary>
    /// Walks depth-first in pre-order, adding a stage before the stages whose CondStageId names it;
    /// A(1, root), B(2→1), C(3→1) and D(4→2) give A, B, D, C.
    /// </summary>
    private void GetStageTree(List<MstStageEntity> stageTree, int floorId, MstStageEntity parentStage)
    {
        stageTree.Add(parentStage);

        var childStages = Entities
            .Where(data => data.FloorId == floorId && data.CondStageId == parentStage.Id)
            .ToList();

        foreach (var stage in childStages)
        {
            GetStageTree(stageTree, floorId, stage);
        }
    }
}
