/*
 * Mail rows, fetched by Id or filtered to those whose date window covers now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExcelAsset(AssetPath = "Resources/MstData")]
public class MstMail : ScriptableObject
{
    public List<MstMailEntity> Entities;
    public MstMailEntity GetEntityFromId(int id)
    {
        return Entities.FirstOrDefault(data => data.Id == id);
    }
    public List<MstMailEntity> GetActiveMails()
    {
        var res = new List<MstMailEntity>();
        var now = DateTime.Now;

        foreach (var entity in Entities)
        {
            // The text dates are parsed with current culture settings, and text that does not
            // parse throws; both ends of the local-time window count as active.
            var start = DateTime.Parse(entity.Start);
            var end = DateTime.Parse(entity.End);
            
            if (start <= now && now <= end)
            {
                res.Add(entity);
            }
        }

        return res;
    }
}
