/*
 * Asset of instrument table rows; the lookup returns the first row with the given Id, or the
 * default value when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstInstrument : ScriptableObject
{
    public List<MstInstrumentEntity> Entities;

    public MstInstrumentEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }
}
