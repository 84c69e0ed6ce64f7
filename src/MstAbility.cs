/*
 * Asset of ability table rows; the lookup returns the first row whose Id matches, or the default
 * value when none does.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstAbility : ScriptableObject
{
    public List<MstAbilityEntity> Entities;
    public MstAbilityEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }
}
