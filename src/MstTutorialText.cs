/*
 * Tutorial text rows keyed by tutorial Id plus a string key; the enum overloads cast to int and
 * forward to the int versions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstTutorialText : ScriptableObject
{

    public List<MstTutorialTextEntity> Entities;

    public MstTutorialTextEntity GetEntityFromIdAndKey(Enums.Tutorial tutorial, string key)
    {
        // The enum's integer value must equal the Id column for lookups to match.
        return GetEntityFromIdAndKey((int)tutorial, key);
    }

    public List<MstTutorialTextEntity> GetEntityListFromId(Enums.Tutorial tutorial)
    {
        return GetEntityListFromId((int)tutorial);
    }

    public MstTutorialTextEntity GetEntityFromIdAndKey(int id, string key)
    {
        return Entities.FirstOrDefault(data => data.Id == id && data.Key == key);
    }

    public List<MstTutorialTextEntity> GetEntityListFromId(int id)
    {
        // Returns all lines of one tutorial in table order.
        return Entities.Where(data => data.Id == id).ToList();
    }
}
