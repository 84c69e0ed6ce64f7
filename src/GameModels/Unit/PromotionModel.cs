/*
 * Static formulas and weighted draws for the promotion mode: follower targets and gains, income,
 * vote counts, tweet and event picks, the random unit pick in LotteryFirePromPartyUnits, and the
 * PR point total. SaveData and MasterDataManager are static caches that most methods fill from the
 * singleton managers on first use, so later calls share the same save object. The draws repeat
 * each entry's id Weight times and pick one index uniformly, so an entry's chance is its weight
 * over the total weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;

namespace GameModels.Unit
{
    public static class PromotionModel
    {
        /// <summary>
        /// Filled from MasterDataManager.Instance on first use unless already assigned.
        /// </summary>
        public static MasterDataManager MasterDataManager;
        /// <summary>
        /// Filled from SaveDataManager.Instance.SaveData unless already assigned, then kept for all
        /// later calls.
        /// </summary>
        public static UsrSaveData SaveData;

        public static int GetUnitProcessId(Enums.InstrumentType instrumentType)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // Instruments are grouped onto the fixed ids 8, 9, 7 and 10; Flute and any value not
            // listed fall to 10.
            switch (instrumentType)
            {
                case Enums.InstrumentType.Trumpet:
                case Enums.InstrumentType.Horn:
                case Enums.InstrumentType.Euphonium:
                    return 8;
                case Enums.InstrumentType.Sax:
                case Enums.InstrumentType.SnareDrum:
                case Enums.InstrumentType.BassDrum:
                    return 9;
                case Enums.InstrumentType.Trombone:
                case Enums.InstrumentType.Bell:
                    return 7;
                case Enums.InstrumentType.Flute:
                default:
                    return 10;
            }
        }

        /// ------------------------------------------------------
        /// <summary>
        /// プロセススキルの計算。基礎ステータスから算出。
        /// </summary>
        /// <param name="parameter">レベルによるステータス</param>
        /// <param name="mstUnitEntity"></param>
        /// <param name="levelAndLb"></param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static int CalcProcessSkill(Parameter parameter, MstUnitEntity mstUnitEntity, int levelAndLb)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // The score is scaled by 0.2 and rounded up, then levelAndLb is added: a score of 47.3
            // gives 9.46, which rounds to 10, so levelAndLb 5 returns 15.
            var cost = StatusCalculator.CalcTotalScoreByFloat(parameter, mstUnitEntity);
            return Mathf.CeilToInt(cost * 0.2f) + levelAndLb;
        }

        /// ------------------------------------------------------ 
        /// <summary>
        /// ステージ進行度から獲得目標フォロワーを割り出す
        /// </summary>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static int CalcTargetFollowers()
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // The number of first-cleared stages drives a parabola whose lowest value, 25000,
            // falls at 19 clears: 24 clears gives 25 × 320 + 25000 = 33000, and so do 14 clears.
            var clearStageNum = SaveData.UsrStages.UsrStageFirstCleared.Count;
            var targetFollowers = (Mathf.Pow(clearStageNum - 19, 2) * 0.032f * 10000 + 25000);
            return Mathf.CeilToInt(targetFollowers);
        }

        public static int CalcMaxFollowers()
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // Same shape as CalcTargetFollowers but centred on 16 clears with 500 per squared
            // step: 20 clears gives 16 × 500 + 25000 = 33000.
            var clearStageNum = SaveData.UsrStages.UsrStageFirstCleared.Count;
            var targetFollowers = (Mathf.Pow(clearStageNum - 16, 2) * 0.05f * 10000 + 25000);
            return Mathf.CeilToInt(targetFollowers);
        }

        public static int CalcGainFollowerForecast(int currentFollowers)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // The Utility.Devide result is scaled by 40 and rounded up before adding 1500, so the
            // result stays at least 1500 while that value is not negative.
            return 1500 + Mathf.CeilToInt(Utility.Devide(currentFollowers, 3000) * 40f);
        }

        /// ------------------------------------------------------ 
        /// <summary>
        /// 共感器を倒さない場合でもフォロワーが増える基礎値
        /// </summary>
        /// <param name="currentFollowers"></param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static int CalcGainFollowerBase(int currentFollowers)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // Same form as the forecast with 15 in place of 40, so for the same non-negative
            // Devide result it never exceeds the forecast.
            return 1500 + Mathf.CeilToInt(Utility.Devide(currentFollowers, 3000) * 15f);
        }

        /// ------------------------------------------------------
        /// <summary>
        /// 収入計算式。
        /// </summary>
        /// <param name="voteNum"></param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static float CalcIncome(float voteNum)
        {
            // Equals 0.5 × voteNum^0.75, built as the square root times the fourth root: 16 votes
            // give 4 × 2 × 0.5 = 4, and 10000 give 100 × 10 × 0.5 = 500; negative input gives NaN.
            return Mathf.Sqrt(voteNum) * Mathf.Sqrt(Mathf.Sqrt(voteNum)) * 0.5f;
        }

        /// ------------------------------------------------------
        /// <summary>
        /// グッドボタンの基礎値
        /// </summary>
        /// <param name="currentFollower"></param>
        /// <param name="gainFollowerBase"></param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static int GetMyGoodVoteNumBase(int currentFollower, int gainFollowerBase)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // The square root of the followers doubled, plus 30% of the base gain, rounded up:
            // 10000 followers and a base of 1500 give 200 + 450 = 650.
            var myGoodVoteNumBase = Mathf.Sqrt(currentFollower) * 2 + gainFollowerBase * 0.3f;
            return Mathf.CeilToInt(myGoodVoteNumBase);
        }

        ///ツイートリストを作成
        public static List<MstPromTweetEntity> GetRandomTweetList(Enums.Season season)
        {
            var myTweetList = new List<MstPromTweetEntity>();
            // Up to three draws, each passing the tweets picked so far as the exclusion list; a
            // null draw is skipped, so the list may hold fewer than three.
            for (var i = 0; i < 3; i++)
            {
                var mstPromTweetEntity = LotteryTweet(myTweetList, season);
                if (!mstPromTweetEntity.IsUnityNull())
                {
                    myTweetList.Add(mstPromTweetEntity);
                }
            }

            return myTweetList;
        }

        /// ------------------------------------------------------
        /// <summary>
        /// 季節ごとに分けられているツイートを抽選し任意の数を取得
        /// </summary>
        /// <param name="excludeTweets">抽選から省くツイートリスト</param>
        /// <param name="season">季節</param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static MstPromTweetEntity LotteryTweet(List<MstPromTweetEntity> excludeTweets, Enums.Season season)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            var tweets = MasterDataManager.MstPromTweet.GetTweetList(season, excludeTweets);
            // With no tweet left for the season this returns null, which GetRandomTweetList drops.
            if (tweets.Count == 0)
            {
                return null;
            }

            // Each id appears Weight times, so weights 2 and 1 give [A, A, B] and A wins two times
            // in three; a weight of 0 or less never enters the list.
            var lotteryList = new List<int>();
            foreach (var tweet in tweets)
            {
                for (var i = 0; i < tweet.Weight; i++)
                {
                    lotteryList.Add(tweet.Id);
                }
            }

            // The int overload of Random.Range excludes its maximum, so the index runs from 0 to
            // Count - 1.
            var randomKey = UnityEngine.Random.Range(0, lotteryList.Count);
            // The drawn id is mapped back to its entity in the filtered tweet list.
            return tweets.FirstOrDefault(data => data.Id == lotteryList[randomKey]);
        }

        /// ------------------------------------------------------
        /// <summary>
        /// ツイートの決定
        /// </summary>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static MstPromTweetNameEntity GetRandomTweetName()
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            var tweetNames = MasterDataManager.MstPromTweetName.Entities;
            // Uniform pick over all tweet name entries, each equally likely.
            var randomKey = UnityEngine.Random.Range(0, tweetNames.Count);
            return tweetNames[randomKey];
        }

        /// ------------------------------------------------------
        /// <summary>
        /// 炎上したユニットのリストを返す
        /// </summary>
        /// ------------------------------------------------------
        public static List<int> LotteryFirePromPartyUnits()
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            var returnUnitIdList = new List<int>();
            // Only the party whose UsrPartySeq equals CurrentPromPartySeq is checked; with no such
            // party the empty list is returned.
            var nowParty = SaveData.UsrPromPartyList.FirstOrDefault(data =>
                data.UsrPartySeq == SaveData.CurrentPromPartySeq);
            if (nowParty == null)
            {
                return returnUnitIdList;
            }

            // Each unit is drawn on its own at 10%, so the result can hold any number of them;
            // with four units the chance of none is 0.9^4, about 66%.
            foreach (var unitId in nowParty.PartyUnitIdList)
            {
                // 一旦、%で炎上が決まる
                if (UnityEngine.Random.Range(0f, 1f) < 0.1f)
                {
                    returnUnitIdList.Add(unitId);
                }
            }

            return returnUnitIdList;
        }

        /// ------------------------------------------------------
        /// <summary>
        /// プロモーションポイントをユーザーデータに保存
        /// </summary>
        /// <param name="point">追加するPRポイント</param>
        /// ------------------------------------------------------
        public static int GetPromPoint(int point = 1)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // Only the upper bound is enforced: the total is capped at Const.PR_POINT_MAX and the
            // capped total is returned.
            SaveData.PromPoint += point;
            if (SaveData.PromPoint > Const.PR_POINT_MAX)
            {
                SaveData.PromPoint = Const.PR_POINT_MAX;
            }

            return SaveData.PromPoint;
        }

        /// ------------------------------------------------------
        /// <summary>
        /// フェーズ別にランダムイベント抽選
        /// </summary>
        /// <param name="phase"></param>
        /// <returns></returns>
        /// ------------------------------------------------------
        public static MstPromEventEntity GetRandomEvent(int phase)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }

            // Same weighted expansion as LotteryTweet, applied to the events of the given phase.
            var events = MasterDataManager.MstPromEvent.GetByPhase(phase);
            var lotteryList = new List<int>();
            foreach (var mstPromEventEntity in events)
            {
                for (var i = 0; i < mstPromEventEntity.Weight; i++)
                {
                    lotteryList.Add(mstPromEventEntity.Id);
                }
            }

            var randomKey = UnityEngine.Random.Range(0, lotteryList.Count);
            return events.FirstOrDefault(data => data.Id == lotteryList[randomKey]);
        }

        public static void AddMyTweet(UsrTweetHistory tweet)
        {
            if (SaveData == null)
            {
                SaveData = SaveDataManager.Instance.SaveData;
            }

            if (MasterDataManager is null)
            {
                MasterDataManager = MasterDataManager.Instance;
            }
        }
    }
}
