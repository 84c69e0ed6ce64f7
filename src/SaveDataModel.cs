/*
 * Builds UsrSaveData instances: a fresh starting save for a new player and, once when the class is
 * first used, a separate debug save kept in DebugUsrSaveData. GetNewUserData creates new lists on
 * every call, so each returned save can be changed without affecting any other. The static
 * constructor runs before the first access to either member, so DebugUsrSaveData is already filled
 * when it is read.
 */
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;

public static class SaveDataModel
{

    // デバッグ用
    public static UsrSaveData DebugUsrSaveData;


    public static UsrSaveData GetNewUserData()
    {

        // The starting units get UsrUnitId 1 to 3, and the party lists below refer to these
        // UsrUnitIds, not to master unit ids. A change here must be mirrored in those lists.
        // PlayerLevel 1 and the Level trophy count of 1 set further down start in step.
        return new UsrSaveData()
        {
            PlayerName = "",
            PlayerLevel = 1,
            UsrUnitList = new List<UsrUnit>(){
                new UsrUnit{UsrUnitId = 1, MstUnitId = Const.PEKOMON_MST_ID, Level = 1, MstAbilityIdList = new List<int>() }, // ぺこモン
                new UsrUnit{UsrUnitId = 2, MstUnitId = Const.DANINSAN_MST_ID, Level = 1, MstAbilityIdList = new List<int>() }, // だんいんさん
                new UsrUnit{UsrUnitId = 3, MstUnitId = Const.ELFRIEND_MST_ID, Level = 1, MstAbilityIdList = new List<int>() }, // エルフレンド
            },
            UsrBattlePartyList = new List<UsrParty> {
                new UsrParty() {
                    // All five battle parties start the same, holding units 1, 2 and 3 and the
                    // same support card. That card is also the only entry in UsrSupportCards, so
                    // each party references a card the player owns. CurrentPartySeq must match one
                    // of these UsrPartySeq values, as must CurrentPromPartySeq for the promotion
                    // parties.
                    UsrPartySeq = 1,
                    PartyUnitIdList = new List<int>() { 1, 2, 3 },
                    UsrSupportCardList = new List<UsrSupportCard>() { new UsrSupportCard() { MstSupportCardId = 7002 } },
                },
                new UsrParty() {
                    UsrPartySeq = 2,
                    PartyUnitIdList = new List<int>() { 1, 2, 3 },
                    UsrSupportCardList = new List<UsrSupportCard>() { new UsrSupportCard() { MstSupportCardId = 7002 } },
                },
                new UsrParty() {
                    UsrPartySeq = 3,
                    PartyUnitIdList = new List<int>() { 1, 2, 3 },
                    UsrSupportCardList = new List<UsrSupportCard>() { new UsrSupportCard() { MstSupportCardId = 7002 } },
                },
                new UsrParty() {
                    UsrPartySeq = 4,
                    PartyUnitIdList = new List<int>() { 1, 2, 3 },
                    UsrSupportCardList = new List<UsrSupportCard>() { new UsrSupportCard() { MstSupportCardId = 7002 } },
                },
                new UsrParty() {
                    UsrPartySeq = 5,
                    PartyUnitIdList = new List<int>() { 1, 2, 3 },
                    UsrSupportCardList = new List<UsrSupportCard>() { new UsrSupportCard() { MstSupportCardId = 7002 } },
                },
            },
            UsrSupportCards = new List<UsrSupportCard>() { new UsrSupportCard() { MstSupportCardId = 7002 } },
            CurrentPartySeq = 1,
            UsrFloors = new UsrFloors() { UsrFloorCleared = new List<int>() },
            UsrStages = new UsrStages() { UsrStageStatusList = new List<UsrStageStatus>(), UsrStageFirstCleared = new List<int>() },
            VolMst = -5f, VolBgm = 0f, VolSe = 0f, VolVc = 0f,
            UsrTrophyNumList = new List<UsrTrophyNum>() { new UsrTrophyNum() { Type = Enums.TrophyType.Level, Num = 1 } },
            UsrPromPartyList = new List<UsrPromParty>()
            {
                new UsrPromParty() { UsrPartySeq = 1, PartyUnitIdList = new List<int>() { 1, 2 } },
                new UsrPromParty() { UsrPartySeq = 2, PartyUnitIdList = new List<int>() { 1, 2 } },
                new UsrPromParty() { UsrPartySeq = 3, PartyUnitIdList = new List<int>() { 1, 2 } },
            },
            CurrentPromPartySeq = 1,
            WeekNum = 1,
            PromRoomLevel = 1,
            Followers = 3000,
        };
    }

    // ユーザーデータ初期化
    static SaveDataModel()
    {
        // Debug save: only the members set below get values, and the rest stay as UsrSaveData
        // construction leaves them.
        var _usrSaveData = new UsrSaveData();

        #region ユニットリスト

        // Unlike the new-user units, these have no MstAbilityIdList.
        _usrSaveData.UsrUnitList = new List<UsrUnit>(){
            new UsrUnit{UsrUnitId = 1, MstUnitId = 1, Level = 1 }, // トピリア 
            new UsrUnit{UsrUnitId = 2, MstUnitId = 2, Level = 1 }, // キロリア
            new UsrUnit{UsrUnitId = 3, MstUnitId = 8, Level = 1 } // ミナト
        };
        #endregion

        #region パーティ
        // The debug save has a single battle party, so CurrentPartySeq 1 is its only valid choice.
        _usrSaveData.UsrBattlePartyList = new List<UsrParty> {
            new UsrParty() { UsrPartySeq = 1, PartyUnitIdList = new List<int>() { 1, 2, 3 } },
        };
        _usrSaveData.CurrentPartySeq = 1;
        #endregion

        #region ステージステータス
        // Stages 1 and 2 start as challenged and cleared once, so the StageModel checks report
        // them as cleared. MstFloorId is left unset on these records.
        _usrSaveData.UsrStages = new UsrStages() {
            UsrStageStatusList = new List<UsrStageStatus>() {
                new UsrStageStatus { MstStageId = 1, ClearedNum = 1, ChallengedNum = 1 },
                new UsrStageStatus { MstStageId = 2, ClearedNum = 1, ChallengedNum = 1 },
            }
        };
        _usrSaveData.UsrFloors = new UsrFloors() { UsrFloorCleared = new List<int>() };
        #endregion

        #region チュートリアル
        // Starts with no played tutorial ids.
        _usrSaveData.PlayedTutorials = new List<int>() {};
        #endregion


        // This static field is filled only once, so every reader shares the same instance and sees
        // the others' changes.
        DebugUsrSaveData = _usrSaveData;
    }
}
