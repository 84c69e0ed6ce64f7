/*
 * Score bonus rows whose Id doubles as the score threshold, listed either sorted or filtered to
 * bonuses that are reached but not yet received.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstRunMikoScoreBonus : ScriptableObject
{
    public List<MstRunMikoScoreBonusEntity> Entities;
    public MstRunMikoScoreBonusEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }

    public List<MstRunMikoScoreBonusEntity> GetSortedAll()
    {
        return Entities.OrderBy(x => x.Id).ToList();
    }

    public List<MstRunMikoScoreBonusEntity> GetUnReceivedBonus(int score, List<int> received)
    {
        // With Ids 100, 200 and 300 and a score of 250, bonuses 100 and 200 are reached; a
        // received list of [100] then leaves only 200.
        var achievements = Entities.Where(data => data.Id <= score).ToList();
        var res = new List<MstRunMikoScoreBonusEntity>();

        // The output keeps table order, not Id order.
        foreach (var bonus in achievements)
        {
            if (received.Contains(bonus.Id)) continue;
            
            res.Add(bonus);
        }

        return res;
    }
}
