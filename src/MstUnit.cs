/*
 * Wraps the unit master table imported from Excel as a Unity asset and answers lookups over its
 * entity list: by Id, by unit division, and by fixed groups of divisions sorted by rank.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

// テーブル名
[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstUnit : ScriptableObject
{
    public List<MstUnitEntity> Entities;

    public MstUnitEntity GetEntityFromId(int id) {
        // Returns null when no entry has the Id.
        return Entities.FirstOrDefault(data => data.Id == id);
    }

    public List<MstUnitEntity> GetEntitiesByDivision(Enums.UnitDivision division) {
        return Entities.Where(data => data.UnitDivision == division).ToList();
    }

    public List<MstUnitEntity> GetCharacterAndMascot() {
        // OrderBy is a stable sort, so units of equal Rank keep their table order.
        return Entities.Where(data => data.UnitDivision == Enums.UnitDivision.Character || data.UnitDivision == Enums.UnitDivision.Mascot).OrderBy(data => data.Rank).ToList();
    }
    
    public List<MstUnitEntity> GetAllBasicUnit() {
        return Entities.Where(data => data.UnitDivision == Enums.UnitDivision.Character || data.UnitDivision == Enums.UnitDivision.Mascot || data.UnitDivision == Enums.UnitDivision.Monster).OrderBy(data => data.Rank).ToList();
    }
}
