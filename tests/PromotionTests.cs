/*
 * Plays the promotion room through a Session, mostly on a save with the game-unlock stage cleared:
 * the desk unit list, the room upgrade, and a full campaign from start through the skippable
 * monitor to the result. The helpers read text lines from the show listing, format numbers with
 * invariant commas and compute the skill a desk list should print from master data. The later
 * tests call PromotionModel, the season rule and PromScoreCalc directly. They also replay one save
 * under fixed seeds to show the campaign repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using GameModels.Unit;
using UnityEngine;
using Xunit;

// J25–J27: the promotion room's desks, its upgrade and the weekly campaign, then the rules they rest on.
public class PromotionTests
{
    // The lines of `show` for that text, without TextMeshPro's rich-text tags.
    static string[] Lines(string show, string text) => show.Split('\n').Where(l => l.Trim().StartsWith(text + ":"))
        .Select(l => System.Text.RegularExpressions.Regex.Replace(l.Trim(), "<[^>]*>", "")).ToArray();

    static MasterDataManager M => MasterDataManager.Instance;

    /// <summary>
    /// Invariant grouping, e.g. 12345 gives "12,345" and 0 gives "0".
    /// </summary>
    static string Comma(int n) => n.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Counts buttons with exactly that name, so disabled ones listed with " [x]" aren't counted.
    /// </summary>
    static int Buttons(string show, string name) => Session.Listed(show, "buttons").Count(b => b == name);

    // A unit's process skill as the desk list shows it: tired halves it, fired up adds half.
    static int Skill(UsrSaveData data, int usrUnitId, float mark = 1f)
    {
        var unit = data.UsrUnitList.Single(u => u.UsrUnitId == usrUnitId);
        var mst = M.MstUnit.GetEntityFromId(unit.MstUnitId);
        // Level plus limit break serves as the level for both the parameters and the skill.
        var skill = PromotionModel.CalcProcessSkill(StatusCalculator.CalcUnitParameter(mst, unit.Level + unit.LimitBreak, unit.MstAbilityIdList), mst, unit.Level + unit.LimitBreak);
        // Rounds up after the mark, e.g. a skill of 15 gives 8 when tired and 23 when fired up.
        return Mathf.CeilToInt(skill * mark);
    }

    [Fact]
    public void J25_ADesksChangeListsUnseatedUnitsWithSkillAndMarksAndChoosingSeatsAndSavesIt()
    {
        var data = Session.Played(Const.STAGE_ID_UNLOCK_GAME, false);
        // Two extra units beyond the played save; with unit 3 tired and unit 4 fired up, the list
        // should show the three unseated units 3, 4 and 5 in that order.
        data.UsrUnitList.Add(new UsrUnit { UsrUnitId = 4, MstUnitId = 1003, Level = 5, MstAbilityIdList = new List<int>() });
        data.UsrUnitList.Add(new UsrUnit { UsrUnitId = 5, MstUnitId = 1010, Level = 3, LimitBreak = 1, MstAbilityIdList = new List<int>() });
        (data.PromTiredUnits, data.PromFireUnits) = (new List<int> { 3 }, new List<int> { 4 });
        using var s = Session.AtHome(data);
        var room = s.Do("click PromButton", "wait 2", "show");
        // The base room has two desks.
        Assert.Equal(2, Buttons(room, "ChangeUnitButton"));
        var list = s.Do("click ChangeUnitButton 1", "wait 1", "show");
        Assert.Contains("layers: ULPromUnitList", list);
        Assert.Equal(new[] { Skill(data, 3, 0.5f), Skill(data, 4, 1.5f), Skill(data, 5) }.Select(n => "ScoreText: " + n), Lines(list, "ScoreText"));
        // Only one line each carries the tired and fired-up marks.
        Assert.Equal(new[] { "TiredMark: Tired" }, Lines(list, "TiredMark"));
        Assert.Equal(new[] { "FiredUpMark: Fired up!" }, Lines(list, "FiredUpMark"));

        // Picking the third listed unit seats unit 5 at the first desk of the current party,
        // keeping unit 2 at the second, and the layer returns to the room with desk 1 scoring unit
        // 5's unmarked skill.
        s.Do("click SelectUnitButton 3", "wait 1");
        var party = s.Saved().UsrPromPartyList.Single(p => p.UsrPartySeq == data.CurrentPromPartySeq);
        Assert.Equal(new[] { 5, 2 }, party.PartyUnitIdList);
        room = s.Show();
        Assert.Contains("layers: ULPromotion", room);
        Assert.Equal("DeskScore: " + Skill(data, 5), Lines(room, "DeskScore").First());
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J26_UpgradeOpensADeskForItsCostOnlyWhenTheNextRoomExistsItsStageIsClearedAndCoinsSuffice()
    {
        var data = Session.Played(Const.STAGE_ID_UNLOCK_GAME, false);
        data.Coin = 5000;
        using (var s = Session.AtHome(data))
        {
            // Room level 2's master row gives the price and desk count the upgrade must deliver.
            var next = M.MstPromRoomLevel.GetEntityFromId(2);
            var room = s.Do("click PromButton", "wait 2", "show");
            Assert.Contains("UpgradeCoinCostText: " + Comma(next.Cost), room);
            Assert.Equal("clicked GradeUpButtonButton", s.Do("click GradeUpButtonButton"));
            room = s.Do("wait 1", "show");
            Assert.Equal((2, 5000 - next.Cost), (s.Saved().PromRoomLevel, s.Saved().Coin));
            Assert.Equal(next.DeskNum, Buttons(room, "ChangeUnitButton"));
            // Level 3 costs more than what is left, so a second upgrade must leave the level at 2,
            // and the button shows disabled on reopening.
            Assert.True(M.MstPromRoomLevel.GetEntityFromId(3).Cost > 5000 - next.Cost);
            s.Do("click GradeUpButtonButton", "wait 1");
            Assert.Equal(2, s.Saved().PromRoomLevel);
            Assert.Contains("GradeUpButtonButton [x]", s.Do("click CloseButton", "wait 1", "click PromButton", "wait 2", "show"));
        }
        // This save clears only up to the promotion unlock, expected short of level 2's condition
        // stage, so the room names that stage and the upgrade changes neither level nor coins.
        data = Session.Played(Const.STAGE_ID_UNLOCK_PROMOTION, false);
        data.Coin = 5000;
        using (var s = Session.AtHome(data))
        {
            var cond = M.MstStage.GetEntityFromId(M.MstPromRoomLevel.GetEntityFromId(2).CondStageId);
            Assert.Contains("CondStageNameText: " + cond.StageName, s.Do("click PromButton", "wait 2", "show"));
            s.Do("click GradeUpButtonButton", "wait 1");
            Assert.Equal((1, 5000), (s.Saved().PromRoomLevel, s.Saved().Coin));
        }
    }

    [Fact]
    public void J27_StartRunsTheScoreTheSkippableMonitorAndTheResultSavesTheGainsAndSpendsThePoint()
    {
        var data = Session.Played(Const.STAGE_ID_UNLOCK_GAME, false);
        data.PromPoint = 2;
        using var s = Session.AtHome(data);
        // The week's campaign offers three tweets.
        Assert.Equal(3, Lines(s.Do("click PromButton", "wait 2", "show"), "BodyText").Length);
        // A strategy alone leaves Start disabled; adding a process enables it, and starting takes
        // the save's PromPoint to 0.
        Assert.Equal("StartPromButton is not interactable", s.Do("click StrategyButton 3", "click StartPromButton"));
        Assert.Equal("clicked StartPromButton", s.Do("click ProcessButton 2", "click StartPromButton"));
        Assert.Equal(0, s.Saved().PromPoint);
        Assert.Contains("CurrentProcessText:", s.Do("wait 2", "show"));
        // Clicks Skip once a second, for up to 90 tries, until the monitor makes it clickable;
        // five more seconds then reach the result layer.
        for (int i = 0; i < 90 && s.Do("click SkipButton") != "clicked SkipButton"; i++) s.Do("wait 1");
        var result = s.Do("wait 5", "show");
        Assert.Contains("layers: ULPromotion > ULPromResult", result);

        var saved = s.Saved();
        // Gains are the differences from the save the session started with.
        int followers = saved.Followers - data.Followers, coins = saved.Coin - data.Coin;
        Assert.True(followers > 0 && coins > 0);
        Assert.Contains("PlusFollowerText: +" + Comma(followers), result);
        Assert.Contains("PlusCoinText: +" + Comma(coins), result);
        Assert.Contains("PromPointText1: 2", result);
        // Coins gained also add to the running total, and one tweet history is stored for the
        // current week with at least one good.
        Assert.Equal(coins, saved.PromTotalCoin - data.PromTotalCoin);
        var tweet = Assert.Single(saved.PromTweetHistories);
        Assert.Equal(data.WeekNum, tweet.WeekNum);
        Assert.True(tweet.GoodNum > 0);

        // Closing the result updates Home's follower text; with the point spent, Start is disabled
        // again.
        Assert.Contains("FollowersText: " + Comma(saved.Followers), s.Do("click OkButton", "wait 1", "show"));
        Assert.Equal("StartPromButton is not interactable", s.Do("click StartPromButton"));
        Assert.Empty(s.Errors());
    }

    // ---- rules ----

    [Fact]
    public void PromotionModelGivesProcessesByInstrumentSkillByStatusTargetsByProgressAndSeasonalTweetsAndPhaseEvents()
    {
        using var s = Session.AtHome(Session.Played(Const.STAGE_ID_UNLOCK_GAME, false));
        // Groups every instrument by the process it feeds, e.g. Trombone and Bell go to 7, and
        // None, Flute, Tuba and Cymbal go to 10.
        var byProcess = Enum.GetValues<Enums.InstrumentType>().GroupBy(PromotionModel.GetUnitProcessId).OrderBy(g => g.Key).Select(g => g.Key + ":" + string.Join(",", g));
        Assert.Equal("7:Trombone,Bell 8:Trumpet,Horn,Euphonium 9:Sax,SnareDrum,BassDrum 10:None,Flute,Tuba,Cymbal", string.Join(" ", byProcess));
        var mst = M.MstUnit.GetEntityFromId(1010);
        var p = StatusCalculator.CalcUnitParameter(mst, 7, new List<int>());
        // Process skill at level 7: a fifth of the unit's total score, rounded up, plus the level.
        Assert.Equal(Mathf.CeilToInt(StatusCalculator.CalcTotalScoreByFloat(p, mst) * 0.2f) + 7, PromotionModel.CalcProcessSkill(p, mst, 7));

        var save = SaveDataManager.Instance.SaveData;
        int target = PromotionModel.CalcTargetFollowers();
        // Adding the ending stage as first-cleared must raise the follower target.
        save.UsrStages.UsrStageFirstCleared.Add(Const.STAGE_ID_ENDROLL);
        Assert.True(PromotionModel.CalcTargetFollowers() > target);

        foreach (var season in new[] { Enums.Season.Fall, Enums.Season.Summer })
        {
            // Reseeding Unity's random with 7 must repeat the same three distinct tweets, each for
            // no season or the given one.
            UnityEngine.Random.InitState(7);
            var tweets = PromotionModel.GetRandomTweetList(season);
            Assert.Equal(3, tweets.Distinct().Count());
            Assert.All(tweets, t => Assert.Contains(t.CondSeason, new[] { Enums.Season.None, season }));
            UnityEngine.Random.InitState(7);
            Assert.Equal(tweets.Select(t => t.Id), PromotionModel.GetRandomTweetList(season).Select(t => t.Id));
        }
        // Each phase from 0 to 3 draws an event of that phase.
        for (int phase = 0; phase < 4; phase++) Assert.Equal(phase, PromotionModel.GetRandomEvent(phase).Phase);
    }

    /// <summary>
    /// Weeks 1 to 13 are Fall, 14 starts Winter, 27 Spring and 40 Summer, and week 53 turns back to
    /// Fall; week 0 is also expected to be Fall.
    /// </summary>
    [Theory]
    [InlineData(1, Enums.Season.Fall), InlineData(13, Enums.Season.Fall), InlineData(14, Enums.Season.Winter), InlineData(27, Enums.Season.Spring),
     InlineData(40, Enums.Season.Summer), InlineData(53, Enums.Season.Fall), InlineData(0, Enums.Season.Fall)]
    public void TheSeasonTurnsEveryThirteenWeeks(int week, Enums.Season season) => Assert.Equal(season, Utility.GetSeasonByTotalWeek(week));

    // Each process totals 5 plus its desks' final scores (score × 0.2 × growth rolls, doubled by a fire-up during the week, rounded up), however unevenly its desks grow.
    [Fact]
    public void PromScoreCalcTotalsEachProcessFromItsDesksFinalScores()
    {
        using var s = Session.AtHome(Session.Played(Const.STAGE_ID_UNLOCK_GAME, false));
        s.Do("click PromButton", "wait 2");
        var calc = UnityEngine.Object.FindObjectOfType<ULPromotion>().GetComponentInChildren<PromScoreCalc>(true);
        var mst = M.MstUnit.GetEntityFromId(1000);
        // The three desks below get final scores of ceil(10 × 0.2 × 5) = 10, ceil(20 × 0.2 × 3 ×
        // 2) = 24 and ceil(4.2) = 5.
        PromScoreCalc.GrowInfo Desk(int seq, int process, int score, int grow, bool fire) => new PromScoreCalc.GrowInfo
        {
            PromPartyUnitSeq = seq, IsSeatActive = true, MstUnitEntity = mst, ProcessId = process, Score = score, GrowNum = grow, AfterFire = fire,
            FinalScore = Mathf.Ceil(score * 0.2f * grow * (fire ? 2 : 1)),
        };
        var images = Enumerable.Range(7, 4).ToDictionary(i => i, i => (Sprite)null);
        var done = false;
        // Process 7 totals 5 + 10 + 5 = 20 and process 8 totals 5 + 24 = 29; the summary of 59 is
        // those two plus 5 for each of the two processes without desks.
        calc.Play(new List<PromScoreCalc.GrowInfo> { Desk(0, 7, 10, 5, false), Desk(1, 8, 20, 3, true), Desk(2, 7, 7, 3, false) }, images, 3, 8, 1f, new Dictionary<int, UiPromHolotterNode>())
            .ContinueWith(_ => done = true).Forget();
        // Play runs asynchronously, and the loop waits up to 60 seconds for it to finish.
        for (int i = 0; i < 60 && !done; i++) s.Do("wait 1");
        Assert.True(done);
        var show = s.Show();
        Assert.Contains("TotalProduceScoreText: 20", show);
        Assert.Contains("TotalMovieScoreText: 29", show);
        Assert.Contains("TotalSummaryScoreText: 59", show);
    }

    // The week's seed (renewed by each battle clear) fixes the campaign: the same save gives the same tweets and gains, another seed others.
    [Fact]
    public void TheWeeksSeedFixesTheCampaign()
    {
        var results = new List<string>();
        // With seeds 1234, 1234 and 99, the two equal runs must record identical tweets,
        // followers, coins and first tweet history, while seed 99 must differ.
        foreach (var seed in new[] { 1234, 1234, 99 })
        {
            var data = Session.Played(Const.STAGE_ID_UNLOCK_GAME, false);
            data.PromPoint = 1;
            data.PromRandSeed = seed;
            using var s = Session.AtHome(data);
            var tweets = string.Join("|", Lines(s.Do("click PromButton", "wait 2", "show"), "BodyText"));
            // The same strategy and process in every run, so only the seed varies.
            s.Do("click StrategyButton 2", "click ProcessButton 3", "click StartPromButton");
            var saved = s.Saved();
            results.Add(tweets + "/" + saved.Followers + "/" + saved.Coin + "/" + JsonUtility.ToJson(saved.PromTweetHistories[0]));
        }
        Assert.Equal(results[0], results[1]);
        Assert.NotEqual(results[0], results[2]);
    }
}
