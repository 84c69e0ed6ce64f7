/*
 * Prom direction rows, fetched by Id or grouped by type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstPromDirection : ScriptableObject
{
    public List<MstPromDirectionEntity> Entities;
    public MstPromDirectionEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }

    public List<MstPromDirectionEntity> GetByType(Enums.PromDirectionType type)
    {
        // Builds a new list in table order, which is empty when no row has the type.
        return Entities.Where(data => data.Type == type).ToList();
    }
}
