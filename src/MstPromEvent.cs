/*
 * Prom event rows, fetched by Id or grouped by phase number.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstPromEvent : ScriptableObject
{
    public List<MstPromEventEntity> Entities;
    public MstPromEventEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }

    public List<MstPromEventEntity> GetByPhase(int phase)
    {
        // Builds a new list in table order, which is empty when no row has that phase.
        return Entities.Where(x => x.Phase == phase).ToList();
    }
}
