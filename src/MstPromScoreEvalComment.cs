/*
 * Score comment rows, found by string key or by Id; each lookup returns the first match or the
 * default value.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstPromScoreEvalComment : ScriptableObject
{
    public List<MstPromScoreEvalCommentEntity> Entities;
    
    public MstPromScoreEvalCommentEntity GetByKey(string key)
    {
        // Key comparison is exact and case-sensitive.
        return Entities.FirstOrDefault(data => data.Key == key);
    }

    public MstPromScoreEvalCommentEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }
}
