/*
 * Scout unit rows grouped by gacha Id, optionally narrowed to one rank.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstScoutUnit : ScriptableObject
{
    public List<MstScoutUnitEntity> Entities;

    /// <summary>
    /// ガチャIDのエンティティを取得
    /// </summary>
    /// <returns></returns>
    public List<MstScoutUnitEntity> GetEntityFromGachaId(int id)
    {
        // Returns every row of the gacha in table order, or an empty list when there are none.
        return Entities.Where(data => data.GachaId == id).ToList();
    }

    public List<MstScoutUnitEntity> GetEntityFromGachaIdAndRank(int id, int rank)
    {
        // A row must match both the gacha and the rank.
        return Entities.Where(data => data.GachaId == id && data.Rank == rank).ToList();
    }
}
