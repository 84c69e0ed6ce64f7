/*
 * Creates and looks up units from master data and the save. It builds a fresh level-1 unit record,
 * turns rank-1 mascots into scout candidates, lists the units a stage unlocks, and sorts owned
 * units by level. SaveData and MasterDataManager are static caches, filled on first use and shared
 * by these methods.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameModels.Unit
{
    public static class UnitModel
    {
        public static MasterDataManager MasterDataManager;
        public static UsrSaveData SaveData;

        /// ------------------------------------------------------
        /// <summary>
        /// 取得したUnitを、あらかじめ決められた初期ステータスで生成する
        /// </summary>
        /// <param name="mstUnitId"></param>
        /// <param name="withTrophy"></param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static UsrUnit GetUnitInitialized(int mstUnitId, bool withTrophy = true)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            var usrUnit = new UsrUnit();
            var lastIdSer = 1;
            // The new id is one past the highest existing UsrUnitId, or 1 when there are no units:
            // ids 3 and 7 give 8.
            var lastUnit = SaveData.UsrUnitList.OrderByDescending(a => a.UsrUnitId).FirstOrDefault();
            if (lastUnit != null)
            {
                lastIdSer = lastUnit.UsrUnitId + 1;
            }

            //新しいユニットのデータ作成
            usrUnit.UsrUnitId = lastIdSer;
            usrUnit.MstUnitId = mstUnitId;
            usrUnit.Level = 1;
            usrUnit.MstAbilityIdList = new List<int>();

            if (withTrophy)
            {
                // Collect trophy progress is granted here, before the caller stores the unit,
                // unless withTrophy is false.
                TrophyModel.GainTrophy(Enums.TrophyType.Collect);
            }

            // The record is returned without being added to UsrUnitList, so two calls made before
            // the caller adds one get the same id.
            return usrUnit;
        }

        /// ------------------------------------------------------
        /// <summary>
        /// ティア1のスカウトから配布するマスコットのリストを生成
        /// </summary>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static List<MstScoutUnitEntity> GetRank1ScoutUnits()
        {
            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            var rtnScoutUnitEntities = new List<MstScoutUnitEntity>();

            var mascotEntities = MasterDataManager.MstUnit.Entities
                .Where(data => data.UnitDivision == Enums.UnitDivision.Mascot && data.Rank == 1)
                .ToList();

            // Made-up ids start at 99000 and count up in master order, so three mascots get 99000,
            // 99001 and 99002; each has weight 1, which makes them equally likely in
            // ScoutModel.LotteryByRank.
            var index = 99000;
            foreach (var mascotEntity in mascotEntities)
            {
                rtnScoutUnitEntities.Add(new MstScoutUnitEntity
                {
                    Id = index,
                    PercentWeight = 1,
                    Rank = 1,
                    UnitId = mascotEntity.Id
                });
                index++;
            }

            return rtnScoutUnitEntities;
        }

        /// ------------------------------------------------------
        /// <summary>
        /// 入力したステージ番号に該当するユニットを返す
        /// </summary>
        /// <param name="stageId">入力したステージ番号</param>
        /// <returns>該当ステージのユニット</returns>
        /// ------------------------------------------------------
        public static List<MstUnitEntity> GetUnlockUnits(int stageId)
        {
            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // Matches units whose unlock stage equals stageId, leaving out the one with id
            // Const.MOONA_MST_ID.
            return MasterDataManager.MstUnit.Entities
                .Where(a => a.UnlockCondStageId == stageId && !(a.Id == Const.MOONA_MST_ID)).ToList();
        }

        /// ------------------------------------------------------ 
        /// <summary>
        /// 保有しているUnitをレベル降順で取得する
        /// </summary>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static List<UsrUnit> GetUsrUnitByLevelDesc()
        {
            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            // Sorting a copy leaves SaveData.UsrUnitList in its saved order; LINQ ordering is
            // stable, so units with equal levels keep their save order.
            return new List<UsrUnit>(SaveData.UsrUnitList)
                .OrderByDescending(x => x.Level)
                .ToList();
        }
    }
}
