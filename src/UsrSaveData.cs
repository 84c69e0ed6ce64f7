/*
 * Serializable root of a player's saved state, covering progress, currencies, units, parties,
 * settings and prom data. Field initializers give a new save its starting values, and several
 * lists start empty so lookups on a fresh object do not meet null. Helper methods answer tutorial,
 * event and trophy queries directly from these lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class UsrSaveData
{
    public bool GameStarted;

    public int Exp;
    public int PlayerLevel = 1;
    public string PlayerName;

    public int Coin;
    public int ScoutTicket;
    public int ScoutTicketLv2;

    public int CurrentPartySeq = 1;

    public List<UsrUnit> UsrUnitList;
    public List<UsrParty> UsrBattlePartyList;
    public List<UsrTrophyNum> UsrTrophyNumList = new List<UsrTrophyNum>();
    public List<UsrSupportCard> UsrSupportCards;
    public List<int> PlayedTutorials = new List<int>();

    public UsrStages UsrStages;
    public UsrFloors UsrFloors;

    public List<UsrScout> UsrScouts = new List<UsrScout>();
    public bool HaveNewTrophyBonus;
    public int ScoutNumForLimit;

    public List<int> OpenedEmails = new List<int>();

    public float VolMst = -5;
    public float VolBgm;
    public float VolSe;
    public float VolVc;

    public Enums.Locale Lang;
    public List<int> PlayedEventIds = new List<int>();

    /// <summary>
    /// Both timestamps are local time captured when the object is constructed, written as 24-hour
    /// text.
    /// </summary>
    public string SaveDataDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    public string GameStartDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    public List<int> LastParadeUnits = new List<int>();

    public int WeekNum = 1;
    public int CurrentPromPartySeq = 1;
    public List<UsrPromParty> UsrPromPartyList;
    public int Followers = 3000;
    public int PromPoint = 0;
    public int PromTotalCoin = 0;
    public int PromRoomLevel = 1;
    public int PromRandSeed = 1234;
    public List<int> PromTiredUnits = new List<int>();
    public List<int> PromFireUnits = new List<int>();
    public List<UsrTweetHistory> PromTweetHistories = new List<UsrTweetHistory>();
    public List<string> ReceivedGiftCodes = new List<string>();
    public int LevResetPt;
    public int LevResetPtGetRemain = 3; // 初期値3 
    public UsrMikoti UsrMikoti = new UsrMikoti();

    public bool IsTutorialPlayed(Enums.Tutorial tutorial)
    {
        // Tutorials are stored by their enum's integer value, the same cast AddToPlayedTutorials
        // uses.
        return PlayedTutorials.Contains((int)tutorial);
    }

    public bool IsEventPlayed(int eventId)
    {
        // Event Ids are stored as given, with no enum cast.
        return PlayedEventIds.Contains(eventId);
    }

    public void AddToPlayedTutorials(Enums.Tutorial tutorial)
    {
        var id = (int)tutorial;
        // Adding only when absent keeps each tutorial Id at most once when it is added through
        // this method.
        if (!PlayedTutorials.Contains(id))
        {
            PlayedTutorials.Add(id);
        }
    }

    public int GetTrophyNum(Enums.TrophyType type)
    {
        // Reads the first entry of the type, and returns 0 when there is no such entry.
        return UsrTrophyNumList.FirstOrDefault(data => data.Type == type)?.Num ?? 0;
    }
}
