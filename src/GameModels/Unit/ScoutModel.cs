/*
 * Runs scout draws against master data and the player's save. It lists the scouts opened by
 * cleared stages, keeps one status record per scout, rolls a rank with a pity counter, and picks a
 * unit of that rank by weight. Lottery is the entry point: it fills the static caches and then
 * hands off to LotteryByRank. LotteryByRank reads MasterDataManager directly, so that cache must
 * be set first. Pity and ticket counters live in SaveData and are changed in place.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;

namespace GameModels.Unit
{
    public static class ScoutModel
    {
        public static MasterDataManager MasterDataManager;
        public static UsrSaveData SaveData;

        /// ------------------------------------------------------
        /// <summary>
        ///     現在開催しているガチャのリストを返す
        /// </summary>
        /// ------------------------------------------------------
        public static List<MstScoutEntity> GetEnableGachaList()
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // A scout is listed once its CondStageId appears among the first-cleared stages; the
            // order follows the master table.
            return MasterDataManager.MstScout.Entities
                .Where(data => SaveData.UsrStages.UsrStageFirstCleared.Contains(data.CondStageId)).ToList();
        }

        /// ------------------------------------------------------
        /// <summary>
        /// ガチャのステータス取得
        /// </summary>
        /// <param name="mstScoutId"></param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static UsrScout GetScoutStatus(int mstScoutId)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // Gets the record or creates it: a missing record is added to SaveData.UsrScouts, so
            // every later call for that id returns the same object.
            var usrScout = SaveData.UsrScouts.FirstOrDefault(data => data.MstScoutId == mstScoutId);
            if (usrScout == null)
            {
                usrScout = new UsrScout
                {
                    MstScoutId = mstScoutId
                };
                SaveData.UsrScouts.Add(usrScout);
            }

            return usrScout;
        }

        /// ------------------------------------------------------ 
        /// <summary>
        /// 抽選を行う
        /// </summary>
        /// <param name="mstScoutEntity">抽選対象のスカウトガチャのMstScout</param>
        /// <param name="withUpperLimit">天井を概算するか</param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static MstUnitEntity Lottery(MstScoutEntity mstScoutEntity, bool withUpperLimit = true)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // Makes sure a status record exists for this scout before the draw.
            GetScoutStatus(mstScoutEntity.Id);

            // Urくるかどうか
            var isUr = false;

            var randomRate = UnityEngine.Random.Range(0f, 1f);
            var rank = 1;

            //天井に近づいたら1カウントUP
            if (withUpperLimit)
            {
                // The counter grows only when withUpperLimit is true, but the existing count is
                // still compared below either way.
                SaveData.ScoutNumForLimit++;
            }

            // 天井到達ならUR確定
            isUr = Const.SCOUT_UR_TENJOU <= SaveData.ScoutNumForLimit;

            // 天井じゃなければRank抽選
            if (isUr)
            {
                // Once the count reaches Const.SCOUT_UR_TENJOU, rank 3 is forced and the roll is
                // not used.
                rank = 3;
            }
            else
            {
                // Otherwise the roll is tested against border [3] first, then [2]; a roll at or
                // below both leaves rank 1, and a roll exactly equal to a border falls to the
                // lower rank.
                if (Const.SCOUT_RANK_BORDER[3] < randomRate)
                {
                    rank = 3;
                }
                else if (Const.SCOUT_RANK_BORDER[2] < randomRate)
                {
                    rank = 2;
                }
            }

            // ユニット確定時には天井数リセット
            if (rank >= 3)
            {
                // Any rank 3, forced or rolled, resets the counter, so it counts draws since the
                // last rank 3.
                SaveData.ScoutNumForLimit = 0;
            }

            //ユニット抽選実行
            return LotteryByRank(mstScoutEntity, rank, isUr);
        }

        /// ------------------------------------------------------
        /// <summary>
        /// ユニットの抽選を行う
        /// </summary>
        /// <param name="mstScoutEntity">抽選対象のスカウトガチャのMstScout</param>
        /// <param name="rank">取得レアリティ</param>
        /// <param name="isUpperLimit">天井を概算するか</param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static MstUnitEntity LotteryByRank(MstScoutEntity mstScoutEntity, int rank, bool isUpperLimit)
        {
            //抽選対象を取得
            var targetScoutUnitList = MasterDataManager.MstScoutUnit.GetEntityFromGachaIdAndRank(mstScoutEntity.Id, rank);
            var targetScoutUnitCount = targetScoutUnitList.Count;

            // With no candidates at a forced rank 3 the draw fails with null instead of dropping
            // to a lower rank.
            if (targetScoutUnitCount == 0 && isUpperLimit)
            {
                Debug.LogError("UpperLimit but no Rank3 unit in GachaId:" + mstScoutEntity.Id.ToString());
                return null;
            }

            // ティア1のユニットは固定取得のため、取得した結果よる可変を実装
            if (rank == 1)
            {
                // Rank 1 ignores the scout's own list and draws from every rank-1 mascot, each at
                // weight 1.
                targetScoutUnitList = UnitModel.GetRank1ScoutUnits();
                targetScoutUnitCount = targetScoutUnitList.Count;
            }

            var masterUnits = MasterDataManager.MstUnit.GetCharacterAndMascot();

            //クリアしているステージしか取得されないように＆ユニットマスタに存在しないデータが取得候補に挿入されてないかチェック
            var gachaUnitList = new List<MstScoutUnitEntity>();
            // A candidate is kept only if its unit exists among characters and mascots and, when
            // UnlockCondStageId is positive, that stage is cleared in SaveData; invalid ids are
            // logged and skipped.
            foreach (var mstScoutUnitEntity in targetScoutUnitList)
            {
                var unitEntity = masterUnits.FirstOrDefault(a => a.Id == mstScoutUnitEntity.UnitId);
                if (unitEntity.IsUnityNull())
                {
                    Debug.LogError("Invalid MstUnitId " + mstScoutUnitEntity.UnitId +
                                   " found in ScoutUnitId:" + mstScoutUnitEntity.Id);
                    continue;
                }

                // 抽選候補が持つ抽選条件が満たしているかチェック
                if (unitEntity.UnlockCondStageId > 0 &&
                    !StageModel.CheckStageClearedFlag(SaveData, unitEntity.UnlockCondStageId))
                {
                    continue;
                }

                gachaUnitList.Add(mstScoutUnitEntity);
            }

            // If nothing is left after filtering, an error is logged and null is returned.
            if (gachaUnitList.Count == 0)
            {
                Debug.LogError("No Gacha target.. MstScoutId:" + mstScoutEntity.Id);
                return null;
            }

            // Weights expand as in the other draws: PercentWeight 3 and 1 give an id list of
            // length 4, and the first unit wins three times in four.
            var lotteryList = new List<int>();
            foreach (var gachaUnit in gachaUnitList)
            {
                for (var i = 0; i < gachaUnit.PercentWeight; i++)
                {
                    lotteryList.Add(gachaUnit.Id);
                }
            }

            //抽選
            var randomKey = UnityEngine.Random.Range(0, lotteryList.Count);
            var selectedScoutUnit = gachaUnitList.FirstOrDefault(data => data.Id == lotteryList[randomKey]);

            if (selectedScoutUnit == null)
            {
                Debug.LogError("Lottery result was null. Should be lottery logic bug. randomKey:" + randomKey +
                               ". mstScoutUnitEntity count:" + targetScoutUnitList.Count);
                return null;
            }

            // The chosen entry's UnitId is looked up again through GetEntityFromId, and null is
            // returned if that lookup misses.
            var mstUnitEntity = MasterDataManager.MstUnit.GetEntityFromId(selectedScoutUnit.UnitId);
            if (mstUnitEntity == null)
            {
                Debug.LogError("Unknown mstUnitId found in Gacha. MstUnitId:" + selectedScoutUnit.UnitId);
                return null;
            }

            return mstUnitEntity;
        }

        /// ------------------------------------------------------ 
        /// <summary>
        /// チケットを直接交換したものをカウント。
        /// </summary>
        /// <param name="mstScoutEntity"></param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static bool CountUpSelectableTicketCount(MstScoutEntity mstScoutEntity)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            var usrScout = GetScoutStatus(mstScoutEntity.Id);
            // Each exchange adds one, and reaching SelectableTicketNum resets the count and adds
            // one stock: with 10, the tenth call returns true and the next call counts from 1
            // again.
            usrScout.SelectableTicketCount++;
            var isComplete = usrScout.SelectableTicketCount >= mstScoutEntity.SelectableTicketNum;
            if (isComplete)
            {
                usrScout.SelectableTicketCount = 0;
                usrScout.SelectableTicketStock++;
            }

            return isComplete;
        }
    }
}
