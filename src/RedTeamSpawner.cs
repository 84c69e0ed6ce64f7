/*
 * Sets up and runs the red side of a battle. InitializeAsync places the flag core, and a sub-flag
 * core when the stage has a sub-flag trigger. It then turns each stage enemy entry into a spawn
 * record with an object prepared in advance, and pools the summon effect. Once IsInitialized is
 * set, and while the battle scene manager reports a battle in progress, Update advances the battle
 * clock and shows the per-minute timer buff. It also checks each record's HP-ratio, sub-flag and
 * time-window conditions and fires SpawnAsync, which places the unit, adds aura visuals and
 * records it in SpawnedUnitList. SubFlagBroken sets the flag that unlocks sub-flag-gated entries
 * and knocks back damageable units found in the enemy search area.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using static Enums;
using Pooler;
using TMPro;
using UniRx;
using Unity.VisualScripting;
using UnityEngine;
using Unit = GameModels.Unit;

/// <summary>
/// Unity adds a UnitObjectPreparator alongside this component, but the code calls the serialized
/// UnitObjectPreparator field.
/// </summary>
[RequireComponent(typeof(UnitObjectPreparator))]
public class RedTeamSpawner : SingletonMonoBehaviour<RedTeamSpawner>
{
    [SerializeField]
    public UnitObjectPreparator UnitObjectPreparator;
    /// <summary>
    /// Spawn points handed out in rotation by getSpawnPosSeq. InitializeAsync stops early when the
    /// list is empty, and the first point's y also sets the sub-flag height.
    /// </summary>
    [SerializeField]
    public List<GameObject> SpawnPosObjList;
    [SerializeField]
    public Unit.UnitCore UnitCore;
    [SerializeField]
    public Unit.UnitCore SubFlagUnitCore;
    [SerializeField]
    public EnemySearchArea EnemySearchArea;
    [SerializeField]
    public TextMeshProUGUI BattleTimerText;
    [SerializeField]
    public TextMeshProUGUI TimeBuffText;
    [SerializeField]
    public TextMeshProUGUI TimeBuffLabel;

    public MstStageEntity MstStageEntity { get; private set; }
    public List<MstStageEnemyEntity> MstStageEnemyList { get; private set; }

    /// <summary>
    /// Filled by SpawnAsync and pruned by RemoveKnockedUnitFromList; support cards read it to pick
    /// targets. InitializeAsync recreates it, so a reference taken before that is left behind.
    /// </summary>
    [SerializeField]
    public List<Unit.UnitCore> SpawnedUnitList { get; private set; }
    /// <summary>
    /// Ids of unit prefabs already loaded, checked so each prefab is loaded only once;
    /// InitializeAsync does not clear it.
    /// </summary>
    [HideInInspector]
    public List<int> MstUnitIdList;

    [SerializeField]
    public Dictionary<Enums.Aura, GameObject> AuraPrefabs;
    [SerializeField]
    public Dictionary<Enums.Aura, GameObject> AuraIconPrefabs;
    [SerializeField]
    public GameObject SummonEffectPrefab;
    [SerializeField]
    public AudioClip BossWaveSE;
    [SerializeField]
    public GameObject ShockWaveEffect;
    
    /// <summary>
    /// Keyed by stage enemy entry id. Every key gets a matching SpawnCoolTimes entry, and Update
    /// indexes both maps with the same key, so they must be added together.
    /// </summary>
    public Dictionary<int, Unit.SpawnInfo> CycleSpawnInfos;
    /// <summary>
    /// Seconds left before an entry may spawn again: 0 means ready, and 999999 marks a one-shot
    /// entry that has already spawned.
    /// </summary>
    public Dictionary<int, float> SpawnCoolTimes;

    public bool IsBattleStarted;
    private bool IsInitialized = false;
    private BattleSceneManager BattleSceneManager;
    private MasterDataManager MasterDataManager;
    private ElasticObjectPooler ElasticObjectPooler;

    private UsrSaveData UsrSaveData;

    public ReactiveProperty<float> BattleTime;

    private SymphonyManager _symphonyManager;
    private bool IsSubFlagBroken;
    /// <summary>
    /// Whole minutes of battle time, written every frame by Update and read by SpawnAsync to scale
    /// bonus HP and power.
    /// </summary>
    private int _timerBuffLevel;
    private int SummonEffectPoolerId;
    /// <summary>
    /// Index of the next spawn point to hand out, so the first spawn uses index 2.
    /// </summary>
    private int _spawnPosSeq =  2;

    protected override void Init()
    {
        
    }

    /// <summary>
    /// Update does nothing until this finishes, because IsInitialized is only set at the end.
    /// Object preparation is awaited per entry, so every record has a prepared object before
    /// spawning can start.
    /// </summary>
    public async UniTask<UniRx.Unit> InitializeAsync(BattleSceneManager battleSceneManager)
    {
        if (SpawnPosObjList.Count <= 0)
        {
            Debug.LogError("SpawnPointObjList was null. Should be set in editor mode.");
            return UniRx.Unit.Default;
        }
        BattleSceneManager = battleSceneManager;
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        UsrSaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();
        _symphonyManager = SingletonMonoBehaviour<SymphonyManager>.Instance;
        ElasticObjectPooler = SingletonMonoBehaviour<ElasticObjectPooler>.Instance;
        CycleSpawnInfos = new Dictionary<int, Unit.SpawnInfo>();
        SpawnCoolTimes = new Dictionary<int, float>();
        SpawnedUnitList = new List<Unit.UnitCore>();
        
        BattleTimerText.text = "00:00";
        
        TimeBuffText.enabled = false;
        TimeBuffLabel.enabled = false;

        MstStageEntity = MasterDataManager.MstStage.GetEntityFromId(BattleSceneManager.StageId);
        MstStageEnemyList = MasterDataManager.MstStageEnemy.GetEntitiesFromStageId(MstStageEntity.Id);
        
        // このオブジェクト座標をフラッグ座標に設定
        Vector3 pos = Vector3.zero;
        // Only x is set from the stage, e.g. FlagDistance 12 puts this object at (-12, 0, 0).
        pos.x = -1f * MstStageEntity.FlagDistance;
        transform.position = pos;

        // The core takes unit 4001's level-1 stats, but its HP is replaced by the stage's FlagHp.
        var unitCoreEntity = MasterDataManager.MstUnit.GetEntityFromId(4001);
        
        // ステータス計算
        var parameter = Unit.StatusCalculator.CalcUnitParameter(unitCoreEntity, 1);
        parameter.HP = MstStageEntity.FlagHp;

        // コア
        await UnitCore.Initialize(
            UnitCore.gameObject.transform.position,
            TeamColor.TeamRed,
            unitCoreEntity.InstrumentType,
            unitCoreEntity,
            0,
            parameter,
            Enums.Aura.None,
            _symphonyManager,
            0,
            false
            );

        // The sub-flag is placed 5 units right of the core and 0.1 above the first spawn point. It
        // is built like the core from unit 4004 with SubFlagHp, and hidden when the stage has no
        // sub-flag trigger.
        if (MasterDataManager.MstStageEnemy.HasSubFlagTrigger(MstStageEntity.Id))
        {
            // サブフラッグ
            Vector3 subFlagUnitCorePos = UnitCore.transform.position;
            subFlagUnitCorePos.x +=  5f;
            subFlagUnitCorePos.y =  SpawnPosObjList.First().transform.position.y + 0.1f;

            SubFlagUnitCore.gameObject.transform.position = subFlagUnitCorePos;
            var subFlagUnitCoreEntity = MasterDataManager.MstUnit.GetEntityFromId(4004);

            var subFlagParameter = Unit.StatusCalculator.CalcUnitParameter(subFlagUnitCoreEntity, 1);
            subFlagParameter.HP = MstStageEntity.SubFlagHp;
            await SubFlagUnitCore.Initialize(
                SubFlagUnitCore.gameObject.transform.position,
                TeamColor.TeamRed,
                subFlagUnitCoreEntity.InstrumentType,
                subFlagUnitCoreEntity,
                0,
                subFlagParameter,
                Enums.Aura.None,
                _symphonyManager,
                0,
                false
            );
            SubFlagUnitCore.gameObject.SetActive(true);
        }
        else
        {
            SubFlagUnitCore.gameObject.SetActive(false);
        }

        // 各階層での敵ユニットリスト生成
        var knownEnemyUnitIds =  new List<int>();
        
        // Collects each distinct enemy unit id used by stages on floors 1 through the max floor.
        // The list only serves as the candidate pool for GetRandomUnitForTour.
        int maxFloor = MasterDataManager.MstStageEnemy.GetMaxFloorLimit(MstStageEntity.Id);
        for (int i = 1; i <= maxFloor; i++)
        {
            var mstFloorStageList = MasterDataManager.MstStage.GetEntitiesFromFloorId(i);
            foreach (var mstStageEntity in mstFloorStageList)
            {
                var mstStageEnemyList2 = MasterDataManager.MstStageEnemy.GetEntitiesFromStageId(mstStageEntity.Id);
                foreach (var mstStageEnemyEntity in mstStageEnemyList2)
                {
                    if (!knownEnemyUnitIds.Contains(mstStageEnemyEntity.MstUnitId))
                    {
                        knownEnemyUnitIds.Add(mstStageEnemyEntity.MstUnitId);
                    }
                }
            }
        }
        
        // 敵ユニットリスト生成
        foreach (var mstStageEnemyEntity in MstStageEnemyList)
        {
            MstUnitEntity mstUnitEntity;
            // An entry unit id of 0 means the unit is drawn at random by formation, cost range and
            // rank. If no unit is found, the entry is logged and skipped, so it never gets a spawn
            // record.
            if(mstStageEnemyEntity.MstUnitId == 0)
            {
                mstUnitEntity = StageModel.GetRandomUnitForTour(mstStageEnemyEntity.Formation, mstStageEnemyEntity.CostRange, mstStageEnemyEntity.Rank, knownEnemyUnitIds);
            }
            else
            {
                mstUnitEntity = MasterDataManager.MstUnit.GetEntityFromId(mstStageEnemyEntity.MstUnitId);
            }
            if(mstUnitEntity.IsUnityNull())
            {
                Debug.LogError("No target unit in MstStageEnemyEntity Id:" + mstStageEnemyEntity.Id);
                continue;
            }
            
            var aura = Enums.Aura.None;
            // A random aura pair gives the first aura when Random.value is below 0.7 and the
            // second otherwise, e.g. BlueOrRed with 0.82 yields Red.
            if(mstStageEnemyEntity.RandomAura != RandomAura.None)
            {
                var randomValue = Random.value;
                aura = mstStageEnemyEntity.RandomAura switch
                {
                    RandomAura.NoneOrBlue => (randomValue < 0.7f) ? Enums.Aura.None : Enums.Aura.Blue,
                    RandomAura.BlueOrRed => (randomValue < 0.7f) ? Enums.Aura.Blue : Enums.Aura.Red,
                    RandomAura.RedOrBlack => (randomValue < 0.7f) ? Enums.Aura.Red : Enums.Aura.Black,
                    RandomAura.BlackOrGold => (randomValue < 0.7f) ? Enums.Aura.Black : Enums.Aura.Gold,
                    _ => Enums.Aura.None
                };
            }
            else
            {
                aura = mstStageEnemyEntity.Aura;
            }
            
            // The prefab is loaded before any object for that id is prepared.
            if(!MstUnitIdList.Contains(mstUnitEntity.Id))
            {
                MstUnitIdList.Add(mstUnitEntity.Id);
                await this.UnitObjectPreparator.LoadPrefab(
                    Const.RESOURCE_UNIT_DIR + "Unit_" + mstUnitEntity.Id,
                    mstUnitEntity.Id
                );
            }
            
            var enemyParameter = Unit.StatusCalculator.CalcUnitParameterWithAura(mstUnitEntity, mstStageEnemyEntity.Level, aura);
            
            // SpawnPos stays default here; SpawnAsync sets the real position for each spawn.
            var spawnInfo = new Unit.SpawnInfo
            {
                MstUnitEntity = mstUnitEntity,
                InstrumentType = mstUnitEntity.InstrumentType,
                TeamColor = TeamColor.TeamRed,
                SpawnPos = default,
                Parameter = enemyParameter,
                IsBoss = mstStageEnemyEntity.IsBoss,
                SpawnCondBaseHpRatio = mstStageEnemyEntity.SpawnCondBaseHpRatio,
                SpawnOnFlagBroken = mstStageEnemyEntity.SpawnOnFlagBroken,
                SpawnStartSec = mstStageEnemyEntity.SpawnStartSec,
                SpawnEndSec = mstStageEnemyEntity.SpawnEndSec,
                SpawnLoopSec = mstStageEnemyEntity.SpawnLoopSec,
                Level = mstStageEnemyEntity.Level,
                Aura = aura
            };
            // Prepared here with the base parameter only; SpawnAsync calls PrepareObject again
            // with the timer bonus and overwrites PreparedSeq.
            spawnInfo.PreparedSeq = await this.UnitObjectPreparator.PrepareObject(mstUnitEntity.Id, spawnInfo, waitInitialize: true);
            // Dictionary.Add throws on a repeated key, so stage enemy entry ids must be unique
            // within the stage.
            CycleSpawnInfos.Add(mstStageEnemyEntity.Id, spawnInfo);
            SpawnCoolTimes.Add(mstStageEnemyEntity.Id, 0);
        }
        
        // Ten summon effects are pooled, and SpawnAsync takes one for each spawn.
        SummonEffectPoolerId = ElasticObjectPooler.Pool(SummonEffectPrefab, 10);
        IsInitialized = true;

        return UniRx.Unit.Default;
    }
    
    /// <summary>
    /// Each frame: advance the clock, refresh the timer buff display, then test every spawn record.
    /// </summary>
    private void Update()
    {
        if(!IsInitialized || !BattleSceneManager.IsInBattle)
            return;

        float delta = Time.deltaTime;
        // The clock only moves on frames where IsInBattle is true, because the early return skips
        // all other frames.
        BattleTime.Value += delta;
        // e.g. BattleTime 135.4 gives min 2 and sec 15, shown as 02:15.
        int min = Mathf.FloorToInt(BattleTime.Value / 60);
        int sec = Mathf.FloorToInt(BattleTime.Value % 60);
        BattleTimerText.text = min.ToString("D2") + ":" + sec.ToString("D2");

        // The buff level equals the elapsed whole minutes. The label shows level times the ratio
        // as a percent, with the percent truncated to an int before multiplying, and it stays
        // hidden during the first minute.
        _timerBuffLevel = min;
        if (_timerBuffLevel > 0)
        {
            TimeBuffText.text = "+" + _timerBuffLevel * (int)(Const.ENEMY_TIMER_BUFF_RATIO * 100f) + "%";
            TimeBuffText.enabled = true;
            TimeBuffLabel.enabled = true;
        }
        else
        {
            TimeBuffText.enabled = false;
            TimeBuffLabel.enabled = false;
        }

        // The flag core's current HP divided by its max HP (1.0 at full), computed once and shared
        // by every entry this frame.
        float baseHpRatio = UnitCore.HealthManager.CurrentHP.Value / (float)UnitCore.HealthManager.MaxHP.Value;
        foreach (var spawnInfoPair in CycleSpawnInfos)
        {
            // Counts the cool time down and clamps it at 0, because cond3 only passes when it is
            // exactly 0.
            if(SpawnCoolTimes[spawnInfoPair.Key] > 0)
            {
                SpawnCoolTimes[spawnInfoPair.Key] -= delta;
            }

            if (SpawnCoolTimes[spawnInfoPair.Key] < 0)
            {
                SpawnCoolTimes[spawnInfoPair.Key] = 0;
            }
            
            // cond1 holds when there is no HP threshold (0), or when the flag has fallen to the
            // threshold or below, e.g. threshold 0.5 fires at 50% HP or less. cond2 holds when the
            // entry is not tied to the sub-flag, or the sub-flag is broken. cond3 requires the
            // start time to have passed, cooling to be done, and either no end time (0) or a time
            // not yet past it.
            bool cond1 = spawnInfoPair.Value.SpawnCondBaseHpRatio > 0 &&
                         spawnInfoPair.Value.SpawnCondBaseHpRatio >= baseHpRatio ||
                         spawnInfoPair.Value.SpawnCondBaseHpRatio == 0;
            bool cond2 = spawnInfoPair.Value.SpawnOnFlagBroken && IsSubFlagBroken ||
                         spawnInfoPair.Value.SpawnOnFlagBroken == false;
            bool cond3 = spawnInfoPair.Value.SpawnStartSec <= BattleTime.Value && SpawnCoolTimes[spawnInfoPair.Key] == 0 && (spawnInfoPair.Value.SpawnEndSec == 0 || BattleTime.Value <= spawnInfoPair.Value.SpawnEndSec);

            // SpawnAsync is not awaited; resetting the cool time in the same frame stops the entry
            // from firing again on the next frame while the spawn is still running.
            if (cond1 && cond2 && cond3)
            {
                SpawnAsync(spawnInfoPair.Value).Forget();

                // クールタイム(次の出現時間)をリセット
                if (spawnInfoPair.Value.SpawnLoopSec == 0)
                {
                    // 一周だから、もう出さない
                    SpawnCoolTimes[spawnInfoPair.Key] = 999999;
                }
                else
                {
                    // A looping entry waits SpawnLoopSec between spawns, e.g. 10 means one spawn
                    // every 10 seconds inside its window.
                    SpawnCoolTimes[spawnInfoPair.Key] = spawnInfoPair.Value.SpawnLoopSec;
                }
            }
        }
    }

    /// <summary>
    /// Reads _timerBuffLevel at call time, so a unit spawned in minute 3 keeps the minute-3 bonus
    /// for its lifetime.
    /// </summary>
    private async UniTask<UniRx.Unit> SpawnAsync(Unit.SpawnInfo spawnInfo)
    {
        // Bonus equals base times minutes times ratio, truncated to int, e.g. HP 1000 at level 3
        // gives (int)(3000 * ratio); at level 0 both bonuses are 0.
        int timerBonusHp = (int)(spawnInfo.Parameter.HP * _timerBuffLevel * Const.ENEMY_TIMER_BUFF_RATIO);
        int timerBonusPower = (int)(spawnInfo.Parameter.Power * _timerBuffLevel * Const.ENEMY_TIMER_BUFF_RATIO);

        Unit.Parameter timerBonusParameter = new Unit.Parameter();
        timerBonusParameter.HP = timerBonusHp;
        timerBonusParameter.Power = timerBonusPower;

        spawnInfo.PreparedSeq = await this.UnitObjectPreparator.PrepareObject(spawnInfo.MstUnitEntity.Id, spawnInfo, waitInitialize: true, timerBonusParameter);
        var unit = this.UnitObjectPreparator.GetObject(spawnInfo.PreparedSeq);

        // Takes the next spawn point in rotation.
        unit.transform.position = SpawnPosObjList[getSpawnPosSeq()].transform.position;
        unit.SetActive(true);

        var summonEffectObj = ElasticObjectPooler.GetByKey(SummonEffectPoolerId);
        summonEffectObj.transform.position = unit.transform.position;
        summonEffectObj.SetActive(true);

        var unitCore = unit.GetComponent<Unit.UnitCore>();
        
        // A new aura and icon are instantiated under the unit on each spawn. Both take their
        // sorting order from y, so lower units draw on top, e.g. y = -1.25 gives 1250 + 100 =
        // 1350.
        if(spawnInfo.Aura != Enums.Aura.None)
        {
            // オーラ準備
            var auraObj = GameObject.Instantiate(AuraPrefabs[spawnInfo.Aura], unit.transform);
            var pos = unit.transform.position;
            auraObj.GetComponent<ParticleSystemRenderer>().sortingOrder = Mathf.CeilToInt(-1000 * pos.y) + 100;
            
            // オーラアイコン準備
            var auraIconObj = GameObject.Instantiate(AuraIconPrefabs[spawnInfo.Aura], unit.transform);
            auraIconObj.GetComponent<Canvas>().sortingOrder = Mathf.CeilToInt(-1000 * pos.y) + 100;
            var auraIconTransform = auraIconObj.transform;
            auraIconTransform.localPosition = Vector3.zero;
            // The icon's scale is divided by the unit's absolute x scale to cancel the parent's
            // scale; e.g. a unit at scale -2 halves the icon's local scale.
            auraIconTransform.localScale = auraIconTransform.localScale * Utility.Devide(1, Mathf.Abs(unit.transform.localScale.x));
        }
        
        // The unit is recorded only after placement and aura setup; RemoveKnockedUnitFromList
        // removes it again.
        SpawnedUnitList.Add(unit.GetComponent<Unit.UnitCore>());
        
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Returns the current index, then advances and wraps to 0 at Count, e.g. with 4 points the
    /// sequence is 2, 3, 0, 1, 2.
    /// </summary>
    private int getSpawnPosSeq()
    {
        int seq = _spawnPosSeq;
        _spawnPosSeq++;
        if (_spawnPosSeq >= SpawnPosObjList.Count)
        {
            _spawnPosSeq = 0;
        }
        return seq;
    }
    
    public void RemoveKnockedUnitFromList(Unit.UnitCore unitCore)
    {
        SpawnedUnitList.Remove(unitCore);
    }

    /// <summary>
    /// The flag core and every spawned unit become non-damageable and are forced to standby;
    /// SubFlagUnitCore is not touched.
    /// </summary>
    public void StopUnits()
    {
        UnitCore.DamageReceiver.SetState(false);
        UnitCore.ForceStandby();
        foreach (var unitCore in SpawnedUnitList)
        {
            unitCore.DamageReceiver.SetState(false);
            unitCore.ForceStandby();
        }
    }

    /// <summary>
    /// Setting IsSubFlagBroken lets SpawnOnFlagBroken entries pass cond2 from the next Update.
    /// Colliders without a UnitCore, or with a unit that cannot take damage, are skipped; the rest
    /// enter knockback with strength 3.
    /// </summary>
    public void SubFlagBroken()
    {
        IsSubFlagBroken = true;
        foreach (var collider in EnemySearchArea.ColliderList)
        {
            var unitCore = collider.gameObject.GetComponent<Unit.UnitCore>();
            if (unitCore != null)
            {
                if (unitCore.DamageReceiver.IsDamageable())
                {
                    unitCore.UnitStateMachine.ChangeToKnockback();
                    unitCore.DamageReceiver.KnockBackManager.KnockBack(3f);
                }
            }
        }
        
        ShockWaveEffect.SetActive(true);
        
        Veldarex.Ixveto.Utility.SEManager.Instance.Play(BossWaveSE, 1f);
    }
}
