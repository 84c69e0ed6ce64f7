/*
 * Plays the normal scout (J17) and the selectable scout (J18) from Home through Session commands.
 * After each step it checks the screen texts and the stored save. It then tests the scout rules
 * directly on ScoutModel with a seeded UnityEngine.Random. Fresh binds one save object to both
 * ScoutModel and UnitModel. Each rule test reads and changes that save to set the pity count, the
 * unlocked stages and the selectable-ticket status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameModels.Unit;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// J17–J18 played from Home, then the scout rules.
public class ScoutTests
{
    /// <summary>
    /// Maps a name shown on the result screen back to its master unit. First throws if no unit has
    /// that name.
    /// </summary>
    static MstUnitEntity Named(string name) => MasterDataManager.Instance.MstUnit.Entities.First(u => u.Name == name);

    /// <summary>
    /// One case skips the movie and keeps the first unit. The other lets the movie run out and
    /// keeps the second.
    /// </summary>
    [Theory, InlineData(true, 1), InlineData(false, 2)]
    public void J17_ScoutDrawsTwoPlaysTheMovieAndKeepsTheChosenOne(bool skip, int keep)
    {
        // One ticket, one level-reset point gain left and a pity count of 4 let the draw's effect
        // on each be checked. The 26 expected below matches the 30-scout pity noted further down,
        // less the 4 already counted.
        using var s = Session.AtHome(Player.Save(d => { d.ScoutTicket = 1; d.LevResetPtGetRemain = 1; d.ScoutNumForLimit = 4; }));
        s.Do("click ScoutButton", "wait 2");
        Assert.Contains("layers: ULScoutGacha", s.Show());
        foreach (var (name, text) in new[] { ("GachaName", MasterDataManager.Instance.MstScout.GetEntityFromId(1).Name), ("RankPercentR", "70%"), ("RankPercentSR", "25%"), ("RankPercentSSR", "5%"),
                     ("UpperLimitText", "26"), ("TalentListText_UR", Player.Mst(1021).Name + ", " + Player.Mst(1022).Name), ("SelectableCountText", "10"), ("CountToNoelMilkText", "1") })
            Assert.Equal(text, s.Text(name));
        // Snapshot before the draw, the baseline for unit, trophy and count comparisons.
        var before = s.Saved();

        s.Do("click ScoutGachaButton", "wait 1", "click GachaButton", "wait 1");
        Assert.Contains("layers: none", s.Show());  // the movie hides the layers and the home canvases
        Assert.Contains("GachaMovieSkipBtn", s.Show());
        // The save is already written while the movie plays. The ticket is spent, one reset point
        // is gained and scout 1's selectable count is 1.
        var drawn = s.Saved();
        Assert.Equal((0, 1, 3, 1), (drawn.ScoutTicket, drawn.LevResetPt, drawn.LevResetPtGetRemain, drawn.UsrScouts.Single(u => u.MstScoutId == 1).SelectableTicketCount));
        // Waiting 6 seconds instead of tapping skip lets the movie end by itself. Both paths must
        // reach the result layer.
        s.Do(skip ? "click GachaMovieSkipBtn" : "wait 6", "wait 1");
        Assert.Contains("layers: ULScoutGachaConfirm > ULScoutResult", s.Show());
        Assert.Contains("NoelMilkBox", s.Show());
        var names = s.Texts("NameText");
        Assert.Equal(2, names.Length);
        Assert.NotEqual(names[0], names[1]);

        s.Do("click SelectButton " + keep, "click SelectButton " + keep, "wait 1");  // a second tap before the layer closes changes nothing
        Assert.Contains("layers: ULScoutGacha\n", s.Show());
        Assert.Equal("ScoutGachaButton is not interactable", s.Do("click ScoutGachaButton"));  // no ticket left
        var after = s.Saved();
        // keep is 1 or 2, so the kept name is at index keep-1 and the other at 2-keep. For keep=2
        // the kept name is at 1 and the other at 0.
        var kept = Named(names[keep - 1]).Id;
        var other = Named(names[2 - keep]).Id;
        var was = before.UsrUnitList.FirstOrDefault(u => u.MstUnitId == kept);
        var now = Assert.Single(after.UsrUnitList, u => u.MstUnitId == kept);
        // A unit new to the player joins at limit break 0 and adds one collect trophy. An owned
        // one gains one limit break, capped at UNIT_LIMITBREAK_MAX.
        if (was == null)
            Assert.Equal((0, before.GetTrophyNum(Enums.TrophyType.Collect) + 1), (now.LimitBreak, after.GetTrophyNum(Enums.TrophyType.Collect)));
        else
            Assert.Equal(Math.Min(was.LimitBreak + 1, Const.UNIT_LIMITBREAK_MAX), now.LimitBreak);
        // The unit not kept keeps its limit breaks, or stays absent.
        Assert.Equal(before.UsrUnitList.Where(u => u.MstUnitId == other).Select(u => u.LimitBreak), after.UsrUnitList.Where(u => u.MstUnitId == other).Select(u => u.LimitBreak));
        Assert.Equal(before.UsrUnitList.Count + (was == null ? 1 : 0), after.UsrUnitList.Count);
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J18_SelectableScoutGivesTheChosenUnitForAStockedTicketUpToTheLimitBreakCap()
    {
        // Two stocked selectable tickets for scout 1, and unit 1022 already at the limit-break
        // cap.
        using var s = Session.AtHome(Player.Save(d =>
        {
            d.UsrScouts.Add(new UsrScout { MstScoutId = 1, SelectableTicketStock = 2 });
            d.UsrUnitList.Add(new UsrUnit { UsrUnitId = 5, MstUnitId = 1022, Level = 1, LimitBreak = Const.UNIT_LIMITBREAK_MAX, MstAbilityIdList = new List<int>() });
        }));
        s.Do("click ScoutButton", "wait 2", "click SelectableScoutButton", "wait 1");
        Assert.Contains("layers: ULSelectScout", s.Show());
        // One select button is expected per distinct unit id in scout 1's pool.
        int listed = MasterDataManager.Instance.MstScoutUnit.GetEntityFromGachaId(1).Select(u => u.UnitId).Distinct().Count();
        Assert.Equal(listed, Session.Listed(s.Show(), "buttons").Count(b => b.StartsWith("SelectUnitButton")));
        Assert.Equal("GachaButton is not interactable", s.Do("click GachaButton"));

        s.Do("click SelectUnitButton 1", "wait 1");  // Pekora, not owned yet
        Assert.Equal(Player.Mst(1021).Name, s.Text("UnitPrevName"));
        s.Do("click GachaButton", "wait 1", "click CloseButton", "wait 1");  // the confirm, cancelled, leaves the choice shown
        Assert.Equal(Player.Mst(1021).Name, s.Text("UnitPrevName"));
        // The preview's DPS is the level-1 power divided by the attack duration, rounded to an
        // int.
        Assert.Equal(Mathf.RoundToInt(StatusCalculator.CalcUnitParameter(Player.Mst(1021), 1).Power / Player.Mst(1021).AtkDuration).ToString(), s.Text("UnitPrevDPS"));
        s.Do("click GachaButton", "wait 1", "click GachaButton", "wait 1");
        Assert.Contains("layers: ULSelectScoutConfirm > ULSelectScoutResult", s.Show());
        Assert.Contains("NewTextObj", s.Show());
        var save = s.Saved();
        // The new unit joins at limit break 0, the stock falls from 2 to 1 and the collect trophy
        // count is 1.
        Assert.Equal((0, 1, 1), (Assert.Single(save.UsrUnitList, u => u.MstUnitId == 1021).LimitBreak, save.UsrScouts.Single().SelectableTicketStock,
            save.GetTrophyNum(Enums.TrophyType.Collect)));
        s.Do("click CloseButton", "wait 1");
        Assert.Contains("layers: ULScoutGacha\n", s.Show());
        Assert.Equal("1", s.Text("StockSelectTicketText"));

        s.Do("click SelectableScoutButton", "wait 1", "click SelectUnitButton 2", "wait 1");  // Flare, already at the cap
        Assert.Equal(Player.Mst(1022).Name, s.Text("UnitPrevName"));
        s.Do("click GachaButton", "wait 1", "click GachaButton", "wait 1", "click CloseButton", "wait 1");
        save = s.Saved();
        // Choosing a capped unit still spends the last ticket (stock 1 to 0), while its limit
        // break stays at the cap.
        Assert.Equal((Const.UNIT_LIMITBREAK_MAX, 0), (save.UsrUnitList.Single(u => u.MstUnitId == 1022).LimitBreak, save.UsrScouts.Single().SelectableTicketStock));
        Assert.Equal("SelectableScoutButton is not interactable", s.Do("click SelectableScoutButton"));
        Assert.Empty(s.Errors());
    }

    // ---- rules ----

    static (MstScoutEntity scout, UsrSaveData save) Fresh()
    {
        // Both models share this save, so draws read its cleared stages and status changes land in
        // it.
        var save = Player.Save();
        ScoutModel.SaveData = save;
        UnitModel.SaveData = save;
        return (MasterDataManager.Instance.MstScout.GetEntityFromId(1), save);
    }

    [Fact]
    public void LotteryRanksFollowTheBordersThePityGivesTheTopRankAndARankWithNothingUnlockedDrawsNothing()
    {
        using var s = new Session();
        var (scout, save) = Fresh();
        // A fixed seed makes the 6000 draws and their ratios repeatable.
        UnityEngine.Random.InitState(11);
        var ranks = new Dictionary<int, int>();
        const int draws = 6000;
        for (int i = 0; i < draws; i++)
        {
            // Resetting the pity count before each draw keeps the ratios down to the rank borders
            // alone.
            save.ScoutNumForLimit = 0;
            var unit = ScoutModel.Lottery(scout);
            ranks[unit.Rank] = ranks.GetValueOrDefault(unit.Rank) + 1;
            // Every drawn unit either has no unlock stage (0) or has its stage first-cleared.
            Assert.True(unit.UnlockCondStageId == 0 || save.UsrStages.UsrStageFirstCleared.Contains(unit.UnlockCondStageId));
            if (unit.Rank == 1) Assert.Equal(Enums.UnitDivision.Mascot, unit.UnitDivision);
            else Assert.Contains(MasterDataManager.Instance.MstScoutUnit.GetEntityFromGachaId(scout.Id), u => u.UnitId == unit.Id);
        }
        // A ±0.02 share of 6000 draws allows 120 draws either way, and ±0.01 allows 60.
        Assert.InRange(ranks[1] / (float)draws, Const.SCOUT_RANK_BORDER[2] - 0.02f, Const.SCOUT_RANK_BORDER[2] + 0.02f);
        Assert.InRange(ranks[3] / (float)draws, 1 - Const.SCOUT_RANK_BORDER[3] - 0.01f, 1 - Const.SCOUT_RANK_BORDER[3] + 0.01f);

        for (int seed = 0; seed < 20; seed++)
        {
            UnityEngine.Random.InitState(seed);
            // At the pity threshold the draw must be top rank, and the counter goes back to 0.
            save.ScoutNumForLimit = Const.SCOUT_UR_TENJOU - 1;
            Assert.Equal(3, ScoutModel.Lottery(scout).Rank);  // the 30th scout without a top rank gives one
            Assert.Equal(0, save.ScoutNumForLimit);
            save.ScoutNumForLimit = 5;
            var rank = ScoutModel.Lottery(scout, false).Rank;  // the second draw of a scout does not count
            // A second draw leaves the count at 5 unless it happens to be top rank, which still
            // resets it.
            Assert.Equal(rank == 3 ? 0 : 5, save.ScoutNumForLimit);
        }
        save.UsrStages.UsrStageStatusList.Clear();  // with no stage cleared no top-rank unit of the scout is unlocked: nothing to draw
        Assert.Null(ScoutModel.LotteryByRank(scout, 3, false));
    }

    [Fact]
    public void TheSecondDrawOfAScoutIsReRolledUntilItDiffersFromTheFirst()
    {
        using var s = new Session();
        var (scout, _) = Fresh();
        // The confirm layer is built bare. Its non-public LayerParam is set through Serialized.Set
        // and LotteryRecursive is reached by reflection.
        var confirm = new GameObject("ULScoutGachaConfirm").AddComponent<ULScoutGachaConfirm>();
        Serialized.Set(confirm, "LayerParam", new ULScoutGachaConfirm.Param { MstScoutEntity = scout });
        var lottery = typeof(ULScoutGachaConfirm).GetMethod("LotteryRecursive", BindingFlags.Instance | BindingFlags.NonPublic);
        UnityEngine.Random.InitState(3);
        foreach (var first in new[] { 1000, 1001, 1002 })  // the rank-1 pool is the three unlocked mascots
        {
            var drawn = new List<ULScoutResult.GachaResult> { new ULScoutResult.GachaResult { MstUnitEntity = Player.Mst(first) } };
            // Each of the 200 rank-1 re-draws must avoid the first unit's id, leaving two of the
            // three mascots possible.
            for (int i = 0; i < 200; i++) Assert.NotEqual(first, ((MstUnitEntity)lottery.Invoke(confirm, new object[] { 1, drawn })).Id);
        }
    }

    [Fact]
    public void EverySelectableTicketNumScoutsStockOneSelectableTicket()
    {
        using var s = new Session();
        var (scout, save) = Fresh();
        for (int n = 1; n <= 2 * scout.SelectableTicketNum; n++)
        {
            // Only every SelectableTicketNum-th count-up returns true. The count wraps to 0 and
            // the stock rises by one. With a SelectableTicketNum of 10, call 10 gives count 0 and
            // stock 1, and call 15 gives count 5 and stock 1.
            Assert.Equal(n % scout.SelectableTicketNum == 0, ScoutModel.CountUpSelectableTicketCount(scout));
            var status = ScoutModel.GetScoutStatus(scout.Id);
            Assert.Equal((n % scout.SelectableTicketNum, n / scout.SelectableTicketNum), (status.SelectableTicketCount, status.SelectableTicketStock));
        }
        // The status returned is the same object held in the save, and the save has only that one
        // entry.
        Assert.Same(save.UsrScouts.Single(), ScoutModel.GetScoutStatus(scout.Id));
    }
}
