/*
 * Runs one battle stage from load to result. Initialization reads the stage and floor ids, loads
 * master and save data, spawns the field, starts audio, counts a challenge and readies both team
 * spawners, then opens the scene and starts either a tutorial or the stage. Outside callers report
 * flag and base events through SubFlagBroken and BaseBroken. A broken base stops both spawners and
 * goes to ClearStage or FailureStage. ClearStage writes records, rewards, experience and promotion
 * state into the save data, saves it, and shows a result layer chosen by floor type.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using Veldarex.Ixveto.Utility;
using Sirenix.Serialization;
using GameModels.Unit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class BattleSceneManager : SingletonMonoBehaviour<BattleSceneManager>
{
    private BlueTeamSpawner BlueTeamSpawner;
    private RedTeamSpawner RedTeamSpawner;

    [SerializeField]
    public int FloorId = 0;

    [SerializeField]
    public int StageId;

    [SerializeField]
    public bool withTutorial = false;
    
    [SerializeField]
    public GameObject ULStageClearPrefab;

    [SerializeField]
    public GameObject ULTourStageClearPrefab;
    
    [SerializeField]
    public GameObject ULStageFailPrefab;

    [SerializeField]
    public GameObject ULTourStageFailPrefab;

    [SerializeField]
    public GameObject ULPauseBattlePrefab;
    
    [SerializeField]
    public Button PauseButton;

    public MstStageEntity MstStageEntity;
    public MstFloorEntity MstFloorEntity;
    
    MasterDataManager MasterDataManager;
    UsrSaveData SaveData;
    
    GameObject FieldObject;
    public bool IsInBattle { get; private set; }
    /// <summary>
    /// Set once a blue sub flag breaks and never reset here; ClearStage halves the trophy chance
    /// while it is true.
    /// </summary>
    bool BlueFlagBroken = false;

    [SerializeField]
    public TMPro.TextMeshProUGUI StageNameText;

    [SerializeField]
    public TMPro.TextMeshProUGUI FloorNameText;

    [SerializeField]
    protected void GainMotivButton()
    {
        // Each call gives the blue spawner a fixed 30 motivation.
        BlueTeamSpawner.GainMotivation(30f);
    }

    protected override void Init()
    {
        // Initialization is started without awaiting, so Init returns before the stage is ready
        // and IsInBattle stays false until StartStage finishes.
        InitializeAsync().Forget();
    }

    async UniTask<UniRx.Unit> InitializeAsync()
    {
        // The explicit cast throws if SceneParameter holds a non-null object of another type.
        var param = (BattleSceneParameter)
            SingletonMonoBehaviour<SceneLoadManager>.Instance.SceneParameter;
        
        // A scene parameter overrides the serialized FloorId, StageId and withTutorial; without
        // one, the inspector values are kept and a 10 ms delta-time delay passes first.
        if (null != param)
        {
            FloorId = param.FloorId;
            StageId = param.StageId;
            withTutorial = param.WithTutorial;
        }
        else
        {
            await UniTask.Delay(10, DelayType.DeltaTime, PlayerLoopTiming.Update);
        }

        localize = SingletonMonoBehaviour<LocalizationManager>.Instance;
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();
        MstStageEntity = MasterDataManager.MstStage.GetEntityFromId(StageId);
        MstFloorEntity = MasterDataManager.MstFloor.GetEntityFromId(FloorId);
        
        StageNameText.text = MstStageEntity.StageName;
        FloorNameText.text = MstFloorEntity.FloorName;
        
        // Awaited, so the field object is instantiated before the camera, audio and spawners below
        // are started.
        await ChangeField(MstStageEntity.FieldPrefabName);

        SingletonMonoBehaviour<CameraParallax>.Instance.Initialize().Forget();
        await SingletonMonoBehaviour<MixerManager>.Instance.LoadVolToMixer(SaveData);
        SingletonMonoBehaviour<BgmManager>.Instance.ChangeBgm(MstStageEntity.BgmId, 1f).Forget();

        UsrStageStatus stageStatus = StageModel.GetOrCreateStageStatus(SaveData, MstStageEntity);
        // The challenge count rises on entry, before any fighting, and the save below is fired
        // without awaiting.
        stageStatus.ChallengedNum++;
        
        SingletonMonoBehaviour<SaveDataManager>.Instance.SaveUsrData().Forget();

        BlueTeamSpawner = SingletonMonoBehaviour<BlueTeamSpawner>.Instance;
        RedTeamSpawner = SingletonMonoBehaviour<RedTeamSpawner>.Instance;

        // Both spawners initialize concurrently with this manager passed in; the pause listener is
        // added only after both complete.
        var t = BlueTeamSpawner.InitializeAsync(this);
        var t2 = RedTeamSpawner.InitializeAsync(this);

        await UniTask.WhenAll(t, t2);
        PauseButton.onClick.AddListener(() => Pause().Forget());
        
        SingletonMonoBehaviour<SymphonyManager>.Instance.UpdateLogic();
        
        SingletonMonoBehaviour<SceneLoadManager>.Instance.OpenScene();
        // Waits for the scene's open-complete signal, so neither the tutorial nor StartStage
        // begins before the scene has opened.
        await SingletonMonoBehaviour<SceneLoadManager>.Instance.OnSceneOpenCompleted.ToUniTask();

        if (withTutorial)
        {
            var t3 = TutorialModel.GetBattleTutorialEnum(StageId);

            // When a tutorial is mapped for the stage it plays instead, and this method does not
            // call StartStage in that branch.
            if (t3 != Enums.Tutorial.None)
            {
                SingletonMonoBehaviour<BattleTutorial>.Instance.PlayTutorial(t3).Forget();
            }
            else
            {
                StartStage().Forget();
            }
        }
        else
        {
            StartStage().Forget();
        }

        return UniRx.Unit.Default;
    }

    void Update()
    {
        // Escape pauses only while IsInBattle is true, so it is ignored during the start cut-in
        // and after a base breaks; the PauseButton listener has no such check.
        if (!IsInBattle)
        {
            return;
        }
        
        if(Input.GetKeyDown(KeyCode.Escape)) Pause().Forget();
    }

    public async UniTask<UniRx.Unit> StartStage()
    {
        SingletonMonoBehaviour<BattleCenterCutIn>.Instance.ShowCutIn(localize.Localize("StartParade"), 2.0f);
        // The wait matches the 2-second cut-in. As a delta-time delay it lengthens when
        // Time.timeScale is lowered, and IsInBattle turns true only when it ends.
        await UniTask.Delay(2000, DelayType.DeltaTime, PlayerLoopTiming.Update);
        IsInBattle = true;

        return UniRx.Unit.Default;
    }
    
    public void ChangeBattleStatus(bool status)
    {
        IsInBattle = status;
    }

    LocalizationManager localize;

    public void SubFlagBroken(Enums.TeamColor teamColor)
    {
        switch (teamColor)
        {
            case Enums.TeamColor.TeamBlue:
                BlueFlagBroken = true;
                BlueTeamSpawner.SubFlagBroken();
                break;
            case Enums.TeamColor.TeamRed:
                // The boss BGM is switched in, with a 0.5 fade argument, only when BossBgmId is
                // positive. A blue sub flag instead records BlueFlagBroken.
                if (0 < MstStageEntity.BossBgmId)
                {
                    SingletonMonoBehaviour<BgmManager>.Instance.ChangeBgm(MstStageEntity.BossBgmId, 0.5f).Forget();
                }

                RedTeamSpawner.SubFlagBroken();
                break;
        }
    }

    public async UniTask<UniRx.Unit> BaseBroken(Enums.TeamColor loseTeam)
    {
        // Clearing IsInBattle first turns off Escape pausing before units stop. The result
        // handlers are fired without awaiting, so this returns at once. Any team value other than
        // blue or red is logged and treated as a failure.
        IsInBattle = false;
        
        BlueTeamSpawner.StopUnits();
        RedTeamSpawner.StopUnits();

        switch (loseTeam)
        {
            case Enums.TeamColor.TeamBlue:
                FailureStage().Forget();
                break;
            case Enums.TeamColor.TeamRed:
                ClearStage().Forget();
                break;
            default:
                Debug.LogError("Might be implementation fault.");
                FailureStage().Forget();
                break;
        }

        return UniRx.Unit.Default;
    }

    async UniTask<UniRx.Unit> ChangeField(string prefabName)
    {
        // IsUnityNull also catches a destroyed object, so only a live previous field is destroyed,
        // keeping one field instance at a time.
        if (!Unity.VisualScripting.UnityObjectUtility.IsUnityNull(FieldObject))
        {
            DestroyImmediate(FieldObject);
        }

        // Loads the prefab from Resources under the field directory constant and instantiates the
        // loaded asset.
        var t = await Resources.LoadAsync<GameObject>(Const.RESOURCE_FIELD_DIR + prefabName);
        FieldObject = Instantiate((GameObject)t);
        
        return UniRx.Unit.Default;
    }
    
    bool clearFlag;
    bool loseFlag;
    
    /// <summary>
    /// ステージクリア時の処理
    /// </summary>
    async UniTask<UniRx.Unit> ClearStage()
    {
        // These values are captured before any mutation. firstClearedStage is true when ClearedNum
        // was already 1 or more, so later !firstClearedStage marks a first clear.
        var stageStatus = StageModel.GetOrCreateStageStatus(SaveData, MstStageEntity);
        
        var firstClearedStage = 1 <= stageStatus.ClearedNum;
        var floorCleared = StageModel.IsFloorCleared(SaveData, FloorId);
        var trophyGot = stageStatus.TrophyGot;
        
        stageStatus.ClearedNum++;
        if (!SaveData.UsrStages.UsrStageFirstCleared.Contains(StageId))
        {
            SaveData.UsrStages.UsrStageFirstCleared.Add(StageId);
        }
        
        var oldHighScore = stageStatus.ClearTimeSec;
        var newClearTime = RedTeamSpawner.BattleTime.Value;

        // Zero means no record yet and a lower time replaces the record. Old 0, new 95 gives 95;
        // old 95, new 80 gives 80; old 80, new 90 keeps 80. The result layer gets the old value as
        // the high score.
        if (oldHighScore == 0 || oldHighScore > newClearTime)
        {
            stageStatus.ClearTimeSec = newClearTime;
        }

        // The floor bonus below needs floorCleared, read before this update, to be false and this
        // update to report a first floor clear.
        var floorFirstCleared = 
                StageModel.UpdateFloorClearStatus(SaveData, FloorId);
        
        var isLowRankStory = StageModel.IsLowRankStory(SaveData, FloorId);
        
        // Every clear advances WeekNum and reseeds promotion with an int from 1 to 99999, since
        // the integer Random.Range excludes its maximum. It also draws fire units and marks the
        // current party's units as tired.
        SaveData.WeekNum++;
        SaveData.PromRandSeed = Random.Range(1, 100000);
        SaveData.PromFireUnits = PromotionModel.LotteryFirePromPartyUnits();
        var usrBattleParty = SaveData.UsrBattlePartyList.FirstOrDefault(data =>
                data.UsrPartySeq == SaveData.CurrentPartySeq);
        SaveData.PromTiredUnits = usrBattleParty.PartyUnitIdList;
        
        // A promotion point is given only once the unlocking stage is cleared and the floor is not
        // low-rank story.
        if (StageModel.CheckStageClearedFlag(SaveData, Const.STAGE_ID_UNLOCK_PROMOTION)
            && !isLowRankStory)
        {
            PromotionModel.GetPromPoint(1);
        }
        
        if (!firstClearedStage)
        {
            SaveData.ScoutTicket += MstStageEntity.FirstBonusTicket;
        }
        
        bool unitObtained = false;
        bool unitLBWasMax = false;
        bool suppObtained = false;
        bool suppLBWasMax = false;
        bool floorObtained = false;
        
        if (!floorCleared && floorFirstCleared)
        {
            floorObtained = true;
            
            SaveData.ScoutTicket += MstFloorEntity.BonusTicket;
            SaveData.Coin += MstFloorEntity.BonusCoin;

            // An unowned bonus unit is added. An owned one gains a limit break until
            // UNIT_LIMITBREAK_MAX, after which only unitLBWasMax is set for display.
            if (0 < MstFloorEntity.BonusMstUnitId)
            {
                var cleardUnit = SaveData.UsrUnitList.FirstOrDefault(data =>
                    data.MstUnitId == MstFloorEntity.BonusMstUnitId);

                if (null == cleardUnit)
                {
                    SaveData.UsrUnitList.Add(UnitModel.GetUnitInitialized(MstFloorEntity.BonusMstUnitId, true));
                    unitObtained = true;
                }
                else if (cleardUnit.LimitBreak < Const.UNIT_LIMITBREAK_MAX)
                {
                    cleardUnit.LimitBreak++;
                }
                else
                {
                    unitLBWasMax = true;
                }
            }

            if (0 < MstFloorEntity.BonusMstSuppCardId)
            {
                if (SupportCardModel.IsExistingSuppCard(MstFloorEntity.BonusMstSuppCardId))
                {
                    // A false return from LimitBreak is taken to mean the card was already at its
                    // limit.
                    suppLBWasMax = !SupportCardModel.LimitBreak(
                        MstFloorEntity.BonusMstSuppCardId);
                }
                else
                {
                    SupportCardModel.GainNewSupportCard(MstFloorEntity.BonusMstSuppCardId);
                    suppObtained = true;
                }
            }
        }
        
        var randTrophy =Random.Range(0f, 1f);
        
        // The chance is halved after a blue flag broke: TrophyPercent 0.4 becomes 0.2, so a roll
        // of 0.3 misses. TrophyGot is only ever set true here, never cleared.
        var trophyPercent = BlueFlagBroken ? MstStageEntity.TrophyPercent * 0.5f : MstStageEntity.TrophyPercent;
        
        if(randTrophy < trophyPercent)
        {
            stageStatus.TrophyGot = true;
        }



        // True only on the false-to-true change, so GainTrophy is credited once per stage.
        bool trophyGotNow = !trophyGot && stageStatus.TrophyGot;

        if (trophyGotNow)
        {
            TrophyModel.GainTrophy(Enums.TrophyType.Stage);
        }
        
        var dropExp = MstStageEntity.DropExp;
        var ticketPercent = MstStageEntity.ScoutTicketPercent;

        if (isLowRankStory)
        {
            // Low-rank story scales experience, rounded to an int, and the ticket chance by their
            // ratio constants.
            dropExp = Mathf.RoundToInt(dropExp * Const.LOW_RANK_STORY_EXP_RATIO);
            ticketPercent *= Const.LOW_RANK_STORY_TICKET_RATIO;
        }
        
        // Progress is the fraction of the current level's requirement. The after value is read
        // from SaveData once GainExp has updated Exp and PlayerLevel.
        var expPercentBefore = (float) SaveData.Exp / (float) MasterDataManager.MstExp
            .GetEntityFromLevel(SaveData.PlayerLevel).Exp;

        var beforeLevel = SaveData.PlayerLevel;
        var afterLevel = PlayerLevelModel.GainExp(dropExp);
        
        var expPercentAfter = (float) SaveData.Exp / (float) MasterDataManager.MstExp
            .GetEntityFromLevel(SaveData.PlayerLevel).Exp;
        
        SaveData.Coin += MstStageEntity.DropCoin;
        
        // A ticket is won when the 0–1 roll falls below ticketPercent. With a chance of 0.1, a
        // roll of 0.05 wins.
        var gotRandomTicket = ticketPercent > Random.Range(0f, 1f);

        if (gotRandomTicket)
        {
            SaveData.ScoutTicket++;
        }
        
        // All save mutations are done before this save, which is fired without awaiting before the
        // result layer opens.
        SingletonMonoBehaviour<SaveDataManager>.Instance.SaveUsrData().Forget();
        
        // Tour and Challenge floors share the tour result prefab. Story and any other type use the
        // standard one.
        var ulPrefab = MstFloorEntity.FloorType switch
        {
            Enums.FloorType.Story => ULStageClearPrefab,
            Enums.FloorType.Tour => ULTourStageClearPrefab,
            Enums.FloorType.Challenge => ULTourStageClearPrefab,
            _ => ULStageClearPrefab
        };
        
        // ExpPercentGained adds the levels gained so the bar spans whole levels. At 0.8 before,
        // level 5 to 6, and 0.3 after, it is 0.3 − 0.8 + 1 = 0.5.
        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(ulPrefab, new ULStageClear.Param()
        {
            MstStageEntity = MstStageEntity,
            MstFloorEntity = MstFloorEntity,
            TrophyStatus = stageStatus.TrophyGot,
            TrophyGotNow = trophyGotNow,
            FirstClearedNow = !firstClearedStage,
            LevelBeforeCalc = beforeLevel,
            LevelAfterCalc = afterLevel,
            GainedExp = dropExp,
            ExpPercentBefore = expPercentBefore,
            ExpPercentAfter = expPercentAfter,
            ExpPercentGained = expPercentAfter - expPercentBefore + (afterLevel-beforeLevel),
            FloorFirstCleared = floorObtained,
            UnitGotNow = unitObtained,
            UnitLBWasMax = unitLBWasMax,
            SupportCardGotNow = suppObtained,
            SuppLBWasMax = suppLBWasMax,
            GotRandomTicket = gotRandomTicket,
            StageClearTimeHighScore = oldHighScore,
            StageClearTimeCurrent = newClearTime
        });
        
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// ステージ失敗時の処理
    /// </summary>
    public async UniTask<UniRx.Unit> FailureStage()
    {
        // Uses the same floor-type mapping as ClearStage, here with the fail prefabs.
        var ulPrefab = MstFloorEntity.FloorType switch
        {
            Enums.FloorType.Story => ULStageFailPrefab,
            Enums.FloorType.Tour => ULTourStageFailPrefab,
            Enums.FloorType.Challenge => ULTourStageFailPrefab,
            _ => ULStageFailPrefab
        };

        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(ulPrefab, new ULStageFail.Param()
        {
            MstStageEntity = MstStageEntity,
            MstFloorEntity = MstFloorEntity
        });
        
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Plays the tap sound, then pushes the pause layer with no parameter. It does not change
    /// IsInBattle itself.
    /// </summary>
    public async UniTask<UniRx.Unit> Pause()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap, 1);
        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(ULPauseBattlePrefab, null, false, true, true, true);

        return UniRx.Unit.Default;
    }
}
