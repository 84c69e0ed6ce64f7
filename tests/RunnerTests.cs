using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using Xunit;

// A player past the opening and the home tutorials who has cleared every story stage up to the given one.
static class Played
{
    static readonly (int id, int floor, bool key)[] Story = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "MstData", "MstStage.json")))
        .RootElement.GetProperty("Entities").EnumerateArray().Select(e => (e.GetProperty("Id").GetInt32(), e.GetProperty("FloorId").GetInt32(), e.GetProperty("KeyStage").GetBoolean()))
        .Where(x => x.Item1 < 1000).ToArray();

    public static UsrSaveData Upto(int lastStage)
    {
        var data = SaveDataModel.GetNewUserData();
        data.GameStarted = true;
        data.PlayedTutorials = Enum.GetValues<Enums.Tutorial>().Where(t => t != Enums.Tutorial.MiniGameRunMikoti && !t.ToString().StartsWith("Battle"))
            .Select(t => (int)t).ToList();
        foreach (var (id, floor, _) in Story.Where(x => x.id <= lastStage))
        {
            data.UsrStages.UsrStageFirstCleared.Add(id);
            data.UsrStages.UsrStageStatusList.Add(new UsrStageStatus { MstStageId = id, MstFloorId = floor, ClearedNum = 1 });
        }
        data.UsrFloors.UsrFloorCleared.AddRange(Story.GroupBy(x => x.floor).Where(f => f.All(x => !x.key || x.id <= lastStage)).Select(f => f.Key));
        return data;
    }

    public static Session AtHome(UsrSaveData data)
    {
        var s = new Session(data);
        s.Do("click StartButton", "wait 5");
        Assert.StartsWith("scene: Home", s.Show());
        return s;
    }

    // The number a text shows in `show` (the first text of that name).
    public static int Number(string show, string text) =>
        int.Parse(show.Split('\n').First(l => l.Trim().StartsWith(text + ": ")).Split(": ")[1].TrimEnd('m').Replace(",", ""));
}

// J28, J29: the mini-game list and the "Run Mikochi" runner, then the rules its result rests on.
public class RunnerTests
{
    // Runs the game until the runner has gone that many metres (score = half the camera's run to −x).
    static void RunTo(Session s, float metres)
    {
        for (int i = 0; i < 3000 && -Camera.main.transform.position.x / 2f < metres; i++) s.Do("wait 0.05");
    }

    static string Lives(string show) => show.Split('\n').FirstOrDefault(l => l.StartsWith("images:")) ?? "images:";

    [Fact]
    public void J28_TheGameListOffersTheRunnerWhoseStartLoadsItAndCloseReturnsHome()
    {
        using var s = Played.AtHome(Played.Upto(Const.STAGE_ID_UNLOCK_GAME));
        var list = s.Do("click GameButton", "wait 1", "show");
        Assert.Contains("layers: ULMiniGameList", list);
        Assert.Contains("RunMikochiTitle: Run Mikochi!", list);
        Assert.Contains("NextButtonBtn [x]", list);
        Assert.Equal("clicked CloseButton", s.Do("click CloseButton"));
        Assert.Contains("layers: none", s.Do("wait 1", "show"));
        s.Do("click GameButton", "wait 1", "click RunMikochiButton");
        Assert.Equal("clicked NextButtonBtn", s.Do("click NextButtonBtn"));
        Assert.StartsWith("scene: IsogeMikochi", s.Do("wait 3", "show"));
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J29_MikoChangesLanesJumpsAndPicksCoinsUntilHitsEndTheRunWithScoreBonusAndCoinsSaved()
    {
        var data = Played.Upto(Const.STAGE_ID_UNLOCK_GAME);
        data.PlayerLevel = 10;
        using var s = Played.AtHome(data);
        s.Do("click GameButton", "wait 1", "click RunMikochiButton", "click NextButtonBtn", "wait 5");
        Assert.Contains("images: Life1, Life2, Life3, Life4, Life5", s.Show());

        Assert.Contains("layers: ULPauseMikoRun", s.Do("key Escape", "show"));
        int at = Played.Number(s.Show(), "RunScore");
        Assert.Equal(at, Played.Number(s.Do("wait 3", "show"), "RunScore"));
        s.Do("click CloseButton", "wait 0.5");

        // Up over the first obstacle through the coins above it, down under the second through the coins below it, then a jump.
        RunTo(s, 7f);
        s.Do("key W 3");
        Assert.Equal(5, Played.Number(s.Show(), "RunCoins"));
        RunTo(s, 21.5f);
        s.Do("key DownArrow 2.8");
        var show = s.Show();
        Assert.Equal(5 + 4 + 5, Played.Number(show, "RunCoins"));
        Assert.Contains("Life5", Lives(show));
        RunTo(s, 38.5f);
        Assert.Contains("MikoAnimation=MikoJump", s.Do("key Space", "show"));
        s.Do("wait 1.5");
        Assert.Contains("Life5", Lives(s.Show()));
        // Then every mid-lane obstacle hits: one life each, no coins are left on the course.
        RunTo(s, 55f);
        Assert.Equal("images: Life1, Life2, Life3, Life4", Lives(s.Show()));
        s.Do("wait 60");
        Assert.True(RunMikotiManager.Instance.SpeedRatio > 1.8f);

        show = s.Show();
        Assert.Contains("layers: ULMikoRunClear", show);
        Assert.Equal("images:", Lives(show));
        int score = Played.Number(show, "ScoreText");
        Assert.InRange(score, 100, 299);
        Assert.Equal(score, Played.Number(show, "HighScoreText"));
        Assert.Equal(21, Played.Number(show, "CoinText"));
        Assert.Contains("CoinBonusRatioText: 50%", show);
        Assert.Single(show.Split('\n'), l => l.Contains("GotNowText"));
        var saved = s.Saved();
        Assert.Equal(score, saved.UsrMikoti.MaxScore);
        Assert.Equal(new[] { 100 }, saved.UsrMikoti.ReceivedBonus);
        Assert.Equal(data.ScoutTicket + 1, saved.ScoutTicket);
        Assert.Equal(data.Coin + 21, saved.Coin);

        // Retry runs again (a pause closed at once lets it go on): fewer metres keep the high score, the bonus is not paid twice.
        s.Do("click RetryButton", "wait 6", "key Escape");
        Assert.Equal("clicked CloseButton", s.Do("click CloseButton"));
        Assert.NotEqual(Played.Number(s.Show(), "RunScore"), Played.Number(s.Do("wait 2", "show"), "RunScore"));
        show = s.Do("wait 60", "show");
        Assert.StartsWith("scene: IsogeMikochi", show);
        Assert.True(Played.Number(show, "ScoreText") < score);
        Assert.Equal(score, Played.Number(show, "HighScoreText"));
        Assert.DoesNotContain("GotNowText", show);
        Assert.Equal(data.ScoutTicket + 1, s.Saved().ScoutTicket);
        Assert.Equal(data.Coin + 21 + 6, s.Saved().Coin);
        s.Do("click HomeButton", "wait 5");
        Assert.StartsWith("scene: Home", s.Show());

        // Retiring from the pause goes home.
        s.Do("click GameButton", "wait 1", "click RunMikochiButton", "click NextButtonBtn", "wait 6", "key Escape", "click RetireButton");
        Assert.Contains("layers: ULPauseMikoRun > ULMikoRunRetireConfirm", s.Show());
        s.Do("click RetireButton", "wait 5");
        Assert.StartsWith("scene: Home", s.Show());
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(s.Errors());
    }

    // ---- rules ----

    [Fact]
    public void MilestonesUpToTheScoreArePaidOnce()
    {
        using var s = new Session();
        var bonus = MasterDataManager.Instance.MstRunMikoScoreBonus;
        Assert.Empty(bonus.GetUnReceivedBonus(99, new List<int>()));
        Assert.Equal(new[] { 100, 300 }, bonus.GetUnReceivedBonus(300, new List<int>()).Select(b => b.Id).OrderBy(id => id));
        Assert.Equal(new[] { 300 }, bonus.GetUnReceivedBonus(499, new List<int> { 100 }).Select(b => b.Id));
    }

    // At no lives: the bonuses reached and not yet received pay their tickets, the coins picked pay 5 % more per player level,
    // a lower score keeps the high score; a second run to the same score pays no bonus again.
    [Fact]
    public void GameOverPaysBonusesOnceCoinsByLevelAndKeepsTheHighScore()
    {
        var data = Played.Upto(Const.STAGE_ID_UNLOCK_GAME);
        data.PlayerLevel = 20;
        data.UsrMikoti.MaxScore = 500;
        data.UsrMikoti.ReceivedBonus = new List<int> { 100 };
        using var s = Played.AtHome(data);
        for (int run = 1; run <= 2; run++)
        {
            SceneLoadManager.Instance.LoadScene(Scenes.Name.IsogeMikochi, null, false, SceneLoadManager.LoadingScreenName.Simple).Forget();
            s.Do("wait 5");
            Camera.main.transform.position = new Vector3(-701f, 0f, -10f);
            s.Do("wait 0.05");
            RunMikotiManager.Instance.GetCoin(10);
            RunMikotiManager.Instance.ReceiveDamage(5);
            var show = s.Do("wait 1", "show");
            Assert.Contains("ScoreText: 350", show);
            Assert.Contains("HighScoreText: 500", show);
            Assert.Contains("CoinText: 20", show);
            var saved = s.Saved();
            Assert.Equal(500, saved.UsrMikoti.MaxScore);
            Assert.Equal(new[] { 100, 300 }, saved.UsrMikoti.ReceivedBonus);
            Assert.Equal(data.ScoutTicket + 1, saved.ScoutTicket);
            Assert.Equal(data.Coin + 20 * run, saved.Coin);
            Assert.Equal(run == 1, show.Contains("GotNowText"));
        }
    }
}
