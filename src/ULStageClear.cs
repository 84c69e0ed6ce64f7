/*
 * Shows the result panel after a stage is cleared: clear times, ticket reward boxes, buttons set
 * per floor type, and an animated experience bar and level counter. InitializePostLogic fills
 * everything from its Param, then starts a queue of timed events that may open floor-clear and
 * unit-unlock layers on top. Those layers receive this instance as UlStageClear, and nothing in
 * this class moves the queue past them itself. Buttons stay disabled until the queue reaches
 * PostLogic. Update animates experience only after initialization: first each whole level-up, then
 * the fill up to the final percentage.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unit = GameModels.Unit;

public class ULStageClear : UiLayerWithSlide
{
    /// <summary>
    /// Values computed by the caller before the layer opens. The Exp percent fields are treated as
    /// bar fractions where 1 is a full bar, as the overflow check in Update shows.
    /// </summary>
    public class Param : UiLayerParameter
    {
        public MstStageEntity MstStageEntity;
        public MstFloorEntity MstFloorEntity;
        public bool TrophyStatus;
        public bool TrophyGotNow;
        public bool FirstClearedNow;
        public int LevelBeforeCalc;
        public int LevelAfterCalc;
        public int GainedExp;
        public float ExpPercentBefore;
        public float ExpPercentGained;
        public float ExpPercentAfter;
        public bool FloorFirstCleared;
        public bool UnitGotNow;
        public bool UnitLBWasMax;
        public bool SupportCardGotNow;
        public bool SuppLBWasMax;
        public bool GotRandomTicket;
        public float StageClearTimeCurrent;
        public float StageClearTimeHighScore;
    }

    [SerializeField] private GameObject MainBoxObj;
    [SerializeField] private Button NextButton;
    [SerializeField] private TextMeshProUGUI NextButtonLabel;
    [SerializeField] private Button RetryButton;
    [SerializeField] private Button HomeButton;
    [SerializeField] private Button EndrollButton;
    [SerializeField] private GameObject ULFloorClearPrefab;
    [SerializeField] private GameObject ULTourFloorClearPrefab;
    [SerializeField] private GameObject ULUnitUnlockedPrefab;
    [SerializeField] private GameObject UiTicketGetBoxPrefab;
    [SerializeField] private GameObject TicketGetBoxPosSingle;
    [SerializeField] private GameObject TicketGetBoxPosMulti1;
    [SerializeField] private GameObject TicketGetBoxPosMulti2;
    [SerializeField] private Image TrophyIcon;
    [SerializeField] private TextMeshProUGUI StageName;
    [SerializeField] private TextMeshProUGUI ClearTimeCurrent;
    [SerializeField] private TextMeshProUGUI ClearTimeHighScore;
    [SerializeField] private TextMeshProUGUI ScoutTicketNum;
    [SerializeField] private TextMeshProUGUI BonusCoin;
    [SerializeField] private TextMeshProUGUI Level;
    [SerializeField] private TextMeshProUGUI LevelUp;
    [SerializeField] private TextMeshProUGUI BonusExp;
    [SerializeField] private ProgressBarPro ExpBar;

    /// <summary>
    /// Base fill rate in bar units per second, scaled once at init by the gained amount rounded up.
    /// </summary>
    private float ProgressBarSpeed = 0.6f;
    /// <summary>
    /// Bar value currently shown, advanced frame by frame in Update toward ExpPercentAfter.
    /// </summary>
    private float DispExpPercent;
    /// <summary>
    /// Level currently shown, raised by one each time the bar overflows during the level-up phase.
    /// </summary>
    private int DispLevel;
    /// <summary>
    /// Guards Update so nothing animates before InitializePostLogic has set LayerParam and the
    /// display state.
    /// </summary>
    private bool Initialized;
    private Param LayerParam;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;
    /// <summary>
    /// Running level-up tween, rewound and killed before each replacement is built.
    /// </summary>
    private Sequence sequence;
    private Sequence trophySequence;
    /// <summary>
    /// Level-ups still to animate; each full bar in Update consumes one.
    /// </summary>
    private int _levelUpQueue;
    private float AdjustedProgressBarSpeed;

    public int LayerNum { get; private set; }

    private enum eventType
    {
        PreDelay, FloorClear, UnitUnlocked, PostLogic
    }
    /// <summary>
    /// Steps run one at a time by DequeueEvent, in the order fixed at init: PreDelay, optional
    /// FloorClear, optional UnitUnlocked, then PostLogic.
    /// </summary>
    private Queue<eventType> eventQueue;
    private MstStageEntity nextStageEntity;

    //---------------------
    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        // The cast throws if the layer was opened with a parameter of another type.
        LayerParam = (Param)layerParam;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;

        MasterDataManager = MasterDataManager.Instance;
        saveData = SaveDataManager.Instance.GetUsrSaveData();
        eventQueue = new Queue<eventType>();
        // Hidden until the first level-up in Update shows it.
        LevelUp.gameObject.SetActive(false);

        //---------- button スキン・ビヘイビア -------
        switch (LayerParam.MstFloorEntity.FloorType)
        {
            // story
            case Enums.FloorType.Story:
                // If Story last
                if (LayerParam.MstStageEntity.Id == Const.STAGE_ID_TEMPLAST_STORY_STAGE && LayerParam.FirstClearedNow)
                {
                    // Only the first clear of this stage swaps Retry and Home for the end-roll
                    // button; later clears of it take the else branch.
                    RetryButton.gameObject.SetActive(false);
                    HomeButton.gameObject.SetActive(false);
                    EndrollButton.gameObject.SetActive(true);
                    EndrollButton.onClick.AddListener(() => GoToEndroll());
                }
                else
                {
                    RetryButton.gameObject.SetActive(true);
                    HomeButton.gameObject.SetActive(true);
                    EndrollButton.gameObject.SetActive(false);

                    RetryButton.onClick.AddListener(() => Retry());
                    HomeButton.onClick.AddListener(() => GoToHome());
                }
                break;

            // tour
            case Enums.FloorType.Tour:
            case Enums.FloorType.Challenge:
                // With a following stage, Next replaces Retry; on the last stage Next is hidden
                // and Retry restarts the floor from its lowest-Id stage.
                nextStageEntity =
                    StageModel
                    .GetNextStage(LayerParam.MstStageEntity);

                if (nextStageEntity == null)
                {
                    // もうステージがなければ、Retry Buttonでアラカルトの最初のステージに移動
                    NextButton.gameObject.SetActive(false);
                    RetryButton.onClick.AddListener(() => RetryFromFirstStage());
                }
                else
                {
                    RetryButton.gameObject.SetActive(false);
                    NextButton.onClick.AddListener(() => Next());
                }
                HomeButton.onClick.AddListener(() => GoToHome());

                break;
        }
        //------------

        DisableAllBtn();

        //------------------ TextUI, visual
        // clear time
        var minutes = Mathf.FloorToInt(LayerParam.StageClearTimeCurrent / 60);
        // Minutes and seconds are both floored, so 125.7 seconds shows as 02:05; D2 pads to two
        // digits but does not cap, so 100 minutes shows three.
        var seconds = Mathf.FloorToInt(LayerParam.StageClearTimeCurrent % 60);
        ClearTimeCurrent.text = minutes.ToString("D2") + ":" + seconds.ToString("D2");

        // high score duration
        if (LayerParam.StageClearTimeHighScore > 0)
        {
            var minutes2 = Mathf.FloorToInt(LayerParam.StageClearTimeHighScore / 60);
            var seconds2 = Mathf.FloorToInt(LayerParam.StageClearTimeHighScore % 60);
            ClearTimeHighScore.text = minutes2.ToString("D2") + ":" + seconds2.ToString("D2");
        }
        else
        {
            // A high score of 0 is taken as no record yet.
            ClearTimeHighScore.text = "-";
        }

        // Update ClearTime color if it's a new high score
        if (LayerParam.StageClearTimeHighScore == 0 || LayerParam.StageClearTimeCurrent < LayerParam.StageClearTimeHighScore)
        {
            // Green marks a new best, including the case with no recorded high score; otherwise
            // the colour set in the prefab stays.
            ClearTimeCurrent.color = new Color(0.186f, 0.55f, 0f);
        }

        // First-clear tickets count only on the stage's first completion; the random bonus is
        // always a single ticket.
        var firstCleardTicket = LayerParam.FirstClearedNow ? LayerParam.MstStageEntity.FirstBonusTicket : 0;
        var randomTicket = LayerParam.GotRandomTicket ? 1 : 0;

        // count the ticket boxes to show
        var ticketBoxCount = 0;
        // The count decides layout: with both boxes, the first-clear box goes to Multi1 and the
        // random box to Multi2; a lone box uses the single position.
        if (firstCleardTicket > 0) ticketBoxCount++;
        if (randomTicket > 0) ticketBoxCount++;

        if (firstCleardTicket > 0)
        {
            // Boxes are parented under MainBoxObj and placed by copying the anchoredPosition of
            // marker objects.
            var o = Instantiate(UiTicketGetBoxPrefab, MainBoxObj.transform);
            var ticketBox = o.GetComponent<UiTicketGetBox>();

            ticketBox.TicketNum.text = firstCleardTicket.ToString();
            ticketBox.TitleFirstCleared.SetActive(true);
            ticketBox.TitleRandomBonus.SetActive(false);

            if (ticketBoxCount >= 2)
            {
                o.GetComponent<RectTransform>().anchoredPosition =
                    TicketGetBoxPosMulti1.GetComponent<RectTransform>().anchoredPosition;
            }
            else
            {
                o.GetComponent<RectTransform>().anchoredPosition =
                    TicketGetBoxPosSingle.GetComponent<RectTransform>().anchoredPosition;
            }
        }
        if (randomTicket > 0)
        {
            var o = Instantiate(UiTicketGetBoxPrefab, MainBoxObj.transform);
            var ticketBox = o.GetComponent<UiTicketGetBox>();

            ticketBox.TicketNum.text = randomTicket.ToString();
            ticketBox.TitleFirstCleared.SetActive(false);
            ticketBox.TitleRandomBonus.SetActive(true);

            if (ticketBoxCount >= 2)
            {
                o.GetComponent<RectTransform>().anchoredPosition =
                    TicketGetBoxPosMulti2.GetComponent<RectTransform>().anchoredPosition;
            }
            else
            {
                o.GetComponent<RectTransform>().anchoredPosition =
                    TicketGetBoxPosSingle.GetComponent<RectTransform>().anchoredPosition;
            }
        }

        // title
        StageName.text = LayerParam.MstStageEntity.StageName;

        // trophy icon
        TrophyIcon.gameObject.SetActive(LayerParam.TrophyStatus);

        // ticket, coin, xp
        ScoutTicketNum.text = (firstCleardTicket + randomTicket).ToString();
        // The stage's DropCoin is shown on every clear, not only the first.
        BonusCoin.text = LayerParam.MstStageEntity.DropCoin.ToString();
        BonusExp.text = "+" + LayerParam.GainedExp.ToString();

        // progress bar
        ExpBar.Value = LayerParam.ExpPercentBefore;
        // Display starts from the pre-battle state so Update can animate toward the after values.
        DispLevel = LayerParam.LevelBeforeCalc;
        DispExpPercent = LayerParam.ExpPercentBefore;
        UpdateExpDisplay(DispExpPercent, DispLevel);
        
        // Example: LevelBeforeCalc 5 and LevelAfterCalc 7 give two full bar fills in Update before
        // the final partial fill.
        _levelUpQueue = LayerParam.LevelAfterCalc - LayerParam.LevelBeforeCalc;

        // Speed scales with the gain rounded up, so bigger gains fill faster. ExpPercentGained 2.3
        // gives 0.6 × 3 = 1.8 bar per second; a gain of 0 gives speed 0 and the bar stays still.
        AdjustedProgressBarSpeed = ProgressBarSpeed * Mathf.Ceil(LayerParam.ExpPercentGained);

        //------------------ Trophy, LevelUp
        TrophyIcon.gameObject.SetActive(LayerParam.TrophyStatus);

        // The trophy only jumps when earned on this clear; one held from before is just shown.
        if (LayerParam.TrophyGotNow) TrophyAnim();

        // level ups are triggered from Update

        //----------------- event    
        eventQueue.Enqueue(eventType.PreDelay);

        if (LayerParam.FloorFirstCleared)
            eventQueue.Enqueue(eventType.FloorClear);

        // The unlock list is queried here only to decide whether to queue the event;
        // ShowUnitUnlocked queries it again.
        if ((LayerParam.FirstClearedNow)
            && Unit.UnitModel.GetUnlockUnits(LayerParam.MstStageEntity.Id).Count > 0)
            eventQueue.Enqueue(eventType.UnitUnlocked);

        eventQueue.Enqueue(eventType.PostLogic);

        // Starts the chain. PreDelay re-enters DequeueEvent after its wait, but the popup events
        // do not.
        DequeueEvent();

        // Set last so Update begins animating only after all display fields above are ready.
        Initialized = true;

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Toggles the Button components' enabled flag; NextButton is null-checked since it may be left
    /// unassigned.
    /// </summary>
    private void DisableAllBtn()
    {
        HomeButton.enabled = false;
        RetryButton.enabled = false;
        if (NextButton != null) NextButton.enabled = false;
    }

    private void EnableAllBtn()
    {
        HomeButton.enabled = true;
        RetryButton.enabled = true;
        if (NextButton != null) NextButton.enabled = true;
    }

    public override async UniTask<UniRx.Unit> ActivateLogic()
    {
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Runs the next queued step and does nothing on an empty queue. Started tasks are fired and
    /// forgotten, so the caller is not held up by their delays.
    /// </summary>
    public async void DequeueEvent()
    {
        if (eventQueue.Count == 0) return;

        var e = eventQueue.Dequeue();

        switch (e)
        {
            case eventType.PreDelay: PreDelay().Forget(); break;
            case eventType.FloorClear: ShowFloorClear().Forget(); break;
            case eventType.UnitUnlocked: ShowUnitUnlocked().Forget(); break;
            // PostLogic is the last step; it unlocks the buttons and queues nothing further.
            case eventType.PostLogic: EnableAllBtn(); break;
        }
    }

    private void Update()
    {
        if (!Initialized)
            return;

        // Level-up phase: fills toward 1, rounding each step to four decimals (1.8 × 0.0167 s ≈
        // 0.0301). It returns early, so the final phase never runs in the same frame.
        if (_levelUpQueue > 0)
        {
            var value = (float)System.Math.Round((AdjustedProgressBarSpeed) * Time.deltaTime, 4, System.MidpointRounding.AwayFromZero);
            DispExpPercent += value;

            // if ExpBar is overflowed, set DisplayLevel up
            if (DispExpPercent >= 1)
            {
                // The bar resets to exactly 0 and drops any overshoot past 1, so each new level
                // starts empty.
                DispExpPercent = 0;
                _levelUpQueue--;
                DispLevel += 1;
                LevelUpTextAnim();

                // play level up SE
                SEManager.Instance.Play(SEManager.RegularSE.OK2);
            }

            UpdateExpDisplay(DispExpPercent, DispLevel);

            return;
        }

        // Final phase: steps are rounded to three decimals, and the last step is clamped so the
        // bar stops exactly on ExpPercentAfter.
        if (DispExpPercent < LayerParam.ExpPercentAfter)
        {
            var value = (float)System.Math.Round((AdjustedProgressBarSpeed) * Time.deltaTime, 3, System.MidpointRounding.AwayFromZero);
            DispExpPercent += value;

            // ゲージ量を最終的な値に固定する
            if (DispExpPercent > LayerParam.ExpPercentAfter)
                DispExpPercent = LayerParam.ExpPercentAfter;
            
            UpdateExpDisplay(DispExpPercent, DispLevel);
        }
    }

    private void LevelUpTextAnim()
    {
        if (!LevelUp.gameObject.activeSelf)
            LevelUp.gameObject.SetActive(true);

        // overshoot 
        sequence.Goto(0, true);
        // Together with the rewind above, the old tween returns to its start and dies first. The
        // localPosition read for the new jump is then the resting position, so quick level-ups do
        // not drift the label.
        sequence.Kill();
        // Jump of 25 units over 0.5 s, joined with a scale pulse to 1.4 and back to 1 over 0.4 s.
        sequence = DOTween.Sequence()
            .Append(
                LevelUp.rectTransform
                .DOLocalJump(LevelUp.rectTransform.localPosition, 25f, 1, 0.5f)
            )
            .Join(DOTween.Sequence()
            .Append(LevelUp.rectTransform.DOScale(1.4f, 0.2f))
            .Append(LevelUp.rectTransform.DOScale(1f, 0.2f)));

        // From the first level-up on, the level number takes the label's colour.
        Level.color = LevelUp.color;
    }

    private void TrophyAnim()
    {
        // overshoot
        trophySequence.Goto(0, true);
        trophySequence.Kill();
        // Same rewind-and-kill pattern; a bouncing 150-unit jump over 1.2 s while scaling to 1.4,
        // then to 0.7, where it stays.
        trophySequence = DOTween.Sequence()
            .Append(TrophyIcon.rectTransform.DOLocalJump(TrophyIcon.rectTransform.localPosition, 150f, 1, 1.2f).SetEase(Ease.OutBounce))
            .Join(DOTween.Sequence()
            .Append(TrophyIcon.rectTransform.DOScale(1.4f, 0.5f))
            .Append(TrophyIcon.rectTransform.DOScale(0.7f, 0.5f)));
    }

    /// <summary>
    /// Single place that writes both the level text and the bar value, used at init and on each
    /// animating frame.
    /// </summary>
    private void UpdateExpDisplay(float dispExpPercent, int dispLevel)
    {
        Level.text = $"{dispLevel}";
        ExpBar.Value = dispExpPercent;
    }

    private async UniTask<UniRx.Unit> PreDelay()
    {
        // Waits 1.6 s before the first popup, then advances the queue itself.
        await UniTask.Delay(1600);
        DequeueEvent();
        return UniRx.Unit.Default;
    }

    private async UniTask<UniRx.Unit> ShowFloorClear()
    {
        await UniTask.Delay(300);

        GameObject prefab;

        // Tour floors use their own clear layer; Challenge and any other type, Story included, get
        // the default prefab.
        switch (LayerParam.MstFloorEntity.FloorType)
        {
            case Enums.FloorType.Tour:
                prefab = ULTourFloorClearPrefab;
                break;
            case Enums.FloorType.Challenge:
            default:
                prefab = ULFloorClearPrefab;
                break;

        }

        // Passes this layer as UlStageClear. This method does not call DequeueEvent, so the queue
        // stays at this step until something else does.
        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(prefab, new ULFloorClear.Param
        {
            MstFloorEntity = LayerParam.MstFloorEntity,
            UnitGotNow = LayerParam.UnitGotNow,
            UnitLBWasMax = LayerParam.UnitLBWasMax,
            SupportCardGotNow = LayerParam.SupportCardGotNow,
            SuppLBWasMax = LayerParam.SuppLBWasMax,
            UlStageClear = this
        }
        ).Forget();

        return UniRx.Unit.Default;
    }

    private async UniTask<UniRx.Unit> ShowUnitUnlocked()
    {
        await UniTask.Delay(300);

        // The unlock list is fetched again for the layer, with the same hand-off of this instance
        // as in ShowFloorClear.
        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(ULUnitUnlockedPrefab, new ULUnitUnlocked.Param
        {
            MstUnitEntities = Unit.UnitModel.GetUnlockUnits(LayerParam.MstStageEntity.Id),
            UlStageClear = this
        }).Forget();

        return UniRx.Unit.Default;
    }

    public override async UniTask<UniRx.Unit> DeactivateLogic()
    {
        return UniRx.Unit.Default;
    }

    private void Retry()
    {
        // Reloads the Battle scene for the same floor and stage.
        SceneLoadManager.Instance.LoadScene(Scenes.Name.Battle
        , new BattleSceneParameter(
            Scenes.Name.Battle,
            LayerParam.MstFloorEntity.Id,
            LayerParam.MstStageEntity.Id
        )
        , loadingScreenName: SceneLoadManager.LoadingScreenName.Simple
        , fadeOutPattern: FadeManager.FadePattern.Normal
        , fadeInPattern: FadeManager.FadePattern.Left
        ).Forget();
    }
    private void GoToHome()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        SceneLoadManager.Instance.LoadScene(Scenes.Name.Home
        , loadingScreenName: SceneLoadManager.LoadingScreenName.Simple
        , fadeOutPattern: FadeManager.FadePattern.Normal
        , fadeInPattern: FadeManager.FadePattern.Normal).Forget();
    }
    private void GoToEndroll()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        SceneLoadManager.Instance.LoadScene(Scenes.Name.Staffroll
        , loadingScreenName: SceneLoadManager.LoadingScreenName.Simple
        , fadeOutPattern: FadeManager.FadePattern.Normal
        , fadeInPattern: FadeManager.FadePattern.Normal).Forget();
    }
    private void Next()
    {
        // The next stage is looked up again at click time; a null result makes the click do
        // nothing.
        var nextStage = StageModel.GetNextStage(LayerParam.MstStageEntity);
        if (nextStage == null) return;

        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        SceneLoadManager.Instance.LoadScene(Scenes.Name.Battle
        , new BattleSceneParameter(
            Scenes.Name.Battle,
            LayerParam.MstFloorEntity.Id,
            nextStage.Id
        )
        , loadingScreenName: SceneLoadManager.LoadingScreenName.Simple
        , fadeOutPattern: FadeManager.FadePattern.Normal
        , fadeInPattern: FadeManager.FadePattern.Left
        ).Forget();
    }

    private void RetryFromFirstStage()
    {
        // The lowest Id in the floor is taken as its first stage; First throws if the floor has no
        // stages.
        var firstStageID = MasterDataManager.MstStage
            .GetEntitiesFromFloorId(LayerParam.MstFloorEntity.Id)
            .OrderBy(x => x.Id).First().Id;

        SceneLoadManager.Instance.LoadScene(Scenes.Name.Battle
                , new BattleSceneParameter(
                    Scenes.Name.Battle,
                    LayerParam.MstFloorEntity.Id,
                    firstStageID
                )
                , loadingScreenName: SceneLoadManager.LoadingScreenName.Simple
                , fadeOutPattern: FadeManager.FadePattern.Normal
                , fadeInPattern: FadeManager.FadePattern.Left
                ).Forget();
    }
}
