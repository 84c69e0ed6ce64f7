/*
 * Runs a battle tutorial as an ordered list of master-data text entries. PlayTutorial loads the
 * entries for the chosen tutorial, snapshots the screen positions of the highlighted images, wires
 * the talk box buttons, shows a cut-in and then shows the first entry. Each tap on the talk box
 * calls Next, which runs that tutorial's event for the current entry through PlayEventAfterText,
 * advances _currentSeq, and then shows the following entry. After the last entry it runs
 * PlayLastEvent and EndTutorial instead. The enableToGoNextScenario flag is the gate these steps
 * share: it is false while text is typing or an event is playing, so taps during that time are
 * ignored. EndTutorial is reached from the end of the list or from the skip confirmation; it
 * records the tutorial as played, saves, and starts the stage.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Veldarex.Ixveto.Utility;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Spine.Unity;
using UniRx;

/// <summary>
/// バトルチュートリアル管理
/// </summary>
public partial class BattleTutorial : SingletonMonoBehaviour<BattleTutorial>
{
    //共通生成オブジェクト
    [SerializeField] public TalkScenarioModule TalkScenarioModule;
    [SerializeField] public TapFinger TapFingerScreenBottom;
    /// <summary>
    /// One pointer shared by every tutorial event. Each event places it and blinks it by toggling
    /// active. Rotation carries over between events, so an event that doesn't set eulerAngles keeps
    /// the last angle used.
    /// </summary>
    [SerializeField] public RectTransform Arrow;
    /// <summary>
    /// Full-screen mask whose color switches between BGColorTransparent and BGColorBlack. It stays
    /// enabled for the whole tutorial.
    /// </summary>
    [SerializeField] public Image BackgroundMaskImage;
    [SerializeField] public GameObject VoltageImage;

    // 強調表示するオブジェクト
    [SerializeField] public Image YarukiImage;

    [SerializeField] public Image SupportBoxImage;
    [SerializeField] public Image SymphonyImage;
    [SerializeField] public Image UnitIconImage;

    /// <summary>
    /// Parent for the unit prefabs that the Formation and Symphony events instantiate. Their
    /// localPosition values are in this canvas's space.
    /// </summary>
    [SerializeField] public Canvas UnitCanvas;

    /// <summary>
    /// Clip and volume played each time an event instantiates a tutorial unit.
    /// </summary>
    [SerializeField] public GameModels.Unit.AudioClass SummonUnitSe;

    /// <summary>
    /// Layer prefab pushed onto UiLayerManager by AuraTutorial, which then looks up ULTalentList on
    /// the current layer.
    /// </summary>
    [SerializeField] public GameObject UL_UnitList;
    //チュートリアル内容取得
    protected Enums.Tutorial _tutorial;
    /// <summary>
    /// Entries for _tutorial in display order, indexed by _currentSeq. PlayTutorial reads index 0
    /// without a check, so the list must hold at least one entry.
    /// </summary>
    protected List<MstTutorialTextEntity> _tutorialTextList;

    // 現在の進行状況
    protected int _currentSeq = 0;
    /// <summary>
    /// Next proceeds only while this is true, and it clears the flag as its first step.
    /// </summary>
    public bool enableToGoNextScenario { get; private set; } = false;

    //ハイライト表示オブジェクトの元の位置保存
    protected Vector3 _yarukiImagePos;
    /// <summary>
    /// These positions are filled once in PlayTutorial. Events offset the arrow from the snapshots,
    /// so an image that moves later does not move the arrow target.
    /// </summary>
    protected Vector3 _supportBoxPos;
    protected Vector3 _symphonyImagePos;
    protected Vector3 _unitIconImagePos;
    protected Vector3 _guardButtonPos;
    protected Vector3 _VoltageImagePos;

    /// <summary>
    /// BGの表示パターン
    /// </summary>
    protected Color BGColorTransparent = new Color(0f, 0f, 0f, 0f);
    /// <summary>
    /// An alpha of 0.4 dims the battle behind the tutorial; the transparent color leaves the mask
    /// active but invisible.
    /// </summary>
    protected Color BGColorBlack = new Color(0f, 0f, 0f, 0.4f);

    // バトルチュートリアル用ユニット生成
    protected SkeletonGraphic unitSkeleton1 = null;
    /// <summary>
    /// Slots shared across the entries of one tutorial: one entry fills a slot, later entries
    /// animate it, and a closing entry destroys the objects.
    /// </summary>
    protected SkeletonGraphic unitSkeleton2 = null;
    protected SkeletonGraphic unitSkeleton3 = null;
    protected GameObject unitObj1 = null;
    protected GameObject unitObj2 = null;
    protected GameObject unitObj3 = null;

    private LocalizationManager localize; // ローカライズマネージャー


    /// <summary>
    /// チュートリアル開始
    /// </summary>
    /// <param name="tutorial"></param>
    /// <returns></returns>
    public async UniTask<Unit> PlayTutorial(Enums.Tutorial tutorial)
    {

        // Fetched first because the cut-in text below is localized through it.
        localize = SingletonMonoBehaviour<LocalizationManager>.Instance;

        _tutorial = tutorial;
        _tutorialTextList = SingletonMonoBehaviour<MasterDataManager>.Instance.MstTutorialText.GetEntityListFromId(_tutorial);
        // Reset so that each run starts from the first entry.
        _currentSeq = 0;

        // Must happen before any event reads these positions to place the arrow.
        _yarukiImagePos = YarukiImage.transform.position;
        _supportBoxPos = SupportBoxImage.transform.position;
        _symphonyImagePos = SymphonyImage.transform.position;
        _unitIconImagePos = UnitIconImage.transform.position;
        _VoltageImagePos = VoltageImage.transform.position;


        // A tap anywhere on the talk screen advances. The three skip buttons open the
        // confirmation, close it, or end the tutorial.
        TalkScenarioModule.screenButton.onClick.AddListener(talkBoxClicked);
        TalkScenarioModule.skipButton.onClick.AddListener(skipClicked);
        TalkScenarioModule.skipCancelButton.onClick.AddListener(skipCancelClicked);
        TalkScenarioModule.skipDetermineButton.onClick.AddListener(skipDetermineClicked);

        // The mask is enabled but invisible here; InitialEvent may darken it afterwards.
        BackgroundMaskImage.color = BGColorTransparent;
        BackgroundMaskImage.gameObject.SetActive(true);

        // The cut-in is shown for 2 seconds, and the 2000 ms delay waits it out before the
        // tutorial UI appears.
        SingletonMonoBehaviour<BattleCenterCutIn>.Instance.ShowCutIn(localize.Localize("Tutorial"), 2f);

        await UniTask.Delay(2000);

        await InitialEvent();
        // Stays closed until the first entry has finished typing.
        enableToGoNextScenario = false;

        TalkScenarioModule.gameObject.SetActive(true);
        TalkScenarioModule.HideArrow(); // OpenedTextチュートリアルの場合をとりあえず考慮

        TalkScenarioModule.ShowTalkBox();

        // Shows entry 0 and waits for the duration that Apply reports.
        await ApplyTextAndWait(_tutorialTextList[_currentSeq].Text, _tutorialTextList[_currentSeq].Name, _tutorialTextList[_currentSeq].IconId);
        // Taps are accepted only from here, after the text has been fully shown.
        enableToGoNextScenario = true;
        TalkScenarioModule.ShowArrow();

        return Unit.Default;
    }


    /// <summary>
    /// チュートリアルが始まる前にギミックや背景の初期化処理を行う
    /// </summary>
    /// <returns></returns>
    protected virtual async UniTask<Unit> InitialEvent()
    {
        // Only BattleBasic and BattleSynphony start with the dimmed background; any other tutorial
        // keeps the transparent mask.
        switch (_tutorial)
        {
            case Enums.Tutorial.BattleBasic:
                BackgroundToBlack();
                break;
            case Enums.Tutorial.BattleSynphony:
                BackgroundToBlack();
                break;
        }
        return Unit.Default;
    }

    private void talkBoxClicked()
    {
        // The task is not awaited. Overlapping taps are stopped by the gate at the top of Next,
        // not here.
        Next().Forget();

    }

    private void skipClicked()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Question);
        TalkScenarioModule.skipConfirmDialog.SetActive(true);
    }

    private void skipCancelClicked()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Close);
        TalkScenarioModule.skipConfirmDialog.SetActive(false);
    }

    private void skipDetermineClicked()
    {
        SEManager.Instance.Play(SEManager.RegularSE.OK);
        // Ends the tutorial at once, whatever entry is current.
        EndTutorial().Forget();
    }

    /// <summary>
    /// チュートリアルメッセージを隠す
    /// </summary>
    protected virtual void HideTalkBox(bool withArrow = true)
    {
        TalkScenarioModule.HideTalkBox(withArrow);
    }

    /// <summary>
    /// チュートリアルメッセージを表示
    /// </summary>
    protected virtual void ShowTalkBox()
    {
        TalkScenarioModule.ShowTalkBox();
    }

    /// <summary>
    /// スキップボタンを隠す
    /// </summary>
    protected virtual void HideSkipButton()
    {
        TalkScenarioModule.HideSkipButton();
    }

    /// <summary>
    /// スキップボタンを表示
    /// </summary>
    protected virtual void ShowSkipButton()
    {
        TalkScenarioModule.ShowSkipButton();
    }

    /// <summary>
    /// BGを黒くして目立たなくする
    /// </summary>
    protected virtual void BackgroundToBlack()
    {
        BackgroundMaskImage.color = BGColorBlack;
    }

    /// <summary>
    /// BGを通常に戻す
    /// </summary>
    protected virtual void BackgroundToTransparent()
    {
        BackgroundMaskImage.color = BGColorTransparent;
    }

    /// <summary>
    /// テキストの名前、文章、アイコンを初期化しすべて表示し終わるまで待つ
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    protected virtual async UniTask<Unit> ApplyTextAndWait(string text, string characterName, int faceIconId)
    {
        // The awaited Apply result is treated as seconds: it is scaled to milliseconds and
        // floored. For example, 1.2345 becomes 1234 ms of waiting.
        await UniTask.Delay(Mathf.FloorToInt((await TalkScenarioModule.Apply(text, characterName, faceIconId)) * 1000));
        return Unit.Default;
    }

    /// <summary>
    /// チュートリアルの終了処理
    /// </summary>
    /// <returns></returns>
    public async UniTask<Unit> EndTutorial()
    {
        // Hides the whole tutorial UI right away, before the save finishes.
        gameObject.SetActive(false);

        // チュートリアルを終了
        SaveDataManager.Instance.GetUsrSaveData().AddToPlayedTutorials(_tutorial);
        // The stage starts only after the save has completed.
        await SaveDataManager.Instance.SaveUsrData();
        // MiniGameRunMikoti starts the RunMikotiManager stage; every other tutorial starts the
        // BattleSceneManager stage.
        if (_tutorial == Enums.Tutorial.MiniGameRunMikoti)
            RunMikotiManager.Instance.StartStage().Forget();
        else
            BattleSceneManager.Instance.StartStage().Forget();
        return Unit.Default;
    }

    /// <summary>
    /// 次に進む
    /// </summary>
    /// <returns></returns>
    protected virtual async UniTask<bool> Next()
    {
        if (!enableToGoNextScenario)
        {
            // Returns true even when the tap is ignored, so callers can't tell an ignored tap from
            // a step that ran.
            return true;
        }

        // Closed immediately so that a second tap during the awaits below can't run the same event
        // twice.
        enableToGoNextScenario = false;

        TalkScenarioModule.HideArrow();
        SEManager.Instance.Play(SEManager.RegularSE.Tap);

        // The event keyed by the entry being dismissed runs before the index advances. An entry's
        // key therefore triggers its effect after the player taps past that entry.
        await PlayEventAfterText(_tutorialTextList[_currentSeq]);

        _currentSeq++;
        TalkScenarioModule.gameObject.SetActive(true);

        // 最後のメッセージだったら処理を終了
        if (_currentSeq >= _tutorialTextList.Count)
        {
            // After the last entry the gate is left closed, so further taps do nothing while the
            // tutorial ends.
            await PlayLastEvent();
            EndTutorial().Forget();
            return false;
        }

        TalkScenarioModule.ShowTalkBox(false);

        await ApplyTextAndWait(_tutorialTextList[_currentSeq].Text, _tutorialTextList[_currentSeq].Name, _tutorialTextList[_currentSeq].IconId);
        enableToGoNextScenario = true;
        TalkScenarioModule.ShowArrow();

        return true;
    }

    /// <summary>
    /// メッセージ切り替え後のイベント処理
    /// </summary>
    private async UniTask<Unit> PlayEventAfterText(MstTutorialTextEntity tutorialTextEntity)
    {
        // Tutorials without a case here, such as MiniGameRunMikoti, have no per-entry events and
        // only show text.
        switch (_tutorial)
        {
            case Enums.Tutorial.BattleBasic:
                await FirstBattleTutorial(tutorialTextEntity);
                break;
            case Enums.Tutorial.BattleRange:
                await FormationTutorial(tutorialTextEntity);
                break;
            case Enums.Tutorial.BattleSynphony:
                await SymphonyTutorial(tutorialTextEntity);
                break;
            case Enums.Tutorial.BattleFlag:
                await FlagTutorial(tutorialTextEntity);
                break;
            case Enums.Tutorial.BattleAura:
                await AuraTutorial(tutorialTextEntity);
                break;
        }


        return Unit.Default;
    }

    /// <summary>
    /// メッセージがすべて表し終わった後に呼ばれる処理
    /// </summary>
    /// <returns></returns>
    protected virtual async UniTask<Unit> PlayLastEvent()
    {
        // Does nothing by default; an override can add a closing effect before EndTutorial.
        return Unit.Default;
    }
}
