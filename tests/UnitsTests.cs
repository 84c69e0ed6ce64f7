/*
 * Exercises the Home screens that manage units (party edit, party summary, unit list, level-up,
 * ability gain, level reset) and then the rules behind them. Player builds the shared save from
 * Session.Played(30): it adds a level-9 unit (MstUnitId 1010) as UsrUnitId 4 and support card
 * 7001, and sets 20000 coins and 5 scout tickets. The caller's change is applied last. Expected
 * screen texts come from StatusCalculator and master data through Score and PartyScore, so screens
 * are checked against those formulas. The rule tests call StatusCalculator, AbilityModel and
 * MstUnitLevel directly without clicking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using GameModels.Unit;
using UnityEngine;
using UnityEngine.StandIn;
using Veldarex.Ixveto.Utility;
using Xunit;

// A player past stage 30 (party edit, unit list and scout open), every home tutorial seen, with a level-9 SR unit and a second card.
static class Player
{
    /// <summary>
    /// change runs after the defaults, so it wins: Save(d =&gt; d.Coin = 600) ends with 600 coins.
    /// The added unit is the fourth entry, which the tests reach as UsrUnitList[3].
    /// </summary>
    public static UsrSaveData Save(Action<UsrSaveData> change = null)
    {
        var data = Session.Played(30);
        data.UsrUnitList.Add(new UsrUnit { UsrUnitId = 4, MstUnitId = 1010, Level = 9, MstAbilityIdList = new List<int>() });
        data.UsrSupportCards.Add(new UsrSupportCard { MstSupportCardId = 7001 });
        data.Coin = 20000;
        data.ScoutTicket = 5;
        change?.Invoke(data);
        return data;
    }

    /// <summary>
    /// Assert.Single fails on zero or several matches, so Text also checks that the name appears
    /// once on screen.
    /// </summary>
    public static string Text(this Session s, string name) => Assert.Single(s.Texts(name));

    public static MstUnitEntity Mst(int mstUnitId) => MasterDataManager.Instance.MstUnit.GetEntityFromId(mstUnitId);

    /// <summary>
    /// Level plus LimitBreak is the effective level: Level 9 with LimitBreak 2 is computed at 11.
    /// The total is scored against the same master entry.
    /// </summary>
    public static int Score(UsrUnit u) =>
        StatusCalculator.CalcTotalScore(StatusCalculator.CalcUnitParameter(Mst(u.MstUnitId), u.Level + u.LimitBreak, u.MstAbilityIdList), Mst(u.MstUnitId));

    /// <summary>
    /// Sums Score over the members of the party whose UsrPartySeq equals CurrentPartySeq; First
    /// throws if no such party or unit exists.
    /// </summary>
    public static int PartyScore(UsrSaveData save) =>
        save.UsrBattlePartyList.First(p => p.UsrPartySeq == save.CurrentPartySeq).PartyUnitIdList.Sum(id => Score(save.UsrUnitList.First(u => u.UsrUnitId == id)));
}

// J12–J16 played from Home, then the rules they rest on.
public class UnitsTests
{
    /// <summary>
    /// Looks a party up by its sequence number, not by its place in the list.
    /// </summary>
    static UsrParty Party(UsrSaveData save, int seq) => save.UsrBattlePartyList.First(p => p.UsrPartySeq == seq);

    [Fact]
    public void J12_PartyEditAddsReordersReplacesAndRemovesUnitsAndCardsAndSwitchesParties()
    {
        // Adds a fifth unit, UsrUnitId 5 at level 1, as a candidate for replacing a slot.
        using var s = Session.AtHome(Player.Save(d => d.UsrUnitList.Add(new UsrUnit { UsrUnitId = 5, MstUnitId = 1011, Level = 1, MstAbilityIdList = new List<int>() })));
        s.Do("click PartyEditButton", "wait 2");
        Assert.Contains("layers: ULPartyUnitEdit", s.Show());
        // The score text is compared with PartyScore after edits, so it must refresh whenever the
        // party changes.
        Assert.Equal(Player.PartyScore(s.Saved()).ToString(), s.Text("PartScoreText"));

        s.Do("click SelectUnitButton", "wait 0.5");  // the highest level first: Nousagi, bound for the first free slot
        Assert.Equal(Player.Mst(1010).Name, s.Text("UnitPrevName"));
        s.Do("click ChangePartyUnitButton", "wait 0.5");
        // Unit 4 goes into the fourth slot, growing the party from three units to four.
        Assert.Equal(new[] { 1, 2, 3, 4 }, Party(s.Saved(), 1).PartyUnitIdList);
        Assert.Equal(Player.PartyScore(s.Saved()).ToString(), s.Text("PartScoreText"));

        s.Do("click PartySlot1", "click LeftButton", "wait 0.5");  // slot 1 moves one place on
        // Traced: [1,2,3,4] with slot 1 moved gives [2,1,3,4], a swap with its neighbour.
        Assert.Equal(new[] { 2, 1, 3, 4 }, Party(s.Saved(), 1).PartyUnitIdList);
        s.Do("click PartySlot3", "click SelectUnitButton", "click ChangePartyUnitButton", "wait 0.5");
        // Selecting for a filled slot replaces it in place: slot 3's unit 3 becomes 5 and the
        // length stays four.
        Assert.Equal(new[] { 2, 1, 5, 4 }, Party(s.Saved(), 1).PartyUnitIdList);
        s.Do("click PartySlot2", "wait 0.5");
        Assert.Equal(Player.Mst(1000).Name, s.Text("UnitPrevName"));
        s.Do("click RemoveFromPartyButton", "wait 0.5");
        // Slot 2 held unit 1 (MstUnitId 1000); removing it closes the gap, giving [2,5,4].
        Assert.Equal(new[] { 2, 5, 4 }, Party(s.Saved(), 1).PartyUnitIdList);
        Assert.Equal(Player.PartyScore(s.Saved()).ToString(), s.Text("PartScoreText"));

        s.Do("click SelectSupportButton", "click ChangePartyUnitButton", "wait 0.5");
        // The party's cards then read 7002, 7001; removing SupportSlot1 drops 7002, so slots count
        // from 1 in list order.
        Assert.Equal(new[] { 7002, 7001 }, Party(s.Saved(), 1).UsrSupportCardList.Select(c => c.MstSupportCardId));
        s.Do("click SupportSlot1", "click RemoveFromPartyButton", "wait 0.5");
        Assert.Equal(new[] { 7001 }, Party(s.Saved(), 1).UsrSupportCardList.Select(c => c.MstSupportCardId));

        // Party buttons set CurrentPartySeq directly; Right from 3 gives 4.
        s.Do("click ChangePartyBtn3", "wait 0.5");
        Assert.Equal(3, s.Saved().CurrentPartySeq);
        Assert.Equal(Player.PartyScore(s.Saved()).ToString(), s.Text("PartScoreText"));
        s.Do("click ChangePartyBtnRight", "wait 0.5");
        Assert.Equal(4, s.Saved().CurrentPartySeq);
        s.Do("click ChangePartyBtn1", "wait 0.5");
        // From party 1 there is no left neighbour; Do reports the refused click instead of
        // throwing.
        Assert.Equal("ChangePartyBtnLeft is not interactable", s.Do("click ChangePartyBtnLeft"));
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J13_PartySummaryShowsTheCurrentPartyScoreCardsAndTrophyBonus()
    {
        using var s = Session.AtHome(Player.Save(d => d.PlayerName = "Pekora"));
        s.Do("click PartyEditButton", "wait 2", "click PartySummaryBtn", "wait 1");
        // The summary opens as a child of the editor, shown as "parent > child".
        Assert.Contains("layers: ULPartyUnitEdit > ULPartySummary", s.Show());
        var save = s.Saved();
        // The score shows twice, in the editor beneath and in the summary, and both must equal
        // PartyScore.
        Assert.Equal(new[] { Player.PartyScore(save).ToString(), Player.PartyScore(save).ToString() }, s.Texts("PartScoreText"));
        Assert.Equal(new[] { "Pekora" }, s.Texts("PlayerNameText").Distinct());
        // Unit scores are listed in party 1's member order.
        Assert.Equal(Party(save, 1).PartyUnitIdList.Select(id => Player.Score(save.UsrUnitList.First(u => u.UsrUnitId == id)).ToString()), s.Texts("UnitScore"));
        Assert.Equal(save.GetTrophyNum(Enums.TrophyType.Stage).ToString(), s.Text("TrophyStgNumText"));
        Assert.Equal("+" + TrophyModel.GetTotalBonus().VltInitialBonus, s.Text("VltInitText"));
        s.Do("click CloseButton", "wait 1");
        // The trailing newline ensures no layer remains above the editor after Close.
        Assert.Contains("layers: ULPartyUnitEdit\n", s.Show());
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J14_UnitListPreviewsOwnedUnitsAndCardsAndOpensLevelUp()
    {
        // LimitBreak 2 and ability 1 make the preview's stats use effective level 11 while the
        // level text still shows 9.
        using var s = Session.AtHome(Player.Save(d => { d.UsrUnitList[3].LimitBreak = 2; d.UsrUnitList[3].MstAbilityIdList.Add(1); }));
        s.Do("click UnitListButton", "wait 2");
        // One SelectUnitButton per owned unit, and no level-up button until a unit is chosen.
        Assert.Equal(4, Session.Listed(s.Show(), "buttons").Count(b => b.StartsWith("SelectUnitButton")));
        Assert.DoesNotContain("UnitLevelUpBtn", s.Show());
        s.Do("click SelectUnitButton 4", "wait 1");
        var unit = s.Saved().UsrUnitList[3];
        var mst = Player.Mst(unit.MstUnitId);
        var p = StatusCalculator.CalcUnitParameter(mst, unit.Level + unit.LimitBreak, unit.MstAbilityIdList);
        // DPS is Power over AtkDuration rounded to nearest: Power 300 with AtkDuration 1.5 shows
        // "200".
        foreach (var (name, text) in new[] { ("UniPrevRankText", Const.UNIT_RANK_TEXT[2]), ("UnitPrevName", mst.Name), ("UnitPrevLevel", "9"), ("LimitBreakText", "2"),
                     ("UnitPrevScore", Player.Score(unit).ToString()), ("UnitPrevCost", mst.Cost.ToString()), ("UnitPrevHP", p.HP.ToString()),
                     ("UnitPrevATK", p.Power.ToString()), ("UnitPrevDPS", Mathf.RoundToInt(p.Power / mst.AtkDuration).ToString()) })
            Assert.Equal(text, s.Text(name));
        Assert.Contains(MasterDataManager.Instance.MstAbility.GetEntityFromId(1).Name + " + 5%", s.Text("UnitPrevAbility"));
        s.Do("click SelectSupportButton 2", "wait 1");
        Assert.Equal(MasterDataManager.Instance.MstSupportCard.GetEntityFromId(7001).Name, s.Text("SuppPrevName"));
        // Choosing a card replaces the unit preview, so the unit is chosen again below before
        // opening level-up.
        Assert.DoesNotContain("UnitPrevName", s.Show());
        s.Do("click SelectUnitButton 4", "wait 1", "click UnitLevelUpBtn", "wait 1");
        Assert.Contains("layers: ULUnitLevelUp\n", s.Show());
        Assert.Equal(mst.Name, s.Text("NameText"));
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J15_LevelUpPaysCoinsAndAtAnAbilityLevelPutsTheDrawnAbilityInAnOpenSlot()
    {
        using var s = Session.AtHome(Player.Save(d => d.Coin = 600));
        s.Do("click UnitListButton", "wait 2", "click SelectUnitButton 4", "wait 1", "click UnitLevelUpBtn", "wait 1");
        // With 600 coins the level-up layer's coin text reads 500, the value this test expects to
        // be spent on the level-up.
        Assert.Equal("500", s.Texts("HoloCoinText").Last());
        s.Do("click LevelupButtonBtn", "wait 1");
        var save = s.Saved();
        Assert.Equal(10, save.UsrUnitList[3].Level);
        // Level 9 to 10 takes 500 of the 600 coins, leaving 100.
        Assert.Equal(100, save.Coin);
        // Level 10 opens ULGainAbility on top of the level-up layer.
        Assert.Contains("layers: ULUnitLevelUp > ULGainAbility", s.Show());
        var offered = s.Text("newAbilityText");
        s.Do("click gainAbilityButtonBtn", "wait 1");
        // The unit had no abilities, so the drawn one is the single entry; its "name + percent"
        // text must match what was offered.
        var ability = MasterDataManager.Instance.MstAbility.GetEntityFromId(Assert.Single(s.Saved().UsrUnitList[3].MstAbilityIdList));
        var gained = ability.Name + " + " + Mathf.FloorToInt(ability.Ratio * 100) + "%";
        Assert.Contains(gained, offered);
        Assert.Contains(gained, s.Texts("AbilityText")[0]);  // the level-up layer beneath shows the ability as soon as the gain closes
        Assert.Equal("10", s.Text("LevelText"));
        // With 100 coins left the button refuses clicks and the coins stay unchanged.
        Assert.Equal("LevelupButtonBtn is not interactable", s.Do("click LevelupButtonBtn"));
        Assert.Equal(100, s.Saved().Coin);
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J16_LevelResetRefundsEveryLevelsCoinsClearsAbilitiesAndSpendsThePoint()
    {
        using var s = Session.AtHome(Player.Save(d => { d.LevResetPt = 1; d.UsrUnitList[3].MstAbilityIdList.Add(1); }));
        s.Do("click UnitListButton", "wait 2", "click SelectUnitButton 1", "wait 1", "click UnitLevelUpBtn", "wait 1");
        // The first unit listed here is at level 1, so the reset is refused.
        Assert.Equal("LevelResetButton is not interactable", s.Do("click LevelResetButton"));  // level 1: nothing to reset
        s.Do("click CloseButton", "wait 1", "click SelectUnitButton 4", "wait 1", "click UnitLevelUpBtn", "wait 1", "click LevelResetButton", "wait 1");
        Assert.Contains("layers: ULLevelResetConfirm", s.Show());
        // The refund is the CoinCost of entries with Id 1 to 8, the steps from level 1 up to 9,
        // shown with invariant "N0" grouping (1234 as "1,234").
        int refund = MasterDataManager.Instance.MstUnitLevel.Entities.Where(e => e.Id < 9).Sum(e => e.CoinCost);
        Assert.Equal(refund.ToString("N0", System.Globalization.CultureInfo.InvariantCulture), s.Text("GainCoinText"));
        // The confirm layer's LevelResetButton carries out the reset.
        s.Do("click LevelResetButton", "wait 1");
        var save = s.Saved();
        // After the reset the unit is at level 1 with no abilities, the coins are 20000 plus the
        // refund, and no point is left.
        Assert.Equal((1, 0, 20000 + refund, 0), (save.UsrUnitList[3].Level, save.UsrUnitList[3].MstAbilityIdList.Count, save.Coin, save.LevResetPt));
        Assert.Contains("layers: ULUnitLevelUp\n", s.Show());  // the level-up layer shows the reset unit and the save at once
        Assert.Equal(("1", (20000 + refund).ToString("N0", System.Globalization.CultureInfo.InvariantCulture), "0"), (s.Text("LevelText"), s.Text("CurrentCoinText"), s.Text("CurrLevResetPtText")));
        Assert.Equal("LevelResetButton is not interactable", s.Do("click LevelResetButton"));  // no point left
        // Levelling up still works after the reset.
        Assert.Equal("clicked LevelupButtonBtn", s.Do("click LevelupButtonBtn"));
        Assert.Empty(s.Errors());
    }

    // ---- rules ----

    [Fact]
    public void StatusGrowsWithLevelAndAbilitiesAndTheScoreFollows()
    {
        using var s = new Session();
        var mst = Player.Mst(1010);
        var abilities = MasterDataManager.Instance.MstAbility.Entities;
        // Takes the first ability of each of the Power, HP and Defense types.
        var (power, hp, guard) = (abilities.First(a => a.AbilityType == Enums.AbilityType.Power), abilities.First(a => a.AbilityType == Enums.AbilityType.HP),
            abilities.First(a => a.AbilityType == Enums.AbilityType.Defense));
        var lv1 = StatusCalculator.CalcUnitParameter(mst, 1);
        var lv9 = StatusCalculator.CalcUnitParameter(mst, 9);
        var boosted = StatusCalculator.CalcUnitParameter(mst, 9, new List<int> { power.Id, hp.Id, guard.Id });
        // Growth is linear: level 9 is the initial value plus 8 growth steps, and BlueAttack
        // ignores level.
        Assert.Equal((mst.InitialHP + 8 * mst.GrowthHP, mst.InitialPower + 8 * mst.GrowthPower, mst.BlueAttack), (lv9.HP, lv9.Power, lv9.BlueAttack));
        // Power and HP add Ratio times the level value, rounded up, while Defense adds Ratio
        // itself. Power 101 with Ratio 0.05 gives 101 + ceil(5.05) = 107.
        Assert.Equal((lv9.Power + Mathf.CeilToInt(lv9.Power * power.Ratio), lv9.HP + Mathf.CeilToInt(lv9.HP * hp.Ratio), lv9.Defense + guard.Ratio),
            (boosted.Power, boosted.HP, boosted.Defense));
        // The total score is the floor of the attack score plus the defense score.
        Assert.Equal(Mathf.FloorToInt(StatusCalculator.CalcAttackScore(lv9, mst) + StatusCalculator.CalcDefenseScore(lv9, mst)), StatusCalculator.CalcTotalScore(lv9, mst));
        Assert.True(StatusCalculator.CalcTotalScore(lv1, mst) < StatusCalculator.CalcTotalScore(lv9, mst));
        Assert.True(StatusCalculator.CalcTotalScore(lv9, mst) < StatusCalculator.CalcTotalScore(boosted, mst));
    }

    [Fact]
    public void AbilityDrawsSkipOwnedAbilitiesFollowRarityWeightsAndFindNoneWhenAllAreOwned()
    {
        using var s = new Session();
        var all = MasterDataManager.Instance.MstAbility.Entities;
        // A fixed seed makes the draws below repeatable.
        UnityEngine.Random.InitState(7);
        var owned = all.Skip(1).Select(a => a.Id).ToList();
        // With every ability except the first owned, each of the 50 draws must return the first;
        // owning all returns null.
        for (int i = 0; i < 50; i++) Assert.Equal(all[0].Id, AbilityModel.GetRandomAbility(owned).Id);
        Assert.Null(AbilityModel.GetRandomAbility(all.Select(a => a.Id).ToList()));
        const int draws = 20000;
        // Rarity counts from 20000 draws must each fall within 0.02 of that rarity's summed weight
        // over the total. With two weight-3 abilities and one weight-2, the first rarity expects
        // 6/8 = 0.75, so 14600 to 15400 draws.
        var counts = Enumerable.Range(0, draws).Select(_ => AbilityModel.GetRandomAbility(new List<int>()).Rarity).GroupBy(r => r).ToDictionary(g => g.Key, g => g.Count());
        float total = all.Sum(a => Const.ABILITY_PROBABILITY[a.Rarity]);
        foreach (var (rarity, n) in counts)
        {
            float share = all.Where(a => a.Rarity == rarity).Sum(a => Const.ABILITY_PROBABILITY[a.Rarity]) / total;
            Assert.InRange(n / (float)draws, share - 0.02f, share + 0.02f);
        }
    }

    // The gain-ability layer: slots open at Lv10/20/30, the first empty open slot is offered, a same-type ability may only replace its own slot.
    [Fact]
    public void GainedAbilityGoesToAnOpenSlotAndSameTypeReplacesItsOwnSlot()
    {
        // At level 20 two slots are open (Lv10 and Lv20), and slot 1 holds ability 1.
        using var s = Session.AtHome(Player.Save(d => { d.UsrUnitList[3].Level = 20; d.UsrUnitList[3].MstAbilityIdList.Add(1); }));
        // Reads the serialized prefab chain Home, then talent list, then level-up, then
        // gain-ability, so the gain layer can be opened directly with a chosen ability instead of
        // a random draw.
        var talentList = Serialized.Get<GameObject>(HomeSceneManager.Instance, "ULTalentListPrefab").GetComponent<ULTalentList>();
        var levelUp = Serialized.Get<GameObject>(talentList, "ULUnitLevelUpPrefab").GetComponent<ULUnitLevelUp>();
        var gain = Serialized.Get<GameObject>(levelUp, "ULGainAbilityPrefab");
        var unit = SaveDataManager.Instance.SaveData.UsrUnitList[3];
        var abilities = MasterDataManager.Instance.MstAbility;
        void Offer(int abilityId)
        {
            // Forget starts AddLayer without awaiting it; the wait lets the layer appear.
            UiLayerManager.Instance.AddLayer(gain, new ULGainAbility.Param { UsrUnit = unit, MstUnitEntity = Player.Mst(unit.MstUnitId), MstAbilityEntity = abilities.GetEntityFromId(abilityId) }).Forget();
            s.Do("wait 1");
        }

        Offer(4);  // HP (S): into the empty slot 2; slot 3 is still closed
        // The reply shows only two slot buttons accept clicks at level 20.
        Assert.Equal("Only 2 interactable AbilitySlotButton", s.Do("click AbilitySlotButton 3"));
        s.Do("click gainAbilityButtonBtn", "wait 1");
        Assert.Equal(new[] { 1, 4 }, s.Saved().UsrUnitList[3].MstAbilityIdList);

        Offer(2);  // Power (M) has slot 1's type: slot 2 is refused, slot 1 replaced
        Assert.DoesNotContain("duplicateTypeAlertLabel", s.Show());
        s.Do("click AbilitySlotButton 2");
        Assert.Contains("duplicateTypeAlertLabel", s.Show());
        // While the refused slot is chosen, the gain button stays disabled.
        Assert.Equal("gainAbilityButtonBtn is not interactable", s.Do("click gainAbilityButtonBtn"));
        s.Do("click AbilitySlotButton 1", "click gainAbilityButtonBtn", "wait 1");
        // Replacing slot 1's ability 1 with 2 gives [2,4], leaving slot 2 alone.
        Assert.Equal(new[] { 2, 4 }, s.Saved().UsrUnitList[3].MstAbilityIdList);
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void LevelCostsComeFromMstUnitLevelAndAResetRefundsExactlyWhatTheLevelsCost()
    {
        using var s = new Session();
        var table = MasterDataManager.Instance.MstUnitLevel;
        // Totals build up stepwise: total(n) is the sum of the entries for levels 1 to n-1. With
        // costs 100 and 200, total(3) is 300, which is the sum the J16 refund uses.
        Assert.Equal(0, table.GetTotalCoinCost(1));
        for (int level = 2; level <= Const.UNIT_LEVEL_MAX; level++)
            Assert.Equal(table.GetTotalCoinCost(level - 1) + table.GetEntityFromId(level - 1).CoinCost, table.GetTotalCoinCost(level));
        // Every step from level 1 to the cap costs more than zero, so each total is strictly above
        // the one before.
        Assert.All(Enumerable.Range(1, Const.UNIT_LEVEL_MAX - 1), level => Assert.True(table.GetEntityFromId(level).CoinCost > 0));
    }
}
