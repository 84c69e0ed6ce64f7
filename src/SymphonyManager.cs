/*
 * Tracks the battle's instrument symphony. From the distinct unit kinds currently spawned on the
 * blue team, it derives a level per instrument type, refreshes the instrument icons, and raises
 * the spawner's voltage level as more types become active. InitializeAsync must finish first: it
 * loads the instrument master data, collects the spawnable instrument types, and builds the icons.
 * Only after that does Update recompute the levels on each battle frame. Other code reads levels
 * and buff power through the Get and Check methods.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using GameModels.Unit;
using UniRx;
using UnityEngine;

public class SymphonyManager : SingletonMonoBehaviour<SymphonyManager>
{
    private BlueTeamSpawner BlueTeamSpawner;
    private MasterDataManager MasterDataManager;
    private UsrSaveData SaveData;

    private Dictionary<Enums.InstrumentType, MstInstrumentEntity> InstrumentEntities;

    private BattleSceneManager BattleSceneManager;

    [SerializeField]
    private Dictionary<Enums.InstrumentType, int> symphonyBuffsDictionary;

    private List<Enums.InstrumentType> _instrumentTypeVariations;

    [SerializeField]
    public Dictionary<Enums.InstrumentType, GameObject> instIconPrefabDictionary;

    [SerializeField]
    public SymphonyIcons _symphonyIcons;

    public bool Initialized { get; private set; }

    public async UniTask<UniRx.Unit> InitializeAsync()
    {
        symphonyBuffsDictionary = new Dictionary<Enums.InstrumentType, int>();
        _instrumentTypeVariations = new List<Enums.InstrumentType>();
        InstrumentEntities = new Dictionary<Enums.InstrumentType, MstInstrumentEntity>();
        BlueTeamSpawner = SingletonMonoBehaviour<BlueTeamSpawner>.Instance;
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        BattleSceneManager = SingletonMonoBehaviour<BattleSceneManager>.Instance;

        // マスターデータ登録
        foreach (var entity in MasterDataManager.MstInstrument.Entities)
        {
            // Dictionary.Add throws if the master data lists the same instrument type twice.
            InstrumentEntities.Add(entity.Type, entity);
        }

        // スポーン出来る楽器の種類抽出
        foreach (var item in BlueTeamSpawner.SpawnReadyList)
        {
            // Only distinct, non-None types from the spawn-ready list get icons, and this list
            // does not change after initialization.
            if (item.Value.InstrumentType is Enums.InstrumentType.None)
            {
                continue;
            }

            if (_instrumentTypeVariations.Contains(item.Value.InstrumentType))
            {
                continue;
            }

            _instrumentTypeVariations.Add(item.Value.InstrumentType);
        }

        // ボタン生成
        await _symphonyIcons.Initialize(this, instIconPrefabDictionary, _instrumentTypeVariations, InstrumentEntities);

        // Set last, so Update does nothing until the icons exist.
        Initialized = true;

        return UniRx.Unit.Default;
    }

    private void Update()
    {
        // 戦闘中のみ 
        if (!Initialized || !BattleSceneManager.IsInBattle)
        {
            return;
        }

        UpdateLogic();
    }

    public void UpdateLogic()
    {
        // 前線兵士リスト作る
        var unitEntityList = new List<MstUnitEntity>();
        foreach (var unitCore in BlueTeamSpawner.SpawnedUnitList)
        {
            // Duplicates are removed by MstUnitEntity, so several spawned copies of the same unit
            // kind count once.
            if (unitEntityList.Contains(unitCore.MstUnitEntity))
            {
                continue;
            }

            unitEntityList.Add(unitCore.MstUnitEntity);
        }

        // 交響ジェネレート
        symphonyBuffsDictionary.Clear();
        foreach (var unit in unitEntityList)
        {
            if (unit.InstrumentType is Enums.InstrumentType.None)
            {
                continue;
            }

            if (!symphonyBuffsDictionary.ContainsKey(unit.InstrumentType))
            {
                symphonyBuffsDictionary.Add(unit.InstrumentType, 1);
                continue;
            }

            // For each type, the first distinct unit kind gives 1 and each further kind adds 2.
            symphonyBuffsDictionary[unit.InstrumentType] += 2;
        }

        // 増幅レベルを加算
        foreach (var key in symphonyBuffsDictionary.Keys.ToArray())
        {
            // Every active type then gains one level for each other active type. For example, two
            // unit kinds of type A and one of type B give A = 3 and B = 1, which become A = 4 and
            // B = 2 with two types active.
            symphonyBuffsDictionary[key] += symphonyBuffsDictionary.Count - 1;
        }

        // ボタンの見た目更新
        foreach (var type in _instrumentTypeVariations)
        {
            _symphonyIcons.RefreshButtons(type, GetSymphonyLevel(type));
        }

        // 交響レベルに応じて電源Lvアップ
        if (symphonyBuffsDictionary.Count >= BlueTeamSpawner._voltageLv + 1)
        {
            this.BlueTeamSpawner.VoltageLvUp();
        }

        // 詳細欄更新
        _symphonyIcons.RefreshDescriptionBox();
    }

    public float GetSymphonyBuffPower(Enums.InstrumentType instrumentType)
    {
        if (symphonyBuffsDictionary.ContainsKey(instrumentType))
        {
            // Buff power grows linearly with level: Power 5 at level 4 gives 20.
            return InstrumentEntities[instrumentType].Power * symphonyBuffsDictionary[instrumentType];
        }

        return 0;
    }

    public int GetSymphonyLevel(Enums.InstrumentType instrumentType)
    {
        if (!symphonyBuffsDictionary.ContainsKey(instrumentType))
        {
            return 0;
        }

        return symphonyBuffsDictionary[instrumentType];
    }

    public bool CheckSymphonyBuff(Enums.InstrumentType instrumentType)
    {
        return symphonyBuffsDictionary.ContainsKey(instrumentType);
    }

    public MstInstrumentEntity GetInstrumentEntity(Enums.InstrumentType instrumentType)
    {
        if (!InstrumentEntities.ContainsKey(instrumentType))
        {
            // Logs and returns null instead of throwing, so callers must handle a null result.
            Debug.LogError("MstInstrumentEntity not found. InstrumentType:" + instrumentType);
            return null;
        }

        return InstrumentEntities[instrumentType];
    }

    //チュートリアル用のメソッド 本来は使いませんが使います　
    public SymphonyIcons TutorialGetSymphonyIcons()
    {
        return _symphonyIcons;
    }

    public float TutorialGetSymphonyBuffPower(Enums.InstrumentType instrumentType, int level)
    {
        // Uses the caller's level instead of the current one, and the indexer throws if the type
        // has no master entry.
        return InstrumentEntities[instrumentType].Power * level;
    }
}
