using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// J28, J29: the mini-game list and the "Run Mikochi" runner, then the rules its result rests on.
public class RunnerTests
{
    // Runs the game until the runner has gone that many metres (score = half the camera's run to −x).
    static void RunTo(Session s, float metres)
    {
        // The cap of 3000 steps of 0.05 s (150 s of game time) ends the loop even if the distance
        // is never reached. For example, 7 metres means the camera has reached x = −14.
        for (int i = 0; i < 3000 && -Camera.main.transform.position.x / 2f < metres; i++) s.Do("wait 0.05");
    }

    // The number a text shows in `show` (the first text of that name).
    static int Number(string show, string text) => int.Parse(Session.Texts(show, text)[0].TrimEnd('m').Replace(",", ""));

    /// <summary>
    /// Each remaining life is one image named Life1 to Life5, so this lists what is left.
    /// </summary>
    static string[] Lives(string show) => Session.Listed(show, "images");

    [Fact]
    public void J28_TheGameListOffersTheRunnerWhoseStartLoadsItAndCloseReturnsHome()
    {
        // Leaving allTutorials false keeps the runner's tutorial unplayed, so the first run opens
        // with it.
        using var s = Session.AtHome(Session.Played(Const.STAGE_ID_UNLOCK_GAME, false));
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
        var data = Session.Played(Const.STAGE_ID_UNLOCK_GAME, false);
        data.PlayerLevel = 10;
        using var s = Session.AtHome(data);
        s.Do("click GameButton", "wait 1", "click RunMikochiButton", "click NextButtonBtn", "wait 5");
        // A first run opens with the runner's tutorial; skipping it records it and starts the run (a retry has none).
        var tutorial = MasterDataManager.Instance.MstTutorialText.GetEntityListFromId(Enums.Tutorial.MiniGameRunMikoti);
        Assert.Equal(tutorial.First().Text, Session.Texts(s.Show(), "talkTextUi").Single());
        s.Do("click skipButton", "click skipDetermineButton", "wait 3");
        Assert.Contains((int)Enums.Tutorial.MiniGameRunMikoti, s.Saved().PlayedTutorials);
        Assert.Equal(new[] { "Life1", "Life2", "Life3", "Life4", "Life5" }, Lives(s.Show()));

        Assert.Contains("layers: ULPauseMikoRun", s.Do("key Escape", "show"));
        // While the pause is open the score stands still: three seconds later it shows the same
        // number.
        int at = Number(s.Show(), "RunScore");
        Assert.Equal(at, Number(s.Do("wait 3", "show"), "RunScore"));
        s.Do("click CloseButton", "wait 0.5");

        // Up over the first obstacle through the coins above it, down under the second through the coins below it, then a jump.
        RunTo(s, 7f);
        s.Do("key W 3");
        Assert.Equal(5, Number(s.Show(), "RunCoins"));
        RunTo(s, 21.5f);
        s.Do("key DownArrow 2.8");
        var show = s.Show();
        // 5 coins above the first obstacle plus 4 below the second, then 5 more.
        Assert.Equal(5 + 4 + 5, Number(show, "RunCoins"));
        Assert.Contains("Life5", Lives(show));
        RunTo(s, 38.5f);
        Assert.Contains("MikoAnimation=MikoJump", s.Do("key Space", "show"));
        s.Do("wait 1.5");
        Assert.Contains("Life5", Lives(s.Show()));
        // Then every mid-lane obstacle hits: one life each, no coins are left on the course.
        RunTo(s, 55f);
        // The first mid-lane obstacle after the jump takes Life5.
        Assert.Equal(new[] { "Life1", "Life2", "Life3", "Life4" }, Lives(s.Show()));
        s.Do("wait 60");
        // After another minute the speed ratio is past 1.8, and the remaining lives are lost.
        Assert.True(RunMikotiManager.Instance.SpeedRatio > 1.8f);

        show = s.Show();
        Assert.Contains("layers: ULMikoRunClear", show);
        Assert.Empty(Lives(show));
        int score = Number(show, "ScoreText");
        // A score from 100 to 299 reaches only the 100 milestone, which is why ReceivedBonus must
        // be exactly {100}.
        Assert.InRange(score, 100, 299);
        Assert.Equal(score, Number(show, "HighScoreText"));
        // 21 is the 14 coins picked times 1.5 from the 50% bonus ratio, and it is the amount added
        // to the saved coins.
        Assert.Equal(21, Number(show, "CoinText"));
        Assert.Contains("CoinBonusRatioText: 50%", show);
        Assert.Single(show.Split('\n'), l => l.Contains("GotNowText"));
        var saved = s.Saved();
        Assert.Equal(score, saved.UsrMikoti.MaxScore);
        Assert.Equal(new[] { 100 }, saved.UsrMikoti.ReceivedBonus);
        // The 100 milestone pays one scout ticket here.
        Assert.Equal(data.ScoutTicket + 1, saved.ScoutTicket);
        Assert.Equal(data.Coin + 21, saved.Coin);

        // Retry runs again (a pause closed at once lets it go on): fewer metres keep the high score, the bonus is not paid twice.
        s.Do("click RetryButton", "wait 6", "key Escape");
        Assert.Equal("clicked CloseButton", s.Do("click CloseButton"));
        Assert.NotEqual(Number(s.Show(), "RunScore"), Number(s.Do("wait 2", "show"), "RunScore"));
        show = s.Do("wait 60", "show");
        Assert.StartsWith("scene: IsogeMikochi", show);
        Assert.True(Number(show, "ScoreText") < score);
        Assert.Equal(score, Number(show, "HighScoreText"));
        Assert.DoesNotContain("GotNowText", show);
        // The 100 milestone is already in ReceivedBonus, so the retry adds coins but no ticket.
        Assert.Equal(data.ScoutTicket + 1, s.Saved().ScoutTicket);
        Assert.Equal(data.Coin + 21 + 6, s.Saved().Coin);
        s.Do("click HomeButton", "wait 5");
        Assert.StartsWith("scene: Home", s.Show());

        // Retiring from the pause goes home.
        s.Do("click GameButton", "wait 1", "click RunMikochiButton", "click NextButtonBtn", "wait 6", "key Escape", "click RetireButton");
        Assert.Contains("layers: ULPauseMikoRun > ULMikoRunRetireConfirm", s.Show());
        s.Do("click RetireButton", "wait 5");
        Assert.StartsWith("scene: Home", s.Show());
        // Retiring from the pause must leave the time scale back at 1.
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(s.Errors());
    }

    // ---- rules ----

    [Fact]
    public void MilestonesUpToTheScoreArePaidOnce()
    {
        using var s = new Session();
        var bonus = MasterDataManager.Instance.MstRunMikoScoreBonus;
        // 99 reaches no milestone, and 300 reaches both 100 and 300. At 499 with 100 already
        // received, only 300 is left.
        Assert.Empty(bonus.GetUnReceivedBonus(99, new List<int>()));
        Assert.Equal(new[] { 100, 300 }, bonus.GetUnReceivedBonus(300, new List<int>()).Select(b => b.Id).OrderBy(id => id));
        Assert.Equal(new[] { 300 }, bonus.GetUnReceivedBonus(499, new List<int> { 100 }).Select(b => b.Id));
    }
}
