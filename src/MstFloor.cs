/*
 * Asset of floor table rows; the lookup returns the first row with the given Id, or the default
 * value when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstFloor : ScriptableObject
{
    public List<MstFloorEntity> Entities;

    public MstFloorEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }
}
