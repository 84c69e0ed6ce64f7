/*
 * Serializable run stats: run count, best score, coins and received bonus Ids.
 */
using System.Collections.Generic;

[System.Serializable]
public class UsrMikoti
{
    public int RunNum;
    public int MaxScore;
    public float TotalCoin;

    public List<int> ReceivedBonus = new List<int>(); // 取得済みボーナスの種類
    public UsrMikoti()
    {

    }
}
