/*
 * Holds the unit level master table and totals its coin costs.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

// テーブル名
[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstUnitLevel : ScriptableObject
{
    public List<MstUnitLevelEntity> Entities;

    public MstUnitLevelEntity GetEntityFromId(int id) {
        return Entities.FirstOrDefault(data => data.Id == id);
    }

    public int GetTotalCoinCost(int currLevel) {
        // Sums CoinCost of every entry whose Id is below currLevel, e.g. currLevel 3 adds Ids 1
        // and 2; currLevel 1 or lower gives 0.
        return Entities.Where(data => data.Id < currLevel).Sum(data => data.CoinCost);
    }
}
