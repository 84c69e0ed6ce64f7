/*
 * Asset of hint rows, fetched by Id or picked at random by level.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstHint : ScriptableObject
{
    public List<MstHintEntity> Entities;

    // IDで取得
    public MstHintEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }

    // 条件に合致したヒントの中からランダムで取得
    public MstHintEntity GetRandomHint(int playerLevel)
    {
        var candidates = Entities
            .Where(data => data.LevelCond <= playerLevel)
            .ToArray();

        // The int overload excludes its upper bound: hints at levels 1, 3 and 5 with playerLevel 3
        // give index 0 or 1.
        var randIndex = UnityEngine.Random.Range(0, candidates.Length);

        return candidates[randIndex];
    }
}
