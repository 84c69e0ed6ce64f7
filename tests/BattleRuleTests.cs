using System.Linq;
using GameModels.Unit;
using UnityEngine;
using Xunit;
using Veldarex.Ixveto.Utility;
using Aura = Enums.Aura;

// The rules the parade rests on: damage and auras, unit status, stage clear bookkeeping, enemy spawning.
public class BattleRuleTests
{
    [Fact]
    public void DamageFollowsAntiAuraPowerAuraDefenseSymphonyAndGuard()
    {
        using var s = new Session();
        var go = new GameObject("Target");
        go.SetActive(false);
        var core = go.AddComponent<UnitCore>();
        core.TeamColor = Enums.TeamColor.TeamRed;
        var receiver = go.AddComponent<DamageReceiver>();
        receiver.Initialize(core, null);
        var attacker = new Parameter { Power = 100, BlueAttack = 0.5f, GoldAttack = 1f };
        var target = new Parameter { RedDefense = 0.2f };
        int Hit(Aura targetAura, Aura attackerAura, float symphony = 0f) =>
            receiver.Calc(attacker, target, targetAura, attackerAura, symphony, Enums.AttackTargetType.Single).DamageNum;

        Assert.Equal(100, Hit(Aura.None, Aura.None));
        Assert.Equal(150, Hit(Aura.Blue, Aura.None));
        Assert.Equal(200, Hit(Aura.Gold, Aura.None));
        Assert.Equal(100, Hit(Aura.Red, Aura.None));
        Assert.Equal(120, Hit(Aura.Blue, Aura.Red));
        Assert.Equal(132, Hit(Aura.Blue, Aura.Red, 0.1f));
        target.Defense = 1f;
        var guarded = receiver.Calc(attacker, target, Aura.None, Aura.None, 0f, Enums.AttackTargetType.Single);
        Assert.Equal((0, Damage.DamageAffectTypeEnum.Guarded), (guarded.DamageNum, guarded.DamageAffectType));

        // A knockback pushes a unit back toward its own base: blue's on the right, red's on the left.
        foreach (var (team, x) in new[] { (Enums.TeamColor.TeamBlue, 1.5f), (Enums.TeamColor.TeamRed, -1.5f) })
        {
            core.TeamColor = team;
            core.transform.position = Vector3.zero;
            new KnockBackManager(core).KnockBack(1.5f);
            s.Do("wait 2");
            Assert.Equal(x, core.transform.position.x, 3);
        }
    }

    [Fact]
    public void AurasStrengthenEnemiesAndDefenseNeverPassesOne()
    {
        var basic = new Parameter { HP = 100, Power = 10, Defense = 0.6f };
        (int, int, float, float) Of(Aura aura)
        {
            var p = StatusCalculator.ApplyAuraBuffParameter(basic, aura);
            return (p.HP, p.Power, p.Defense, p.Penetration);
        }
        Assert.Equal((100, 10, 0.6f, 0f), Of(Aura.None));
        Assert.Equal((200, 10, 0.6f, 0f), Of(Aura.Blue));
        Assert.Equal((200, 20, 0.6f, 0f), Of(Aura.Red));
        Assert.Equal((200, 20, 1f, 0f), Of(Aura.Black));
        Assert.Equal((300, 20, 1f, 0.3f), Of(Aura.Gold));
        Assert.Equal(100, basic.HP);
    }

    [Fact]
    public void StatusGrowsByLevelTrophyBonusesRoundUpAndSupportCardsScaleWithTheAverageLevel()
    {
        var unit = new MstUnitEntity { InitialHP = 200, GrowthHP = 15, InitialPower = 30, GrowthPower = 3, KnockbackRatio = 0.5f, BlueAttack = 0.25f };
        var p = StatusCalculator.CalcUnitParameter(unit, 5);
        Assert.Equal((260, 42, 0.5f, 0.25f), (p.HP, p.Power, p.KnockbackRatio, p.BlueAttack));
        var bonus = new MstTrophyBonusEntity { HpRatioBonus = 0.1f, PowerRatioBonus = 0.05f, BluePowerRatioBonus = 0.5f };
        var withTrophies = StatusCalculator.CalcUnitParameter(unit, 5, bonus, null);
        Assert.Equal((286, 45, 0.75f), (withTrophies.HP, withTrophies.Power, withTrophies.BlueAttack));
        Assert.Equal(100, StatusCalculator.CalcSupportCardDamage(100, 1f));
        Assert.Equal(120, StatusCalculator.CalcSupportCardDamage(100, 3f));
    }

    [Fact]
    public void StagesOpenByTheirConditionFloorsClearOnTheirKeyStagesAndExpRaisesTheLevel()
    {
        using var s = new Session();
        var master = MasterDataManager.Instance;
        var save = SaveDataModel.GetNewUserData();
        StageModel.MasterDataManager = master;
        int[] Open() => StageModel.GetChallengeableStageList(save, master.MstFloor.GetEntityFromId(1)).Select(x => x.Id).ToArray();
        void Clear(int id) => StageModel.GetOrCreateStageStatus(save, master.MstStage.GetEntityFromId(id)).ClearedNum++;

        Assert.Equal(new[] { 1 }, Open());
        Clear(1);
        Clear(10);
        Assert.Equal(new[] { 1, 10, 20 }, Open());
        Assert.Single(save.UsrStages.UsrStageStatusList, x => x.MstStageId == 10 && x.MstFloorId == 1);
        var keys = master.MstStage.GetKeyStageListFromFloorId(1).Select(x => x.Id).ToList();
        foreach (var id in keys.Where(id => id != 10).Skip(1)) Clear(id);
        Assert.False(StageModel.UpdateFloorClearStatus(save, 1));
        foreach (var id in keys) if (!StageModel.CheckStageClearedFlag(save, id)) Clear(id);
        Assert.True(StageModel.UpdateFloorClearStatus(save, 1));
        Assert.True(StageModel.UpdateFloorClearStatus(save, 1));
        Assert.Equal(new[] { 1 }, save.UsrFloors.UsrFloorCleared);
        Assert.Equal(20, StageModel.GetNextStage(master.MstStage.GetEntityFromId(10)).Id);

        PlayerLevelModel.SaveData = TrophyModel.SaveData = save;
        PlayerLevelModel.MasterDataManager = TrophyModel.MasterDataManager = master;
        Assert.Equal(1, PlayerLevelModel.GainExp(master.MstExp.GetEntityFromLevel(1).Exp - 1));
        Assert.Equal(3, PlayerLevelModel.GainExp(master.MstExp.GetEntityFromLevel(2).Exp + 11));
        Assert.Equal(10, save.Exp);
        Assert.Equal(3, save.GetTrophyNum(Enums.TrophyType.Level));
        Assert.Equal(1, TrophyModel.GainTrophy(Enums.TrophyType.Stage));
        Assert.Equal(2, TrophyModel.GainTrophy(Enums.TrophyType.Stage));
    }

    static int Enemies(int mstUnitId) => Object.FindObjectsOfType<UnitCore>().Count(u => u.IsInitialized && u.MstUnitEntity.Id == mstUnitId);

    [Fact]
    public void EnemiesSpawnOnTheirStageScheduleAndWhenTheRedBaseWeakensWithTheStatsOfTheirAura()
    {
        using var s = new Session();
        SceneLoadManager.Instance.LoadScene(Scenes.Name.Battle, new BattleSceneParameter(Scenes.Name.Home, 1, 10));
        var red = Object.FindObjectOfType<RedTeamSpawner>();
        for (int i = 0; i < 400 && (red == null || red.BattleTime == null || red.BattleTime.Value < 31.5f); i++)
        {
            s.Do("wait 0.25");
            red ??= Object.FindObjectOfType<RedTeamSpawner>();
        }
        float time = red.BattleTime.Value;
        foreach (var row in MasterDataManager.Instance.MstStageEnemy.GetEntitiesFromStageId(10))
            Assert.Equal(time < row.SpawnStartSec ? 0 : 1 + (int)((time - row.SpawnStartSec) / row.SpawnLoopSec), Enemies(row.MstUnitId));

        SceneLoadManager.Instance.LoadScene(Scenes.Name.Battle, new BattleSceneParameter(Scenes.Name.Home, 1, 30));
        s.Do("wait 10");
        var boss = MasterDataManager.Instance.MstStageEnemy.GetEntitiesFromStageId(30).Single(x => x.SpawnCondBaseHpRatio > 0);
        Assert.Equal(0, Enemies(boss.MstUnitId));
        var baseHp = Object.FindObjectOfType<RedTeamSpawner>().UnitCore.HealthManager;
        baseHp.MinusHP(baseHp.MaxHP.Value - (int)(baseHp.MaxHP.Value * boss.SpawnCondBaseHpRatio) + 1);
        s.Do("wait 1");
        Assert.Equal(1, Enemies(boss.MstUnitId));
        s.Do("wait 10");
        Assert.Equal(1, Enemies(boss.MstUnitId));
        // The boss's bar, shown once its HP is set, hides when a hit knocks it out.
        Assert.Contains("BossHpBar(Clone)=1", s.Show());
        var bossHp = Object.FindObjectsOfType<UnitCore>().Single(u => u.IsBoss).HealthManager;
        bossHp.MinusHP(bossHp.MaxHP.Value);
        Assert.DoesNotContain("BossHpBar", s.Do("wait 0.2", "show"));

        // Stage 550's enemies draw their aura (blue or red): their stats are those of the aura drawn.
        SceneLoadManager.Instance.LoadScene(Scenes.Name.Battle, new BattleSceneParameter(Scenes.Name.Home, 4, 550));
        s.Do("wait 5");
        var drawn = Object.FindObjectOfType<RedTeamSpawner>().CycleSpawnInfos.Values;
        Assert.Equal(4, drawn.Count);
        Assert.All(drawn, i => Assert.Equal(StatusCalculator.CalcUnitParameterWithAura(i.MstUnitEntity, i.Level, i.Aura).HP, i.Parameter.HP));
    }
}
