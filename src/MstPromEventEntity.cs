/*
 * Master-data row for a news event, holding a Phase, a Weight, impression and follower bonuses,
 * and localized news text.
 */
using System;

[Serializable]
public class MstPromEventEntity
{
    public int Id;
    
    public int Phase;
    
    public string News;
    public string News_ja;
    public string News_en;
    public string News_id;
    public int Weight;
    public float BonusImpress;
    public float BonusFollower;
}
