/*
 * Master-data row for a tweet: an author name and icon unit, a localized body, a Weight,
 * popularity and buzz range values, a season condition and ten float factors. Equality and hashing
 * use only Id, so rows with the same Id count as equal in sets, dictionaries and Distinct even if
 * their other fields differ.
 */
using System;

[Serializable]
public class MstPromTweetEntity : IEquatable<MstPromTweetEntity>
{
    public int Id;
    public string Name;
    public string Name_ja;
    public string Name_en;
    public string Name_id;
    public int IconUnitId;
    
    public string Body;
    public string Body_ja;
    public string Body_en;
    public string Body_id;
    
    public int Weight;
    
    public int Popularity;
    public int BuzzBaseMin;
    public int BuzzBaseMax;
    public Enums.Season CondSeason;

    public float Simple;
    public float Accurate;
    public float Cute;
    public float Cool;
    public float Locale;
    public float Season;
    public float Plan;
    public float Movie;
    public float Sound;
    public float Thumbnail;


    public bool Equals(MstPromTweetEntity obj)
    {
        return this.Id == obj.Id;
    }

    public override bool Equals(object obj)
    {
        // A null argument goes to object.Equals, which returns false for this non-null instance.
        if (obj == null) return base.Equals(obj);
        return (obj is MstPromTweetEntity) && Equals(obj as MstPromTweetEntity);
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
}
