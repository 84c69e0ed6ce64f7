/*
 * Master-data row for a name in default, ja, en and id forms, with an IconUnitId.
 */
using System;

[Serializable]
public class MstPromTweetNameEntity
{
    public int Id;
    public string Name;
    public string Name_ja;
    public string Name_en;
    public string Name_id;
    public int IconUnitId;
}
