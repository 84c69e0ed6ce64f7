/*
 * Localization rows, looked up by numeric Id or by string key.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstLocalization : ScriptableObject
{
    public List<MstLocalizationEntity> Entities;

    public MstLocalizationEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }

    public string GetLocalizedText(string key)
    {
        var entity = Entities.FirstOrDefault(data => data.Key == key);
        
        // When keys repeat, the first row wins, and a missing key yields null rather than an
        // exception.
        return entity?.Text;
    }
}
