/*
 * Tweet rows, fetched by Id or returned as a season pool minus a given exclusion list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstPromTweet : ScriptableObject
{
    public List<MstPromTweetEntity> Entities;
    public MstPromTweetEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }

    public List<MstPromTweetEntity> GetTweetList(Enums.Season season, List<MstPromTweetEntity> excludeList)
    {
        return Entities
            .Where(data => data.CondSeason == season || data.CondSeason == Enums.Season.None)
            .Except(excludeList)
            .ToList();
    }
}
