/*
 * Reads and updates stage and floor progress kept in a UsrSaveData, combining it with the stage,
 * floor and unit master tables. Progress is stored as per-stage UsrStageStatus records found by
 * MstStageId, plus a list of cleared floor ids. A stage counts as cleared when its record has
 * ClearedNum above zero. Floor clearing, the challengeable stage list and the story check all
 * build on that rule. The master data manager is fetched from its singleton on first need and then
 * cached in a static field shared by all methods.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.VisualScripting;

public static class StageModel
{
    public static MasterDataManager MasterDataManager = null;

    public static UsrStageStatus GetOrCreateStageStatus(UsrSaveData saveData, MstStageEntity mstStageEntity)
    {
        // A record is created and appended on first request, so later lookups and the save itself
        // return that same object. Callers update the counters on the returned instance.
        var _stageStatus = saveData.UsrStages.UsrStageStatusList.FirstOrDefault(data => data.MstStageId == mstStageEntity.Id);

        if (_stageStatus == null) {
            _stageStatus = new UsrStageStatus() { MstFloorId = mstStageEntity.FloorId, MstStageId = mstStageEntity.Id };
            saveData.UsrStages.UsrStageStatusList.Add(_stageStatus);
        }

        return _stageStatus;
    }


    public static bool CheckStageClearedFlag(UsrSaveData saveData, int stageId)
    {
        // A missing record and a record with ClearedNum 0 both read as not cleared.
        return saveData.UsrStages.UsrStageStatusList.FirstOrDefault(data => data.MstStageId == stageId && data.ClearedNum > 0) != null;
    }


    public static bool CheckStageChallengedFlag(UsrSaveData saveData, int stageId)
    {
        // Same rule as the cleared check, using ChallengedNum.
        return saveData.UsrStages.UsrStageStatusList.FirstOrDefault(data => data.MstStageId == stageId && data.ChallengedNum > 0) != null;
    }


    public static bool IsFloorCleared(UsrSaveData saveData, int floorId)
    {
        // True if the id occurs anywhere in the cleared list.
        return saveData.UsrFloors.UsrFloorCleared.Count(data => data == floorId) > 0;
    }


    public static bool UpdateFloorClearStatus(UsrSaveData saveData, int floorId, MstFloorEntity floorEntity = null)
    {
        MasterDataManager ??= SingletonMonoBehaviour<MasterDataManager>.Instance;

        // floorEntity is used only to confirm the id exists. With an unknown id the method logs
        // and returns false without touching the save.
        floorEntity ??= MasterDataManager.MstFloor.GetEntityFromId(floorId);
        if(floorEntity == null) {
            Debug.LogError("Invalid floor id:"+ floorId);
            return false;
        }

        var _keyStageList = MasterDataManager.MstStage.GetKeyStageListFromFloorId(floorId);
        // Starts as true, so a floor with no key stages counts as cleared.
        bool _floorClearedFlag = true;

        foreach (var _mstStageEntity in _keyStageList)
        {
            // The loop stops at the first key stage that has no cleared record.
            if (saveData.UsrStages.UsrStageStatusList.FirstOrDefault(data => data.MstStageId == _mstStageEntity.Id && data.ClearedNum > 0) == null)
            {
                _floorClearedFlag = false;
                break;
            }
        }

        // 全キーステージ踏破していたらクリアフラグを立てる
        if (_floorClearedFlag && !saveData.UsrFloors.UsrFloorCleared.Contains(floorId))
        {
            // Reached only when the id is not listed yet, so repeated calls never add it twice.
            saveData.UsrFloors.UsrFloorCleared.Add(floorId);
        }

        // Returns the computed state, which is true again for a floor already recorded.
        return _floorClearedFlag;
    }


    public static List<MstStageEntity> GetChallengeableStageList(UsrSaveData saveData, MstFloorEntity floorEntity)
    {
        if (MasterDataManager == null) {
            MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        }

        var _retList = new List<MstStageEntity>();

        foreach (var _mstStageEntity in MasterDataManager.MstStage.GetSequentialStageListFromFloorId(floorEntity.Id)) {

            // CondStageId 0 means the stage has no prerequisite. Otherwise the stage is offered
            // only once its prerequisite is cleared, and the master's sequential order is kept.
            if (_mstStageEntity.CondStageId == 0 || StageModel.CheckStageClearedFlag(saveData, _mstStageEntity.CondStageId)) {
                _retList.Add(_mstStageEntity);
            }
        }

        return _retList;
    }


    /// <summary>
    /// ステージ進行のため、受け取った情報からフィルタリングを行いMstUnitEntityを返す
    /// </summary>
    public static MstUnitEntity GetRandomUnitForTour(Enums.Formation formation, Enums.CostRange costRange, int rank, List<int> knownEnemyUnitIds)
    {
        if (MasterDataManager == null) {
            MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        }

        // Any CostRange not handled below keeps this 0 to 99 window.
        var _minCost = 0;
        var _maxCost = 99;
        switch (costRange) {
            case Enums.CostRange.c1to3:
                _minCost = 1;
                _maxCost = 3;
                break;
            case Enums.CostRange.c4to7:
                _minCost = 4;
                _maxCost = 7;
                break;
            case Enums.CostRange.c8to11:
                _minCost = 8;
                _maxCost = 11;
                break;
            case Enums.CostRange.c12to17:
                _minCost = 12;
                _maxCost = 17;
                break;
            case Enums.CostRange.c18to22:
                _minCost = 18;
                _maxCost = 22;
                break;
            case Enums.CostRange.c23to28:
                _minCost = 23;
                _maxCost = 28;
                break;
        }

        // Only Monster units pass. Formation Random or the enum default turns the formation filter
        // off, rank 0 turns the rank filter off, and the Id must be in knownEnemyUnitIds. E.g.
        // c4to7 with rank 0 keeps known monsters of cost 4 to 7 at any rank.
        var _mstUnitEntities = MasterDataManager.MstUnit.Entities
                                                        .Where(data =>
                                                            data.UnitDivision == Enums.UnitDivision.Monster
                                                            && (formation == Enums.Formation.Random || formation == default(Enums.Formation) || data.Formation == formation)
                                                            && (_minCost <= data.Cost && data.Cost <= _maxCost)
                                                            && (rank == 0 || data.Rank == rank)
                                                            && knownEnemyUnitIds.Contains(data.Id)
                                                        ).ToList();
        if (_mstUnitEntities.Count <= 0) {
            return null;
        }

        // The int overload of Random.Range excludes its upper bound, so the index runs from 0 to
        // Count - 1.
        var _randIdx = UnityEngine.Random.Range(0, _mstUnitEntities.Count);

        return _mstUnitEntities[_randIdx];
    }


    public static MstStageEntity GetNextStage(MstStageEntity mstStageEntity)
    {
        if (MasterDataManager == null) {
            MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        }

        var _stageEntities = MasterDataManager.MstStage.GetEntitiesFromFloorId(mstStageEntity.FloorId);
        MstStageEntity _nextStage = null;

        var _findNextStageFlg = false;
        // Returns the entity right after the matching one in the floor list's order. The result is
        // null when the stage is last or is not found in its floor.
        foreach (var stageEntity in _stageEntities) {
            if (_findNextStageFlg) {
                _nextStage = stageEntity;
                break;
            }
            if (stageEntity.Id == mstStageEntity.Id) {
                _findNextStageFlg = true;
            }
        }
        return _nextStage;
    }


    /// <summary>
    /// 塔のストーリーを1FのみでOFFにする地獄のようなif文
    /// </summary>
    public static bool IsLowRankStory(UsrSaveData saveData, int selectedFloorId)
    {

        if (MasterDataManager == null) {
            MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        }

        var _floorEntity = MasterDataManager.MstFloor.GetEntityFromId(selectedFloorId);
        // A floor that exists and is not Story gives false. A missing floor falls through and is
        // handled as a story floor.
        if (!_floorEntity.IsUnityNull() && _floorEntity.FloorType != Enums.FloorType.Story) {
            return false;
        }

        var _validMstFloorEntries = new List<MstFloorEntity>();
        var _storyList = MasterDataManager.MstFloor.Entities.Where(a => a.FloorType == Enums.FloorType.Story);
        var _validIndex = 0;
        var _selectedFloorIdIndex = 0;
        // Collects the story floors whose condition floor is absent (0 or less) or cleared, and
        // records the selected floor's position among them. If the selected floor is not among
        // them, the index stays 0.
        foreach (var _item in _storyList) {
            if (_item.CondFloorId <= 0 || IsFloorCleared(saveData, _item.CondFloorId)) {
                if (selectedFloorId == _item.Id) {
                    _selectedFloorIdIndex = _validIndex;
                }
                _validMstFloorEntries.Add(_item);
                _validIndex++;
            }
        }
        var _difference = _validMstFloorEntries.Count - _selectedFloorIdIndex - 1;
        // True when at least two unlocked story floors follow the selected one. With four unlocked
        // and the selected floor at index 1, 4 - 1 - 1 = 2 gives true; at index 2 the result is 1,
        // which gives false.
        return _difference >= 2;
    }
}
