/*
 * Drives the stage list's special stages from Home. The ending is reached from its list entry or
 * from the last story stage's clear screen (J30), followed by the developer message pages (J31)
 * and the opening replay (J2). Each journey starts from a Session.Played save and goes in through
 * ChooseStage. It then checks the scene, the shown texts and the stored save. A last test loads
 * the developer message scene twice directly to check that clears are counted per visit but
 * first-clear rewards come once.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Veldarex.Ixveto.Utility;
using Xunit;

// J30, J31 and J2 from Parade: the special stages of the stage list, then the clear bookkeeping they share.
public class SpecialStageTests
{
    // Home → Parade → the floor → its n-th stage → Next.
    static void ChooseStage(Session s, int floor, int stage)
    {
        // Floor and stage are positions in the lists, and each Next moves past that choice.
        s.Do("click ParadeButton", "wait 1", "click FloorButton " + floor, "click NextButtonBtn", "wait 1", "click StageButton " + stage, "click NextButtonBtn");
    }

    /// <summary>
    /// Single throws unless the save holds exactly one status for that stage.
    /// </summary>
    static UsrStageStatus Status(UsrSaveData save, int stage) => save.UsrStages.UsrStageStatusList.Single(x => x.MstStageId == stage);

    // The ending from its stage in the list, or from the Endroll button of the last story stage's first clear.
    [Theory, InlineData(false), InlineData(true)]
    public void J30_TheEndingParadesOwnUnitsRollsCreditsAndFireworksThenSavesItsClearAndGoesHome(bool fromClearScreen)
    {
        // From the clear screen, the save stops one story stage short so that stage's first clear
        // can open the ending. Otherwise the last story stage is already cleared.
        var data = Session.Played(fromClearScreen ? Const.STAGE_ID_BEFORE_TEMPLAST_STORY_STAGE : Const.STAGE_ID_TEMPLAST_STORY_STAGE, false);
        // Every owned unit is raised to level 60 for the battle played below.
        foreach (var u in data.UsrUnitList) u.Level = 60;
        using var s = Session.AtHome(data);
        if (fromClearScreen)
        {
            ChooseStage(s, 4, 5);
            // Presses keys T, R and E every 2 seconds until the Endroll button shows, at most 100
            // rounds (t up to 200).
            for (int t = 0; t < 200 && !s.Show().Contains("EndrollButton"); t += 2) s.Do("key T", "key R", "key E", "wait 2");
            var clear = s.Do("wait 2", "click OkButton", "wait 2", "show");
            Assert.Contains("layers: ULStageClear", clear);
            Assert.DoesNotContain("RetryButton", clear);
            // Re-read so the parade and reward baselines below include this new clear.
            data = s.Saved();
            Assert.Contains(Const.STAGE_ID_TEMPLAST_STORY_STAGE, data.UsrStages.UsrStageFirstCleared);
            s.Do("click EndrollButton");
        }
        else ChooseStage(s, 4, 6);
        var show = s.Do("wait 3", "show");
        Assert.StartsWith("scene: Staffroll", show);
        Assert.Contains("ProdStaffText1: Production: Veldarex", show);
        Assert.Contains("layers: ULConfig", s.Do("click ConfigButton", "wait 1", "show"));
        s.Do("click CloseButton", "wait 1");

        show = s.Do("wait 12", "show");
        var parade = Session.Listed(show, "animations").Where(a => a.StartsWith("UIUnit_"));
        Assert.Equal(data.UsrUnitList.Select(u => "UIUnit_" + u.MstUnitId + "(Clone)=Walk").OrderBy(n => n), parade.OrderBy(n => n));
        Assert.Contains("ProdStaffText2:", show);
        // About 15 seconds in, the ending's clear is not yet stored. It appears only after the
        // wait below, together with the fireworks.
        Assert.DoesNotContain(Const.STAGE_ID_ENDROLL, s.Saved().UsrStages.UsrStageFirstCleared);

        s.Do("wait 34");
        Assert.True(Object.FindObjectsOfType<SelfDisableByTimer>().Count(f => f.name.StartsWith("Hanabi")) > 0);
        var saved = s.Saved();
        Assert.Contains(Const.STAGE_ID_ENDROLL, saved.UsrStages.UsrStageFirstCleared);
        Assert.True(Status(saved, Const.STAGE_ID_ENDROLL).TrophyGot);
        // The ending's first clear adds its bonus tickets and one stage trophy.
        Assert.Equal(data.ScoutTicket + MasterDataManager.Instance.MstStage.GetEntityFromId(Const.STAGE_ID_ENDROLL).FirstBonusTicket, saved.ScoutTicket);
        Assert.Equal(data.GetTrophyNum(Enums.TrophyType.Stage) + 1, saved.GetTrophyNum(Enums.TrophyType.Stage));
        Assert.Contains("NextButton [x]", s.Show());

        show = s.Do("wait 10", "show");
        Assert.Contains("ThankYouText: Thank you for playing!", show);
        s.Do("click NextButton", "wait 5");
        Assert.StartsWith("scene: Home", s.Show());
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J31_TheDeveloperMessagePagesForwardAndBackSavesItsClearAndGoesHome()
    {
        // The save has every story stage up to the ending cleared, the baseline for the tickets
        // and trophy checked below.
        var data = Session.Played(Const.STAGE_ID_ENDROLL, false);
        using var s = Session.AtHome(data);
        ChooseStage(s, 4, 7);
        var show = s.Do("wait 3", "show");
        Assert.StartsWith("scene: FromVeldarex", show);
        Assert.Contains("PageNumText: 1/3", show);
        Assert.Contains("MessagePage1: Thank you", show);
        var saved = s.Saved();
        // The clear is already stored on arrival, before any page is turned.
        Assert.Equal(1, Status(saved, Const.STAGE_ID_DEV_MESSAGE).ClearedNum);
        Assert.Equal(data.ScoutTicket + MasterDataManager.Instance.MstStage.GetEntityFromId(Const.STAGE_ID_DEV_MESSAGE).FirstBonusTicket, saved.ScoutTicket);
        Assert.Equal(data.GetTrophyNum(Enums.TrophyType.Stage) + 1, saved.GetTrophyNum(Enums.TrophyType.Stage));

        // Two Next taps from page 1 reach page 3, which replaces page 1. One Prev tap then shows
        // page 2.
        show = s.Do("click NextButton", "wait 1", "click NextButton", "wait 1", "show");
        Assert.Contains("PageNumText: 3/3", show);
        Assert.Contains("MessagePage3:", show);
        Assert.DoesNotContain("MessagePage1:", show);
        show = s.Do("click PrevButton", "wait 1", "show");
        Assert.Contains("PageNumText: 2/3", show);
        Assert.Contains("MessagePage2:", show);
        s.Do("click HomeButton", "wait 5");
        Assert.StartsWith("scene: Home", s.Show());
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J2_ChoosingTheOpeningStageReplaysTheOpeningAndReturnsHome()
    {
        using var s = Session.AtHome(Session.Played(Const.STAGE_ID_UNLOCK_GAME, false));
        ChooseStage(s, 1, 1);
        Assert.StartsWith("scene: Opening", s.Do("wait 3", "show"));
        Assert.Contains("TextList0:", s.Do("wait 5", "show"));
        // The opening is waited out rather than skipped, and the game returns Home by itself.
        s.Do("wait 101");
        Assert.StartsWith("scene: Home", s.Show());
        // 2 is the clear from the Played save plus this replay.
        Assert.Equal(2, Status(s.Saved(), Const.STAGE_ID_OPENING).ClearedNum);
        Assert.Empty(s.Errors());
    }

    // The special stages' bookkeeping: each visit counts a clear; the first-clear tickets and the stage trophy come once.
    [Fact]
    public void ASpecialStagePaysItsFirstClearTicketsAndTrophyOnlyOnce()
    {
        var data = Session.Played(Const.STAGE_ID_ENDROLL, false);
        using var s = Session.AtHome(data);
        int ticket = MasterDataManager.Instance.MstStage.GetEntityFromId(Const.STAGE_ID_DEV_MESSAGE).FirstBonusTicket;
        // A positive ticket count keeps the paid-once check meaningful.
        Assert.True(ticket > 0);
        for (int visit = 1; visit <= 2; visit++)
        {
            // Loads the scene directly, without the stage list. The load is not awaited, so the
            // wait covers it.
            SceneLoadManager.Instance.LoadScene(Scenes.Name.FromVeldarex).Forget();
            s.Do("wait 3");
            var saved = s.Saved();
            // Each visit adds a clear. The first-cleared list keeps one entry, and the tickets and
            // trophy stay at their first-visit values.
            Assert.Equal(visit, Status(saved, Const.STAGE_ID_DEV_MESSAGE).ClearedNum);
            Assert.Single(saved.UsrStages.UsrStageFirstCleared, Const.STAGE_ID_DEV_MESSAGE);
            Assert.Equal(data.ScoutTicket + ticket, saved.ScoutTicket);
            Assert.Equal(data.GetTrophyNum(Enums.TrophyType.Stage) + 1, saved.GetTrophyNum(Enums.TrophyType.Stage));
        }
    }
}
