using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using GameModels.Unit;
using Veldarex.Ixveto.Utility;
using Xunit;

// J5–J11: floor and stage select, the parade battle, its pause, tutorials, clear and failure, and the tour, played through the host's commands.
public class BattleTests
{
    // A player past the opening, the home tutorials and the first battle tutorial, with the story stages up to lastStage cleared.
    static Session AtHome(int lastStage, Action<UsrSaveData> change = null)
    {
        var data = Session.Played(lastStage, false);
        change?.Invoke(data);
        return Session.AtHome(data);
    }

    static string Text(Session s, string name) => s.Texts(name).FirstOrDefault();

    static MasterDataManager Mst => MasterDataManager.Instance;

    static int Index(Session s, string name, string text) => s.Texts(name).ToList().IndexOf(text) + 1;

    // Home → Parade → the floor → the stage (by their names) → Start.
    static void ToStage(Session s, int stageId)
    {
        var stage = Mst.MstStage.GetEntityFromId(stageId);
        s.Do("click ParadeButton", "wait 2");
        s.Do("click FloorButton " + Index(s, "FloorNameText", Mst.MstFloor.GetEntityFromId(stage.FloorId).FloorName), "click NextButtonBtn", "wait 2");
        s.Do("click StageButton " + Index(s, "StageNameText", stage.StageName), "wait 1", "click NextButtonBtn", "wait 5");
    }

    // Summons the party by its keys every two seconds until a result layer opens.
    static string Fight(Session s, int seconds = 150, string keys = "T R E")
    {
        for (int t = 0; t < seconds && !s.Show().Contains("layers: UL"); t += 2)
            s.Do(keys.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(k => "key " + k).Append("wait 2").ToArray());
        return s.Do("wait 3", "show");
    }

    static UnitCore[] Units(Enums.TeamColor team) => UnityEngine.Object.FindObjectsOfType<UnitCore>()
        .Where(u => u.IsInitialized && u.TeamColor == team && u.MstUnitEntity.UnitDivision < Enums.UnitDivision.Spawner).ToArray();

    static UsrStageStatus Status(Session s, int stage) => s.Saved().UsrStages.UsrStageStatusList.Single(x => x.MstStageId == stage);

    [Fact]
    public void J5_FloorListHidesLockedFloorsAndTheStageListMarksClearedStagesAndStartsTheBattle()
    {
        using var s = AtHome(10);
        var show = s.Do("click ParadeButton", "wait 2", "show");
        Assert.Contains("layers: ULFloorSelect", show);
        Assert.Equal(new[] { Mst.MstFloor.GetEntityFromId(1).FloorName }, Session.Texts(show, "FloorNameText"));
        Assert.DoesNotContain("ToTourModeButton", show);
        Assert.Equal("2/11", Session.Texts(show, "StageStateText").Single());

        show = s.Do("click FloorButton", "click NextButtonBtn", "wait 2", "show");
        Assert.Contains("layers: ULFloorSelect > ULStageSelect", show);
        Assert.Equal(new[] { 1, 10, 20 }.Select(id => Mst.MstStage.GetEntityFromId(id).StageName), Session.Texts(show, "StageNameText"));
        Assert.Equal(2, Session.Texts(show, "ClearedText").Length);

        Assert.Contains("WithTutorialToggle=off", s.Do("click StageButton 2", "wait 1", "show"));
        Assert.Equal("WithTutorialToggle is on", s.Do("toggle WithTutorialToggle"));
        show = s.Do("click StageButton 3", "wait 1", "show");
        var stage20 = Mst.MstStage.GetEntityFromId(20);
        Assert.Equal(stage20.DropCoin.ToString(), Text(s, "PrevBonusCoin"));
        Assert.Equal(stage20.FirstBonusTicket.ToString(), Text(s, "PrevBonusTicket"));
        Assert.Contains("WithTutorialToggle=on", show);
        Assert.Equal("No active, interactable Toggle named WithTutorialToggle", s.Do("toggle WithTutorialToggle"));

        s.Do("click NextButtonBtn", "wait 5");
        Assert.StartsWith("scene: Battle", s.Show());
        Assert.Equal(stage20.StageName, Text(s, "StageNameText"));
        Assert.Equal(Mst.MstTutorialText.GetEntityListFromId(Enums.Tutorial.BattleRange).First().Text, Text(s, "talkTextUi"));
    }

    [Fact]
    public void J7_VoltageRisesSummonsSpendItUnitsFightAndBreakingTheRedBaseWins()
    {
        using var s = AtHome(Const.STAGE_ID_OPENING);
        ToStage(s, 10);
        Assert.DoesNotContain("talkTextUi", s.Show());
        s.Do("wait 3");
        int voltage = int.Parse(Text(s, "Voltage"));
        Assert.True(voltage >= 3, "voltage " + voltage);
        Assert.Equal("clicked UnitSlot1", s.Do("click UnitSlot1"));
        Assert.InRange(int.Parse(Text(s, "Voltage")), voltage - 3, voltage - 2);
        var pekomon = Assert.Single(Units(Enums.TeamColor.TeamBlue));
        Assert.Equal(1000, pekomon.MstUnitEntity.Id);
        float x = pekomon.transform.position.x;
        s.Do("wait 2");
        Assert.True(pekomon.transform.position.x < x - 1f, "blue units walk toward the red base");
        var enemy = Units(Enums.TeamColor.TeamRed).First();

        s.Do("wait 6");
        Assert.Contains(Enumerable.Range(0, 20).Select(_ => s.Do("wait 0.5", "show")), show => show.Contains("DamageText: "));
        Assert.True(pekomon == null || pekomon.HealthManager.CurrentHP.Value < pekomon.HealthManager.MaxHP.Value, "the first unit met an enemy");
        Assert.Equal("clicked SupportSlot1", s.Do("wait 3", "click SupportSlot1"));
        Assert.Equal("SupportSlot1 is not interactable", s.Do("click SupportSlot1"));

        var result = Fight(s);
        Assert.True(enemy == null, "the first enemy was knocked out and removed");
        Assert.Contains("layers: ULStageClear", result);
        var status = Status(s, 10);
        Assert.Contains(10, s.Saved().UsrStages.UsrStageFirstCleared);
        Assert.Equal((1, 1, true, true), (status.ClearedNum, status.ChallengedNum, status.TrophyGot, result.Contains("TrophyIcon")));

        // J10: a winning retry counts the clear again and keeps the best time.
        s.Do("click RetryButton", "wait 5");
        Assert.Contains("layers: ULStageClear", Fight(s));
        var again = Status(s, 10);
        Assert.Equal((2, Math.Min(status.ClearTimeSec, again.ClearTimeSec)), (again.ClearedNum, again.ClearTimeSec));
    }

    [Fact]
    public void J10_AFirstFloorClearPaysTheStageAndFloorBonusesAndAnnouncesUnlockedUnits()
    {
        using var s = AtHome(90, data =>
        {
            data.Exp = 90;
            foreach (var u in data.UsrUnitList) u.Level = 20;
        });
        ToStage(s, 100);
        var show = Fight(s);
        var stage = Mst.MstStage.GetEntityFromId(100);
        var floor = Mst.MstFloor.GetEntityFromId(1);
        Assert.Contains("layers: ULStageClear > ULFloorClear", show);
        Assert.Equal("+" + stage.DropExp, Text(s, "BonusExp"));
        Assert.Equal("2", Text(s, "Level"));
        Assert.Equal(new[] { stage.DropCoin.ToString(), floor.BonusCoin.ToString() }, Session.Texts(show, "BonusCoin"));
        Assert.Equal("NEW!", Text(s, "UnitGainTypeText"));

        var saved = s.Saved();
        var status = Status(s, 100);
        Assert.Contains(1, saved.UsrFloors.UsrFloorCleared);
        Assert.Contains(100, saved.UsrStages.UsrStageFirstCleared);
        Assert.Equal(1, status.ClearedNum);
        Assert.Equal(Session.Texts(show, "ClearTimeCurrent").Single(), $"{(int)status.ClearTimeSec / 60:D2}:{(int)status.ClearTimeSec % 60:D2}");
        Assert.Equal(2, saved.PlayerLevel);
        Assert.Equal(90 + stage.DropExp - Mst.MstExp.GetEntityFromLevel(1).Exp, saved.Exp);
        Assert.Equal(stage.DropCoin + floor.BonusCoin, saved.Coin);
        Assert.InRange(saved.ScoutTicket, stage.FirstBonusTicket + floor.BonusTicket, stage.FirstBonusTicket + floor.BonusTicket + 1);
        Assert.Contains(saved.UsrUnitList, u => u.MstUnitId == floor.BonusMstUnitId);
        Assert.Equal(status.TrophyGot ? 1 : 0, saved.GetTrophyNum(Enums.TrophyType.Stage));
        Assert.Equal(status.TrophyGot, show.Contains("TrophyIcon"));

        show = s.Do("click OkButton", "wait 2", "show");
        Assert.Contains("layers: ULStageClear > ULUnitUnlocked", show);
        Assert.Contains("SelectUnitButton", show);
        Assert.Contains("RetryButton, HomeButton", s.Do("click OkButton", "wait 2", "show"));
        s.Do("click HomeButton", "wait 5");
        Assert.Equal((stage.DropCoin + floor.BonusCoin).ToString("N0"), Text(s, "HoloCoinText"));
    }

    [Fact]
    public void J11_ALostBattleShowsAHintAndOffersPartyEditRetryAndHome()
    {
        using var s = AtHome(Const.STAGE_ID_OPENING);
        ToStage(s, 10);
        var show = Fight(s, 400, "");
        Assert.Contains("layers: ULStageFail", show);
        Assert.Contains(Text(s, "AchansHint"), Mst.MstHint.Entities.Select(h => h.Hint));
        Assert.DoesNotContain(10, s.Saved().UsrStages.UsrStageFirstCleared);
        Assert.Contains("layers: ULPartyUnitEdit", s.Do("click PartyEditButton", "wait 2", "show"));
        s.Do("click CloseButton", "wait 2", "click RetryButton", "wait 5");
        Assert.StartsWith("scene: Battle", s.Show());
        Assert.Equal(Mst.MstStage.GetEntityFromId(10).StageName, Text(s, "StageNameText"));
        Assert.Contains("layers: ULStageFail", Fight(s, 400, ""));
        s.Do("click ExitButton", "wait 5");
        Assert.StartsWith("scene: Home", s.Show());
    }

    [Fact]
    public void J9_PauseStopsTheBattleSavesVolumesAndRetryAndRetireWork()
    {
        using var s = AtHome(Const.STAGE_ID_OPENING);
        ToStage(s, 10);
        s.Do("wait 5", "click PauseButton", "wait 1");
        Assert.Contains("layers: ULPauseBattle", s.Show());
        var time = Text(s, "BattleTime");
        s.Do("wait 5");
        Assert.Equal(time, Text(s, "BattleTime"));
        s.Do("slide MasterSlider -2", "slide BgmSlider -7", "key Escape", "wait 1");
        Assert.Contains("layers: none", s.Show());
        Assert.Equal((-2f, -7f), (s.Saved().VolMst, s.Saved().VolBgm));
        s.Do("wait 3");
        Assert.NotEqual(time, Text(s, "BattleTime"));

        s.Do("key Escape", "wait 1", "click RetryButton", "wait 1");
        Assert.Contains("layers: ULPauseBattle > ULRetryConfirm", s.Show());
        s.Do("click RetryButton", "wait 5");
        Assert.Equal("00:00", Text(s, "BattleTime"));
        Assert.Equal(2, Status(s, 10).ChallengedNum);

        s.Do("wait 3", "click PauseButton", "wait 1", "click RetireButton", "wait 1", "click RetireButton", "wait 5");
        Assert.StartsWith("scene: Home", s.Show());
    }

    [Theory, InlineData(10, Enums.Tutorial.BattleBasic), InlineData(20, Enums.Tutorial.BattleRange), InlineData(30, Enums.Tutorial.BattleSynphony),
     InlineData(50, Enums.Tutorial.BattleFlag), InlineData(130, Enums.Tutorial.BattleAura)]
    public void J8_BattleTutorialsPlayTheirTextsAreRecordedAndThenTheParadeStarts(int stage, Enums.Tutorial tutorial)
    {
        using var s = AtHome(stage - 1, data => data.PlayedTutorials.Remove((int)tutorial));
        ToStage(s, stage);
        foreach (var line in Mst.MstTutorialText.GetEntityListFromId(tutorial))
        {
            s.Do("wait 2");
            Assert.Equal(line.Text, Text(s, "talkTextUi"));
            Assert.DoesNotContain((int)tutorial, s.Saved().PlayedTutorials);
            s.Do("click screenButton");
            for (int t = 1; t < 40 && Text(s, "talkTextUi") == line.Text; t++) s.Do(t % 4 == 0 ? "click screenButton" : "wait 0.5");
        }
        Assert.Null(Text(s, "talkTextUi"));
        Assert.Contains((int)tutorial, s.Saved().PlayedTutorials);
        s.Do("wait 3");
        Assert.NotEqual("00:00", Text(s, "BattleTime"));
    }

    [Fact]
    public void J8_SkippingABattleTutorialRecordsItAndStartsTheParade()
    {
        using var s = AtHome(Const.STAGE_ID_OPENING, data => data.PlayedTutorials.Remove((int)Enums.Tutorial.BattleBasic));
        ToStage(s, 10);
        Assert.NotNull(Text(s, "talkTextUi"));
        s.Do("wait 2", "click skipButton", "click skipDetermineButton", "wait 4");
        Assert.Null(Text(s, "talkTextUi"));
        Assert.Contains((int)Enums.Tutorial.BattleBasic, s.Saved().PlayedTutorials);
        Assert.NotEqual("00:00", Text(s, "BattleTime"));
    }

    [Fact]
    public void J6_TourModeRunsTheFloorsStagesInTurnWithRandomEnemiesAndRestartsFromTheFirst()
    {
        using var s = AtHome(300, data =>
        {
            foreach (var u in data.UsrUnitList) u.Level = 60;
        });
        var show = s.Do("click ParadeButton", "wait 2", "click ToTourModeButton", "wait 2", "show");
        Assert.Contains("layers: ULFloorSelect > ULFloorSelect", show);
        Assert.Equal(Mst.MstFloor.GetEntityFromId(101).FloorName, Session.Texts(show, "FloorNameText").Last());
        s.Do("click FloorButton", "click NextButtonBtn", "wait 5");
        var first = Mst.MstStage.GetEntityFromId(1010);
        Assert.Equal(first.StageName, Text(s, "StageNameText"));
        s.Do("wait 20");
        var known = Mst.MstStageEnemy.Entities.Where(e => e.StageId == 1010 && e.MstUnitId != 0).Select(e => e.MstUnitId);
        Assert.Contains(Units(Enums.TeamColor.TeamRed), u => !known.Contains(u.MstUnitEntity.Id));

        show = Fight(s, 200, "T R E");
        Assert.Contains("layers: ULStageClear", show);
        s.Do("click NextButton", "wait 5");
        Assert.Equal(Mst.MstStage.GetEntityFromId(1020).StageName, Text(s, "StageNameText"));
        Assert.Contains("layers: ULStageFail", Fight(s, 400, ""));
        s.Do("click RetryButton", "wait 5");
        Assert.Equal(first.StageName, Text(s, "StageNameText"));

        // A win of the floor's last stage (as Next from the one before loads it) offers no Next; Retry restarts from the first.
        SceneLoadManager.Instance.LoadScene(Scenes.Name.Battle, new BattleSceneParameter(Scenes.Name.Battle, 101, 1040)).Forget();
        s.Do("wait 5");
        Assert.Contains("layers: ULStageClear", Fight(s, 200));
        Assert.Equal("No active button named NextButton. Try: show", s.Do("click OkButton", "wait 2", "click NextButton"));
        s.Do("click RetryButton", "wait 5");
        Assert.Equal(first.StageName, Text(s, "StageNameText"));
    }
}
