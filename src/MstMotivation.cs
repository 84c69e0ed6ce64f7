/*
 * Asset of motivation rows, looked up by Level instead of Id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstMotivation : ScriptableObject
{
    public List<MstMotivationEntity> Entities;
    /// <summary>
    /// モチベーションを取得する
    /// </summary>
    /// <param name="lev"></param>
    /// <returns></returns>
    public MstMotivationEntity GetEntityFromLevel(int lev)
    {
        // Returns the first row with that Level, or the default value when no row has it.
        return Entities.FirstOrDefault(data => data.Level == lev);
    }
}
