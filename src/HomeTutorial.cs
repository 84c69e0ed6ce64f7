/*
 * Runs the home-screen tutorials as a scripted conversation. PlayTutorial loads the text rows for
 * one tutorial id, wires up the talk box and skip buttons, and shows the first row. Each tap on
 * the talk box runs Next. Next first plays the scripted action tied to the current row's Key
 * through PlayEventAfterText (finger taps, blinking arrows, opening layers), then advances
 * _currentSeq and shows the next row. The enableToGoNextScenario flag ignores taps while text or
 * an action is still animating. When the rows run out, EndTutorial saves the tutorial as played
 * and either chains into the next queued home tutorial or hides the overlay; the skip path marks
 * the queued chain as played in one go.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Veldarex.Ixveto.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A scene singleton whose serialized fields point at the talk UI, the pointer visuals and the home
/// buttons that the scripted steps aim at.
/// </summary>
public class HomeTutorial : SingletonMonoBehaviour<HomeTutorial>
{

    [SerializeField] public TalkScenarioModule TalkScenarioModule;

    /// <summary>
    /// Blinking pointer that steps place over a target; only some steps set its rotation, so the
    /// others reuse whatever rotation the previous step left.
    /// </summary>
    [SerializeField] public RectTransform Arrow;
    /// <summary>
    /// Finger animation: FingerObj is tweened onto a target, then Tap and UnTap show the press
    /// around the real action the step performs itself.
    /// </summary>
    [SerializeField] public TapFinger TapFingerCenter;
    /// <summary>
    /// Set opaque black and faded out at the start of HomeInitial; deactivated when the tutorial
    /// chain ends or is skipped.
    /// </summary>
    [SerializeField] public Image RayCastBlockImage;

    /// <summary>
    /// Home buttons whose world positions are used as finger and arrow targets.
    /// </summary>
    [SerializeField] public Image BattleImage;
    [SerializeField] public Image HenseiImage;
    [SerializeField] public Image GachaImage;
    [SerializeField] public Image PromotionImage;

    /// <summary>
    /// Pushed as a new UI layer in step "200-30"; later Hensei steps expect that layer to be the
    /// current one.
    /// </summary>
    [SerializeField] public GameObject ULPartyControlPrefab;

    /// <summary>
    /// Tutorial id being played; it selects both the text rows and the step handler in
    /// PlayEventAfterText.
    /// </summary>
    protected Enums.Tutorial _tutorial;
    protected List<MstTutorialTextEntity> _tutorialTextList;
    /// <summary>
    /// Index into _tutorialTextList of the row that is on screen.
    /// </summary>
    protected int _currentSeq = 0;

    /// <summary>
    /// Snapshotted in PlayTutorial, so steps aim at where these buttons were when the tutorial
    /// began.
    /// </summary>
    protected Vector3 _henseiPos;
    protected Vector3 _gachaPos;
    protected Vector3 _battlePos;

    protected Vector3 _partyControlButtonPos;

    /// <summary>
    /// True only while a row has finished showing and is waiting for a tap; Next clears it first,
    /// so taps during its awaits are dropped.
    /// </summary>
    public bool enableToGoNextScenario { get; private set; }

    /// <summary>
    /// チュートリアルを最初から
    /// </summary>
    /// <param name="tutorial"></param>
    /// <returns></returns>
    public async UniTask<Unit> PlayTutorial(Enums.Tutorial tutorial)
    {
        // 初期化
        _tutorial = tutorial;
        // Rows for this tutorial id; index 0 is read below, so the list must hold at least one
        // row.
        _tutorialTextList = SingletonMonoBehaviour<MasterDataManager>.Instance.MstTutorialText.GetEntityListFromId(_tutorial);
        // Reset so a chained tutorial started from EndTutorial begins at its first row.
        _currentSeq = 0;
        _battlePos = BattleImage.transform.position;
        _henseiPos = HenseiImage.transform.position;
        _gachaPos = GachaImage.rectTransform.position;

        // Removing before adding keeps one registration per handler across repeated PlayTutorial
        // calls; UnityEvent would otherwise invoke a duplicate listener once per registration.
        TalkScenarioModule.screenButton.onClick.RemoveListener(talkBoxClicked);
        TalkScenarioModule.skipButton.onClick.RemoveListener(skipClicked);
        TalkScenarioModule.skipCancelButton.onClick.RemoveListener(skipCancelClicked);
        TalkScenarioModule.skipDetermineButton.onClick.RemoveListener(skipDetermineClicked);

        TalkScenarioModule.screenButton.onClick.AddListener(talkBoxClicked);
        TalkScenarioModule.skipButton.onClick.AddListener(skipClicked);
        TalkScenarioModule.skipCancelButton.onClick.AddListener(skipCancelClicked);
        TalkScenarioModule.skipDetermineButton.onClick.AddListener(skipDetermineClicked);

        // Awaited before the talk box appears, so the HomeInitial fade plays first.
        await InitialEvent();

        // Taps are ignored while the first row is typing out.
        enableToGoNextScenario = false;

        TalkScenarioModule.gameObject.SetActive(true);
        TalkScenarioModule.HideArrow();
        TalkScenarioModule.ShowTalkBox(true);
        await ApplyTextAndWait(_tutorialTextList[_currentSeq].Text, _tutorialTextList[_currentSeq].Name, _tutorialTextList[_currentSeq].IconId);

        // Taps are accepted from here on, and the arrow shows the player that they can tap.
        enableToGoNextScenario = true;
        TalkScenarioModule.ShowArrow();
        return Unit.Default;
    }

    /// <summary>
    /// Fire-and-forget; Next itself checks enableToGoNextScenario, so extra taps are harmless.
    /// </summary>
    void talkBoxClicked()
    {
        Next().Forget();
    }

    /// <summary>
    /// Only opens the confirmation dialog; nothing is skipped until the determine button is
    /// pressed.
    /// </summary>
    void skipClicked()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Question, 1f);
        TalkScenarioModule.skipConfirmDialog.SetActive(true);
    }

    void skipCancelClicked()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Close, 1f);
        TalkScenarioModule.skipConfirmDialog.SetActive(false);
    }

    /// <summary>
    /// Confirms the skip. The current row's step action, the remaining rows and PlayLastEvent do
    /// not run; EndTutorialRecursive takes over.
    /// </summary>
    void skipDetermineClicked()
    {
        SEManager.Instance.Play(SEManager.RegularSE.OK, 1f);
        TalkScenarioModule.skipConfirmDialog.SetActive(false);
        EndTutorialRecursive().Forget();
    }

    /// <summary>
    /// Virtual wrappers so derived tutorials can change how the talk box and skip button are shown;
    /// withArrow is passed straight through.
    /// </summary>
    protected virtual void HideTalkBox(bool withArrow = true)
    {
        TalkScenarioModule.HideTalkBox(withArrow);
    }

    protected virtual void ShowTalkBox()
    {
        TalkScenarioModule.ShowTalkBox(true);
    }

    protected virtual void HideSkipButton()
    {
        TalkScenarioModule.HideSkipButton();
    }

    protected virtual void ShowSkipButton()
    {
        TalkScenarioModule.ShowSkipButton();
    }

    /// <summary>
    /// アニメーション中はボタンを反応しないようにする
    /// </summary>
    /// <returns></returns>
    protected virtual async UniTask<Unit> ApplyTextAndWait(string text, string characterName, int faceIconId)
    {
        // The awaited result of Apply is treated as seconds and floored to milliseconds; for
        // example, 1.2345 s gives a 1234 ms delay. The caller resumes only after that delay, so
        // its tap flag stays false until the text is done.
        await UniTask.Delay(Mathf.FloorToInt((await TalkScenarioModule.Apply(text, characterName, faceIconId)) * 1000f));
        return Unit.Default;
    }
    
    /// <summary>
    /// Records and saves before asking the queue, so the lookup reads save data that already
    /// contains _tutorial. A following tutorial is started without awaiting it; PlayTutorial then
    /// resets the rows and handlers for it.
    /// </summary>
    public async UniTask<Unit> EndTutorial()
    {
        var saveData = SaveDataManager.Instance.GetUsrSaveData();
        saveData.AddToPlayedTutorials(_tutorial);

        await SaveDataManager.Instance.SaveUsrData();


        var nextTutorial = TutorialModel.GetHomeTutorialFromPlayQueue(saveData);

        if(nextTutorial != Enums.Tutorial.None)
        {
            PlayTutorial(nextTutorial).Forget();
        }
        else
        {
            // No tutorial follows: the black layer is turned off, input goes back to the home
            // scene, and this object is deactivated.
            RayCastBlockImage.gameObject.SetActive(false);
            HomeSceneManager.Instance.InitialEnablePlayerInput();
            gameObject.SetActive(false);
        }


        return Unit.Default;
    }

    /// <summary>
    /// Skip path: marks the current tutorial and its queued successors as played, then tears down
    /// the same way as the end of the chain in EndTutorial.
    /// </summary>
    public async UniTask<Unit> EndTutorialRecursive()
    {
        var saveData = SaveDataManager.Instance.GetUsrSaveData();

        await AddToPlayedTutorialRecursive(saveData, _tutorial);

        RayCastBlockImage.gameObject.SetActive(false);
        HomeSceneManager.Instance.InitialEnablePlayerInput();
        gameObject.SetActive(false);

        return Unit.Default;
    }

    /// <summary>
    /// Adds the tutorial, asks the queue for the next one, and recurses until the answer is None,
    /// then saves once. For example, with A current and the queue yielding B and then None, both A
    /// and B are added and a single save follows. This relies on the queue lookup reflecting each
    /// added id.
    /// </summary>
    private async UniTask<Unit> AddToPlayedTutorialRecursive(UsrSaveData saveData, Enums.Tutorial tutorial)
    {
        saveData.AddToPlayedTutorials(tutorial);
        var nextHomeTutorial = TutorialModel.GetHomeTutorialFromPlayQueue(saveData);
        if(nextHomeTutorial != Enums.Tutorial.None)
        {
            await AddToPlayedTutorialRecursive(saveData, nextHomeTutorial);
        }
        else
        {
            await SaveDataManager.Instance.SaveUsrData();
        }
        return Unit.Default;
    }

    /// <summary>
    /// Returns true while the tutorial continues, including an ignored tap, and false once the last
    /// row has been passed. With 3 rows, a tap at _currentSeq 2 runs row 2's action, moves the
    /// index to 3 (3 &gt;= 3), then runs PlayLastEvent and EndTutorial.
    /// </summary>
    protected virtual async UniTask<bool> Next()
    {
        if (!enableToGoNextScenario)
            return true;

        enableToGoNextScenario = false;
        TalkScenarioModule.HideArrow();

        SEManager.Instance.Play(SEManager.RegularSE.Tap, 1f);
        // The action belongs to the row being left, so a row's Key names the step that plays after
        // its text is tapped away.
        await PlayEventAfterText(_tutorialTextList[_currentSeq]);

        _currentSeq++;
        // Makes sure the talk module's object is active again after the step action, before either
        // branch below.
        TalkScenarioModule.gameObject.SetActive(true);

        if (_currentSeq >= _tutorialTextList.Count)
        {
            // チュートリアルの一部を無視がタップされた時に、ここ以下が呼ばれないので注意

            await PlayLastEvent();
            // Not awaited, so Next returns false at once; the flag stays false until the next
            // PlayTutorial run sets it.
            EndTutorial().Forget();
            return false;
        }
        TalkScenarioModule.ShowTalkBox(false);
        // Shows the next row; the flag and arrow return only after its text delay.
        await ApplyTextAndWait(_tutorialTextList[_currentSeq].Text, _tutorialTextList[_currentSeq].Name, _tutorialTextList[_currentSeq].IconId);
        enableToGoNextScenario = true;
        TalkScenarioModule.ShowArrow();

        return true;
    }

    /// <summary>
    /// Runs once before the first row. Only HomeInitial does anything; every other id falls through
    /// with no delay.
    /// </summary>
    protected virtual async UniTask<Unit> InitialEvent()
    {
        switch (_tutorial)
        {
            case Enums.Tutorial.HomeInitial:
                RayCastBlockImage.gameObject.SetActive(true);
                // Timeline: opaque black, 1 s wait, then a 4 s fade is started without awaiting
                // and 2 more seconds pass. The first row therefore appears about 3 s in, while the
                // fade runs until about 5 s.
                RayCastBlockImage.color = new Color(0f, 0f, 0f, 1f);
                await UniTask.Delay(1000);
                RayCastBlockImage.DOFade(0f, 4f);
                await UniTask.Delay(2000);

                break;

            case Enums.Tutorial.HomeHensei:

                break;

        }
        return Unit.Default;
    }

    /// <summary>
    /// Dispatches by tutorial id. An id without a case plays no action, so its rows simply advance.
    /// </summary>
    private async UniTask<Unit> PlayEventAfterText(MstTutorialTextEntity tutorialTextEntity)
    {
        switch (_tutorial)
        {
            case Enums.Tutorial.HomeInitial:
                await InitialTutorial(tutorialTextEntity);
                break;
            case Enums.Tutorial.HomeSecond:
                await SecondTutorial(tutorialTextEntity);
                break;
            case Enums.Tutorial.HomeHensei:
                await HenseiTutorial(tutorialTextEntity);
                break;
            case Enums.Tutorial.HomeGacha:
                await GachaTutorial(tutorialTextEntity);
                break;
            case Enums.Tutorial.HomePromotion:
                await PromotionTutorial(tutorialTextEntity);
                break;
            case Enums.Tutorial.HomePartySummary:
                await PartySummaryTutorial(tutorialTextEntity);
                break;
            case Enums.Tutorial.HomePromotion2:
                await Promotion2Tutorial(tutorialTextEntity);
                break;
            case Enums.Tutorial.Tour:
                await TourTutorial(tutorialTextEntity); 
                break;
        }
        return Unit.Default;
    }


    /// <summary>
    /// Hook run after the last row and before EndTutorial; it does nothing here so that derived
    /// classes can override it.
    /// </summary>
    protected virtual async UniTask<Unit> PlayLastEvent()
    {
        return Unit.Default;
    }

    /// <summary>
    /// Only key "10-70" acts: the talk box and skip button are hidden and the arrow blinks three
    /// times over the battle button (500 ms on, 500 ms off, about 3 s in total), ending hidden.
    /// </summary>
    public async UniTask<Unit> InitialTutorial(MstTutorialTextEntity tutorialTextEntity) 
    {
        if (tutorialTextEntity.Key == "10-70")
        {
            HideTalkBox();
            HideSkipButton();
            // 50 units above the cached battle position; the arrow's rotation is not set, so the
            // previous one is kept.
            Arrow.position = _battlePos + new Vector3(0f, 50f);
            Arrow.gameObject.SetActive(true);
            await UniTask.Delay(500);
            Arrow.gameObject.SetActive(false);
            await UniTask.Delay(500);
            Arrow.gameObject.SetActive(true);
            await UniTask.Delay(500);
            Arrow.gameObject.SetActive(false);
            await UniTask.Delay(500);
            Arrow.gameObject.SetActive(true);
            await UniTask.Delay(500);
            Arrow.gameObject.SetActive(false);
        }

        return Unit.Default;
    }

    /// <summary>
    /// Key "110-20" awaits a 1 s move of the talk box container to local y 600, then blinks the
    /// arrow over battle as in InitialTutorial. The talk box stays visible and is not moved back
    /// here.
    /// </summary>
    public async UniTask<Unit> SecondTutorial(MstTutorialTextEntity tutorialTextEntity) 
    {
        if (tutorialTextEntity.Key == "110-20")
        {
            await TalkScenarioModule.talkBoxContainer.transform.DOLocalMove(new Vector3(0f, 600f), 1f);
            Arrow.position = _battlePos + new Vector3(0f, 50f);
            Arrow.gameObject.SetActive(true);
            await UniTask.Delay(500);
            Arrow.gameObject.SetActive(false);
            await UniTask.Delay(500);
            Arrow.gameObject.SetActive(true);
            await UniTask.Delay(500);
            Arrow.gameObject.SetActive(false);
            await UniTask.Delay(500);
            Arrow.gameObject.SetActive(true);
            await UniTask.Delay(500);
            Arrow.gameObject.SetActive(false);
        }

        return Unit.Default;
    }

    /// <summary>
    /// Finger steps follow one pattern: a 500 ms pause, a 0.8 s tween to the target, a 1000 ms wait
    /// (0.2 s after arrival), Tap, the real action invoked directly, then UnTap. Steps that read
    /// GetCurrentLayer depend on an earlier key having opened that layer.
    /// </summary>
    public async UniTask<Unit> HenseiTutorial(MstTutorialTextEntity tutorialTextEntity)
    {
        switch(tutorialTextEntity.Key)
        {
            case "200-30":
                HideTalkBox();
                HideSkipButton();
                TapFingerCenter.gameObject.SetActive(true);

                await UniTask.Delay(500);
                TapFingerCenter.FingerObj.DOMove(_henseiPos, 0.8f);

                await UniTask.Delay(1000);
                TapFingerCenter.Tap();

                SEManager.Instance.Play(SEManager.RegularSE.Tap, 1f);
                await UniTask.Delay(80);
                // Pushes the party control layer 80 ms after the tap; "200-60" and "200-70" read
                // ULPartyUnitEdit from the current layer.
                UiLayerManager.Instance.AddLayer(ULPartyControlPrefab, null, true, true, true, true);
                await UniTask.Delay(150);

                TapFingerCenter.UnTap();
                await UniTask.Delay(1000);

                TapFingerCenter.gameObject.SetActive(false);
                ShowTalkBox();
                ShowSkipButton();

                break;

            case "200-60":
                HideTalkBox();
                HideSkipButton();
                TapFingerCenter.gameObject.SetActive(true);

                await UniTask.Delay(500);
                // GetComponent returns null if the current layer lacks ULPartyUnitEdit, and the
                // next line would then throw.
                var partyUnitEdit = SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPartyUnitEdit>();
                TapFingerCenter.FingerObj.DOMove(partyUnitEdit.GetPartyUnitFirstSlot().position, 0.8f);

                await UniTask.Delay(1000);
                TapFingerCenter.Tap();
               
                await UniTask.Delay(80);
                // Selection is started without awaiting; the 150 ms and 1200 ms waits give it time
                // before the arrow is placed on the unit graphic.
                partyUnitEdit.SelectPartyUnit(1, true, true).Forget();

                await UniTask.Delay(150);
                TapFingerCenter.UnTap();

                await UniTask.Delay(1200);
                TapFingerCenter.gameObject.SetActive(false);

                Arrow.position = partyUnitEdit.GetUnitGraphicTransform().position + new Vector3(0f, 0f);
                // Resets the rotation to 0, since other steps may have turned the arrow.
                Arrow.eulerAngles = Quaternion.Euler(0f, 0f, 0f).eulerAngles;
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(500);
                Arrow.gameObject.SetActive(false);
                await UniTask.Delay(500);
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(500);
                Arrow.gameObject.SetActive(false);
                await UniTask.Delay(500);

                ShowTalkBox();
                ShowSkipButton();
                break;

            case "200-70":
                HideTalkBox();
                HideSkipButton();
                TapFingerCenter.gameObject.SetActive(true);

                await UniTask.Delay(500);
                // Same component type as in "200-60". OpenUnitLevelUpTutorial stands in for the
                // button press, and "200-90" then expects ULUnitLevelUp as the current layer.
                var powerUpEdit = SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPartyUnitEdit>();
                TapFingerCenter.FingerObj.DOMove(powerUpEdit.GetPowerUpBtnTransform().position, 0.8f);

                await UniTask.Delay(1000);
                TapFingerCenter.Tap();

                await UniTask.Delay(80);
                powerUpEdit.OpenUnitLevelUpTutorial();

                await UniTask.Delay(150);
                TapFingerCenter.UnTap();

                await UniTask.Delay(1200);
                TapFingerCenter.gameObject.SetActive(false);

                ShowTalkBox();
                ShowSkipButton();
                break;

            case "200-90":
                HideTalkBox();
                HideSkipButton();
                var unitLevelUp1 = SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULUnitLevelUp>();
                // 200 units left of the DPS text and rotated 90 degrees; three 400 ms blinks,
                // ending hidden.
                Arrow.position = unitLevelUp1.GetDpsTextTransform().position + new Vector3(-200f, 0f);
                Arrow.eulerAngles = Quaternion.Euler(0f, 0f, 90f).eulerAngles;
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(false);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(false);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(false);
                await UniTask.Delay(400);

                ShowTalkBox();
                ShowSkipButton();
                break;

            case "200-100":
                HideTalkBox();
                HideSkipButton();
                var unitLevelUp2 = SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULUnitLevelUp>();
                // Rotated 180 degrees and blinked on, off, on, so the arrow stays visible when the
                // talk box returns; "200-109" hides it.
                Arrow.position = unitLevelUp2.GetCoinTextTransform().position + new Vector3(0f, 0f);
                Arrow.eulerAngles = Quaternion.Euler(0f, 0f, 180f).eulerAngles;
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(false);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(400);

                ShowTalkBox();
                ShowSkipButton();
                break;
            case "200-109":
                Arrow.gameObject.SetActive(false);
                break;
        }

        return Unit.Default;
    }

    /// <summary>
    /// "400-30" opens the scout gacha from the home button; "400-50" blinks the arrow at the scout
    /// ticket position in that layer.
    /// </summary>
    public async UniTask<Unit> GachaTutorial(MstTutorialTextEntity tutorialTextEntity)
    {
        switch (tutorialTextEntity.Key)
        {
            case "400-30":
                HideTalkBox();
                HideSkipButton();
                TapFingerCenter.gameObject.SetActive(true);

                await UniTask.Delay(500);
                TapFingerCenter.FingerObj.DOMove(_gachaPos, 0.8f);

                await UniTask.Delay(1000);
                TapFingerCenter.Tap();

                // Opened right at Tap, without the 80 ms gap used in HenseiTutorial.
                HomeSceneManager.Instance.OpenScoutGachaLayer();

                await UniTask.Delay(300);
                TapFingerCenter.UnTap();

                await UniTask.Delay(1000);
                TapFingerCenter.gameObject.SetActive(false);
                ShowTalkBox();
                ShowSkipButton();


                break;
            case "400-50":
                HideTalkBox();
                HideSkipButton();
                var gacha = SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULScoutGacha>();
                Arrow.position = gacha.GetScoutTicketPos() + new Vector3(0f, 0f);
                Arrow.eulerAngles = Quaternion.Euler(0f, 0f, 180f).eulerAngles;
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(false);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(false);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(false);
                await UniTask.Delay(400);

                ShowTalkBox();
                ShowSkipButton();
                break;
        }

        return Unit.Default;
    }

    /// <summary>
    /// "500-30" opens floor select from the battle button; "500-40" switches that layer to tour
    /// mode.
    /// </summary>
    public async UniTask<Unit> TourTutorial(MstTutorialTextEntity tutorialTextEntity)
    {
        switch (tutorialTextEntity.Key)
        {
            case "500-30":
                HideTalkBox();
                HideSkipButton();
                TapFingerCenter.gameObject.SetActive(true);

                await UniTask.Delay(500);
                TapFingerCenter.FingerObj.DOMove(_battlePos, 0.8f);

                await UniTask.Delay(1000);
                TapFingerCenter.Tap();

                HomeSceneManager.Instance.OpenFloorSelectLayer();

                await UniTask.Delay(300);
                TapFingerCenter.UnTap();

                await UniTask.Delay(1000);
                TapFingerCenter.gameObject.SetActive(false);
                ShowTalkBox();
                ShowSkipButton();


                break;

            case "500-40":
                // Read before the waits, so it is the layer that "500-30" opened.
                var floorSelect = SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULFloorSelect>();
                HideTalkBox();
                HideSkipButton();
                TapFingerCenter.gameObject.SetActive(true);

                await UniTask.Delay(500);
                TapFingerCenter.FingerObj.DOMove(floorSelect.ToTourModeButton.gameObject.transform.position, 0.8f);

                await UniTask.Delay(1000);
                // Called just before the Tap visual, so the mode switch starts as the finger
                // presses.
                floorSelect.ToTourMode();
                TapFingerCenter.Tap();

                await UniTask.Delay(300);
                TapFingerCenter.UnTap();

                await UniTask.Delay(1000);
                TapFingerCenter.gameObject.SetActive(false);
                ShowTalkBox();
                ShowSkipButton();

                break;

        }

        return Unit.Default;
    }


    /// <summary>
    /// "450-60" opens the promotion layer by finger. Later keys await ULPromotion's Tuto methods on
    /// the current layer, so the next row waits until each one finishes. The talk box container is
    /// moved between local y 600 and 0 around some of them.
    /// </summary>
    public async UniTask<Unit> PromotionTutorial(MstTutorialTextEntity tutorialTextEntity)
    {
        switch(tutorialTextEntity.Key)
        {
            case "450-60":
                HideTalkBox();
                HideSkipButton();
                TapFingerCenter.gameObject.SetActive(true);

                await UniTask.Delay(500);
                TapFingerCenter.FingerObj.DOMove(PromotionImage.transform.position, 0.8f);

                await UniTask.Delay(1000);
                TapFingerCenter.Tap();

                HomeSceneManager.Instance.OpenPromLayer();

                await UniTask.Delay(300);
                TapFingerCenter.UnTap();

                await UniTask.Delay(1000);
                TapFingerCenter.gameObject.SetActive(false);
                ShowTalkBox();
                ShowSkipButton();

                break;

            case "450-109":
                await SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPromotion>().TutoAnalytics();

                break;

            case "450-119":
                await SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPromotion>().TutoScore();

                break;

            case "450-129":
                // Held at y 600 through "450-160" until "450-169" moves it back to 0.
                await TalkScenarioModule.talkBoxContainer.transform.DOLocalMove(new Vector3(0f, 600f), 0.6f);
                await SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPromotion>().TutoHensei();

                break;

            case "450-160":
                await SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPromotion>().TutoGradeUp();
                break;

            case "450-169":
                await TalkScenarioModule.talkBoxContainer.transform.DOLocalMove(new Vector3(0f, 0f), 0.6f);
                await SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPromotion>().TutoSns();

                break;

            case "450-180":
                // Raised again for TutoDirection; "450-270" brings it back to 0.
                await TalkScenarioModule.talkBoxContainer.transform.DOLocalMove(new Vector3(0f, 600f), 0.6f);
                await SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPromotion>().TutoDirection();

                break;

            case "450-250":
                await SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPromotion>().TutoPromPoint();

                break;

            case "450-270":
                await TalkScenarioModule.talkBoxContainer.transform.DOLocalMove(new Vector3(0f, 0f), 0.6f);
                // Not awaited; it is the last promotion step and clears the layer's tutorial
                // objects.
                SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPromotion>().DisableTutorialObjects();

                break;
        }

        return Unit.Default;
    }

    /// <summary>
    /// "480-20" opens party control, "480-30" opens its summary, "480-70" points at the share box
    /// and leaves the arrow on while talking, and "480-80" hides it.
    /// </summary>
    public async UniTask<Unit> PartySummaryTutorial(MstTutorialTextEntity tutorialTextEntity)
    {
        switch (tutorialTextEntity.Key)
        {
            case "480-20":
                HideTalkBox();
                HideSkipButton();
                TapFingerCenter.gameObject.SetActive(true);

                await UniTask.Delay(500);
                // Reads the live position of HenseiImage rather than _henseiPos.
                TapFingerCenter.FingerObj.DOMove(HenseiImage.transform.position, 0.8f);

                await UniTask.Delay(1000);
                TapFingerCenter.Tap();

                HomeSceneManager.Instance.OpenPartyControlLayer();

                await UniTask.Delay(300);
                TapFingerCenter.UnTap();

                await UniTask.Delay(1000);
                TapFingerCenter.gameObject.SetActive(false);
                ShowTalkBox();
                ShowSkipButton();


                break;

            case "480-30":
                var partyEdit = SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPartyUnitEdit>();
                HideTalkBox();
                HideSkipButton();
                TapFingerCenter.gameObject.SetActive(true);

                await UniTask.Delay(500);
                TapFingerCenter.FingerObj.DOMove(partyEdit.GetPartySummaryBtnTransform().position, 0.8f);

                // 1200 ms rather than the usual 1000 ms, so the tap lands 0.4 s after the finger
                // arrives.
                await UniTask.Delay(1200);
                TapFingerCenter.Tap();
                partyEdit.OpenPartySummary();

                await UniTask.Delay(300);
                TapFingerCenter.UnTap();

                await UniTask.Delay(1000);
                TapFingerCenter.gameObject.SetActive(false);
                ShowTalkBox();
                ShowSkipButton();

                break;

            case "480-70":
                var partySummary = SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULPartySummary>();
                Arrow.position = partySummary.GetShareBoxTransform().position;
                Arrow.eulerAngles = Quaternion.Euler(0f, 0f, 90f).eulerAngles;
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(false);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(true);
                await UniTask.Delay(400);
                Arrow.gameObject.SetActive(false);
                await UniTask.Delay(400);
                // Ends on a visible arrow; the talk box was never hidden, so the arrow stays up
                // during the next row until "480-80".
                Arrow.gameObject.SetActive(true);


                break;
            case "480-80":
                Arrow.gameObject.SetActive(false);
                break;

        }
        return Unit.Default;
    }

    /// <summary>
    /// "520-30" opens the promotion layer directly, with no finger and no hidden talk box, then
    /// waits 500 ms before the next row.
    /// </summary>
    public async UniTask<Unit> Promotion2Tutorial(MstTutorialTextEntity tutorialTextEntity)
    {
        switch (tutorialTextEntity.Key)
        {
            case "520-30":
                HomeSceneManager.Instance.OpenPromLayer();
                await UniTask.Delay(500);

                break;

        }
        return Unit.Default;
    }
}
