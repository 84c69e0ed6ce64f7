/*
 * Drives the start of the game through text commands sent to a Session, then checks the screen
 * text, the stored save and the error log. Each test opens its own Session in a using block. A
 * test starts from a fresh Session, reaches Home through ToHome, or builds a save with
 * Session.Played and opens it with Session.AtHome. Show's text begins with "scene: " and the scene
 * name, so StartsWith checks the current scene. Most tests end by requiring Errors to be empty.
 */
using System;
using System.Linq;
using Xunit;

// J1–J4 of the player's start, played through the host's commands on a fresh save.
public class StartJobsTests
{
    [Fact]
    public void J1_TitleStartButtonTakesANewPlayerIntoTheOpening()
    {
        using var s = new Session();
        Assert.StartsWith("scene: Title", s.Show());
        // Do replies with what the command did; "clicked StartButton" means the click reached the
        // button and was not refused.
        Assert.Equal("clicked StartButton", s.Do("click StartButton"));
        // The wait lets the transition run before the scene is read again.
        s.Do("wait 3");
        Assert.StartsWith("scene: Opening", s.Show());
        // GameStarted is already set while the Opening plays, before the opening stage is cleared.
        Assert.True(s.Saved().GameStarted);
        Assert.Empty(s.Errors());
    }

    /// <summary>
    /// Runs twice: false plays the opening to its end, true leaves through the skip confirmation;
    /// both paths must leave the same save.
    /// </summary>
    [Theory, InlineData(false), InlineData(true)]
    public void J2_OpeningEndsInHomeWithTheOpeningStageClearedAndItsTrophy(bool skip)
    {
        using var s = new Session();
        s.Do("click StartButton", "wait 3");
        if (skip)
        {
            // The first SkipButton click only opens ULSkipOpeningConfirm; Do takes several
            // commands in order, and here its reply carries the show listing.
            Assert.Contains("layers: ULSkipOpeningConfirm", s.Do("click SkipButton", "show"));
            // A second SkipButton click, made while the confirm layer is open, completes the skip.
            s.Do("click SkipButton", "wait 5");
        }
        else
        {
            // After 97 the opening's text list is on screen and the scene is still Opening; the
            // further 12 reach Home.
            Assert.Contains("TextList16:", s.Do("wait 97", "show"));
            Assert.StartsWith("scene: Opening", s.Show());
            s.Do("wait 12");
        }
        Assert.StartsWith("scene: Home", s.Show());
        var save = s.Saved();
        // Both paths mark the opening as first cleared and give it exactly one status entry,
        // holding its trophy and a clear count of 1. That trophy is the only stage trophy.
        Assert.Contains(Const.STAGE_ID_OPENING, save.UsrStages.UsrStageFirstCleared);
        var stage = Assert.Single(save.UsrStages.UsrStageStatusList, x => x.MstStageId == Const.STAGE_ID_OPENING);
        Assert.True(stage.TrophyGot);
        Assert.Equal(1, stage.ClearedNum);
        Assert.Equal(1, save.GetTrophyNum(Enums.TrophyType.Stage));
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J3_HomeShowsTheSavedPlayerAndTheButtonsItsClearedStagesUnlock()
    {
        // The fields set below overwrite the played save, so each shown value can be compared with
        // a known number.
        var data = Session.Played(20);
        data.PlayerName = "Pekora";
        data.PlayerLevel = 2;
        data.Exp = 30;
        data.Coin = 12345;
        data.ScoutTicket = 7;
        data.HaveNewTrophyBonus = true;
        using var s = Session.AtHome(data);
        var show = s.Show();
        // The coin total is grouped with commas: 12345 shows as "12,345".
        foreach (var text in new[] { "PlayerNameText: Pekora", "PlayerLevelText: 2", "HoloCoinText: 12,345", "ScoutTicketText: 7" })
            Assert.Contains(text, show);
        // Expected fill is Exp over the level-2 entry's Exp, capped at 1; if that entry were 60,
        // 30 gives 0.5. The comparison uses 3 decimal places.
        float exp = Math.Min(1f, 30f / MasterDataManager.Instance.MstExp.GetEntityFromLevel(2).Exp);
        Assert.Equal(exp, HomeSceneManager.Instance.ExpBar.Value, 3);
        // After stage 20 these five buttons are listed, while Scout, Game and Prom stay hidden.
        var buttons = Session.Listed(show, "buttons");
        foreach (var shown in new[] { "ParadeButton", "PartyEditButton", "UnitListButton", "MailBoxButton", "TrophyButton" }) Assert.Contains(shown, buttons);
        foreach (var hidden in new[] { "ScoutButton", "GameButton", "PromButton" }) Assert.DoesNotContain(hidden, buttons);
        Assert.Contains("NewTrophyIcon", show);
        // The mail badge must show exactly when an active mail is missing from OpenedEmails,
        // whatever mails the master data activates.
        bool unreadMail = MasterDataManager.Instance.MstMail.GetActiveMails().Any(m => !data.OpenedEmails.Contains(m.Id));
        Assert.Equal(unreadMail, show.Contains("NewMailIcon"));
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J4_FirstHomeTutorialPlaysItsLinesAndIsRecorded()
    {
        using var s = new Session();
        s.ToHome();
        var lines = MasterDataManager.Instance.MstTutorialText.GetEntityListFromId(Enums.Tutorial.HomeInitial);
        // Guards the loop below, which would pass vacuously on an empty list.
        Assert.NotEmpty(lines);
        foreach (var line in lines)
        {
            Assert.Contains("talkTextUi: " + line.Text, s.Show());
            // The tutorial is recorded only after its last line is advanced, not while any line is
            // showing.
            Assert.DoesNotContain((int)Enums.Tutorial.HomeInitial, s.Saved().PlayedTutorials);
            s.Do("click screenButton", "wait 5");
        }
        // Once the last line is clicked away the talk text is gone and HomeInitial is stored.
        Assert.DoesNotContain("talkTextUi", s.Show());
        Assert.Contains((int)Enums.Tutorial.HomeInitial, s.Saved().PlayedTutorials);
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J4_SkippingTheTutorialRecordsItAndHandsHomeToThePlayer()
    {
        using var s = new Session();
        s.ToHome();
        // Skip asks for confirmation first; the reply shows skipDetermineButton accepted the
        // click.
        Assert.Equal("clicked skipDetermineButton", s.Do("click skipButton", "click skipDetermineButton"));
        Assert.Contains((int)Enums.Tutorial.HomeInitial, s.Saved().PlayedTutorials);
        Assert.DoesNotContain("talkTextUi", s.Show());
        // Opening Config shows that Home takes input once the tutorial is skipped.
        s.Do("click ConfigButton", "wait 1");
        Assert.Contains("layers: ULConfig", s.Show());
    }

    [Fact]
    public void RestartWithTheSameSaveFolderBringsBackTheSameSaveAndGoesStraightHome()
    {
        using var s = new Session();
        s.ToHome();
        s.Do("click skipButton", "click skipDetermineButton");
        // JsonUtility text of the save is the snapshot that the save after Restart must equal.
        var before = UnityEngine.JsonUtility.ToJson(s.Saved());
        s.Restart();
        Assert.StartsWith("scene: Title", s.Show());
        Assert.Equal(before, UnityEngine.JsonUtility.ToJson(s.Saved()));
        // With GameStarted and the tutorial already stored, Start leads to Home without the
        // Opening or any talk text.
        s.Do("click StartButton", "wait 5");
        var show = s.Show();
        Assert.StartsWith("scene: Home", show);
        Assert.DoesNotContain("talkTextUi", show);
    }
}
