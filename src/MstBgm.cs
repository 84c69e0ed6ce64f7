/*
 * Asset of BGM table rows; the lookup returns the first row whose Id matches, or the default value
 * when none does.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstBgm : ScriptableObject
{
    public List<MstBgmEntity> Entities;

    public MstBgmEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }
}
