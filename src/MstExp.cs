/*
 * Asset of experience table rows; the level argument is compared against each row's Id, returning
 * the first match or the default value.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstExp : ScriptableObject
{
    public List<MstExpEntity> Entities;
    public MstExpEntity GetEntityFromLevel(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }
}
