/*
 * Trophy bonus rows filtered by type and count, plus a total of every bonus that a count has
 * reached.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstTrophyBonus : ScriptableObject
{
    public List<MstTrophyBonusEntity> Entities;

    public MstTrophyBonusEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }

    public List<MstTrophyBonusEntity> GetEntities(Enums.TrophyType type)
    {
        return Entities.Where(data => data.Type == type).ToList();
    }

    public List<MstTrophyBonusEntity> GetEntitiesFromTypeAndNum(Enums.TrophyType type, int num)
    {
        // A row is reached when its TrophyNumCond is at or below num.
        return Entities.Where(data => data.Type == type && data.TrophyNumCond <= num).ToList();
    }

    public MstTrophyBonusEntity GetEntityFromTypeAndNum(Enums.TrophyType type, int num)
    {
        // Matches the exact threshold only, so a count that falls between thresholds returns the
        // default value.
        return Entities.FirstOrDefault(data => data.Type == type && data.TrophyNumCond == num);
    }

    public MstTrophyBonusEntity SumTrophyBonus(Enums.TrophyType type, int num)
    {
        // Starts from a fresh row and applies SumBonus once per reached row; thresholds 1, 5 and
        // 10 at num 6 add the first two.
        var res = new MstTrophyBonusEntity();

        foreach (var entity in GetEntitiesFromTypeAndNum(type, num))
        {
            res.SumBonus(entity);
        }

        return res;
    }
}
