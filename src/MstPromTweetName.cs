/*
 * Asset of prom tweet name rows; the lookup returns the first row with the given Id, or the
 * default value when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstPromTweetName : ScriptableObject
{
    public List<MstPromTweetNameEntity> Entities;
    public MstPromTweetNameEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }
}
