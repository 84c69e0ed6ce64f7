/*
 * Drives the home screen: startup reads the save and master data, fills the header (name, level,
 * experience bar, coins, tickets, promotion points, mail and trophy badges), shows menu buttons
 * whose unlocking stages are cleared, then either starts a queued tutorial or wires the buttons
 * itself. Button handlers play a tap sound and push a UI layer prefab through UiLayerManager.
 * PlayGachaMovie hides the UI and starts a Spine animation, during which Update fires timed sound
 * cues and an effect. EndGachaMovie, reached by animation completion or the skip button, restores
 * the UI and opens the result layer. GoToBattle and GoToEvent hand off to other scenes.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unit = GameModels.Unit;

public class HomeSceneManager : SingletonMonoBehaviour<HomeSceneManager>
{
    [SerializeField] public TextMeshProUGUI PlayerLevelText;
    [SerializeField] public TextMeshProUGUI PlayerNameText;
    [SerializeField] public ProgressBarPro ExpBar;
    [SerializeField] public TextMeshProUGUI HoloCoinText;

    [SerializeField] public TextMeshProUGUI ScoutTicketText;

    [SerializeField] public Button MailBoxButton;
    [SerializeField] public GameObject NewMailIcon;

    [SerializeField] public Button TrophyButton;
    [SerializeField] public GameObject NewTrophyIcon;

    [SerializeField] public Button DictButton;
    [SerializeField] public Button ConfigButton;

    [SerializeField] public Button GiftCodeButton;

    [SerializeField] public Button ParadeButton;
    [SerializeField] public Button PartyEditButton;
    [SerializeField] public Button UnitListButton;
    [SerializeField] public Button ScoutButton;
    [SerializeField] public Button GameButton;
    [SerializeField] public Button PromButton;

    [SerializeField] public Button QuitGameButton;

    [SerializeField] public GameObject ULTrophyPrefab;
    [SerializeField] public GameObject ULPartyEditPrefab;
    [SerializeField] public GameObject ULFloorSelectPrefab;
    [SerializeField] public GameObject ULTalentListPrefab;
    [SerializeField] public GameObject ULScoutGachaPrefab;
    [SerializeField] public GameObject ULGameListPrefab;
    [SerializeField] public GameObject ULPromotionPrefab;
    [SerializeField] public GameObject ULZukanUnitPrefab;
    [SerializeField] public GameObject ULConfigPrefab;
    [SerializeField] public GameObject ULInputGiftCodePrefab;
    [SerializeField] public GameObject ULMailBoxPrefab;
    [SerializeField] public GameObject UL_GachaResultPrefab;
    [SerializeField] public GameObject UL_QuitGameConfirmPrefab;

    [SerializeField] public GameObject PRPointCircle;
    [SerializeField] public TextMeshProUGUI PRPointText;

    [SerializeField] public GameObject CanvasLeftTop;
    [SerializeField] public GameObject CanvasRightTop;
    [SerializeField] public GameObject CanvasBottom;

    [SerializeField] public SkeletonGraphic GachaMovie;
    [SerializeField] public Button GachaMovieSkipBtn;
    [SerializeField] public GameObject GachaEffect;

    [SerializeField] public AudioSource AudioSource;
    [SerializeField] public Unit.AudioClass BGM;

    [SerializeField] public Unit.AudioClass SE_Paper1;
    [SerializeField] public Unit.AudioClass SE_Paper2;
    [SerializeField] public Unit.AudioClass SE_Kirari;
    [SerializeField] public Unit.AudioClass SE_Swing;
    [SerializeField] public Unit.AudioClass SE_Slap;

    private SaveDataManager _saveDataManager;
    private MasterDataManager _masterDataManager;

    private bool _isCenterNoticeActive;

    public bool IsInitialized()
    {
        return _initialized;
    }

    /// <summary>
    /// Set only at the very end of InitializeAsync; Update does nothing until then, and
    /// IsInitialized reports it to other code.
    /// </summary>
    private bool _initialized;

    #region Lifecycle

    private UsrSaveData saveData;

    /// <summary>
    /// Seconds since PlayGachaMovie started, accumulated from Time.deltaTime in Update.
    /// </summary>
    private float _gachaAnimTimer;
    private bool _gachaAnimPlaying;
    /// <summary>
    /// Cue numbers 1 to 6 already fired in the current movie; a cue runs only while its number is
    /// absent, so each fires once per movie. It is null until the first movie, and Update reads it
    /// only while _gachaAnimPlaying is true.
    /// </summary>
    private List<int> _gachaAnimPlayed;
    /// <summary>
    /// Kept so the skip button can pass the running entry to EndGachaMovie.
    /// </summary>
    private Spine.TrackEntry _gachaMovieTrackEntry;
    /// <summary>
    /// Set by PlayGachaMovie, read by Update for MaxRank and handed to the result layer by
    /// EndGachaMovie.
    /// </summary>
    private ULScoutResult.Param _gachaResultParam;

    protected override void Init()
    {
        // Init does not wait; the rest of startup runs asynchronously while frames keep updating,
        // with Update held back by _initialized.
        InitializeAsync().Forget();
    }

    private async UniTask<UniRx.Unit> InitializeAsync()
    {
        _saveDataManager = SingletonMonoBehaviour<SaveDataManager>.Instance;
        _masterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;

        // The saveData field is read by UpdateCoinAndTicketView, UpdatePlayerInfo and
        // UpdatePRPointPreview, so it must be assigned before they run below.
        saveData = _saveDataManager.GetUsrSaveData();

        AudioSource.clip = BGM.AudioClip;
        AudioSource.volume = BGM.Volume;

        // Awaited so volumes stored in the save reach the mixer before the home BGM is requested.
        await MixerManager.Instance.LoadVolToMixer(saveData);

        BgmManager.Instance.ChangeBgm(Const.BGM_ID_HOME).Forget();

        // Unity ignores clicks on pixels whose sprite alpha is below 0.3, so transparent parts of
        // these icon buttons don't catch taps; this needs the sprite textures to be readable.
        MailBoxButton.image.alphaHitTestMinimumThreshold = 0.3f;
        TrophyButton.image.alphaHitTestMinimumThreshold = 0.3f;
        DictButton.image.alphaHitTestMinimumThreshold = 0.3f;
        ConfigButton.image.alphaHitTestMinimumThreshold = 0.3f;
        GiftCodeButton.image.alphaHitTestMinimumThreshold = 0.3f;

        // The header updates run together; each finishes synchronously and returns Unit so it fits
        // WhenAll, while the random-event manager's initialization may take longer.
        await UniTask.WhenAll(
            UpdateCoinAndTicketView(),
            UpdatePlayerInfo(),
            UpdateNewMailNoticeIcon(saveData),
            UpdateNewTrophyNoticeIcon(saveData),
            HomeRandomEventManager.Instance.InitializeAsync()
        );
        UpdatePRPointPreview();
        await UniTask.Delay(300);
        // A button is shown only when its stage is cleared; for example with stage 20 cleared but
        // not 30, party edit and unit list appear and scout stays hidden.
        PartyEditButton.gameObject.SetActive(StageModel.CheckStageClearedFlag(saveData, 20));
        UnitListButton.gameObject.SetActive(StageModel.CheckStageClearedFlag(saveData, 20));
        ScoutButton.gameObject.SetActive(StageModel.CheckStageClearedFlag(saveData, 30));
        GameButton.gameObject.SetActive(StageModel.CheckStageClearedFlag(saveData, Const.STAGE_ID_UNLOCK_GAME));
        PromButton.gameObject.SetActive(StageModel.CheckStageClearedFlag(saveData, Const.STAGE_ID_UNLOCK_PROMOTION));

        var scoutGachas = Unit.ScoutModel.GetEnableGachaList();
        // Even when visible, the scout button's Button component is disabled if no gacha is
        // enabled, so it shows but does not respond to clicks.
        if (scoutGachas == null || scoutGachas.Count == 0)
        {
            ScoutButton.enabled = false;
        }

        // Registered here rather than in InitialEnablePlayerInput, so the skip button works
        // whether or not a tutorial is running.
        GachaMovieSkipBtn.onClick.AddListener(() =>
        {
            EndGachaMovie(_gachaMovieTrackEntry);
        });

        var tutorial = TutorialModel.GetHomeTutorialFromPlayQueue(saveData);
        // With a queued tutorial the menu buttons get no handlers here; InitialEnablePlayerInput
        // is public so they can be wired later.
        if (tutorial != Enums.Tutorial.None)
        {
            HomeTutorial.Instance.PlayTutorial(tutorial).Forget();
        }
        else
        {
            InitialEnablePlayerInput();
        }
        // Opening the scene and setting _initialized come only after the tutorial or input branch
        // has been started.
        SceneLoadManager.Instance.OpenScene();
        _initialized = true;
        return UniRx.Unit.Default;
    }

    public void InitialEnablePlayerInput()
    {
        // Clearing first keeps repeated calls from stacking handlers on these buttons, so one tap
        // opens one layer, not several.
        ParadeButton.onClick.RemoveAllListeners();
        PartyEditButton.onClick.RemoveAllListeners();
        UnitListButton.onClick.RemoveAllListeners();
        ScoutButton.onClick.RemoveAllListeners();
        GameButton.onClick.RemoveAllListeners();
        PromButton.onClick.RemoveAllListeners();
        MailBoxButton.onClick.RemoveAllListeners();
        TrophyButton.onClick.RemoveAllListeners();
        DictButton.onClick.RemoveAllListeners();
        ConfigButton.onClick.RemoveAllListeners();
        QuitGameButton.onClick.RemoveAllListeners();

        ParadeButton.onClick.AddListener(OpenFloorSelectLayer);
        PartyEditButton.onClick.AddListener(OpenPartyControlLayer);
        UnitListButton.onClick.AddListener(OpenTalentListLayer);
        ScoutButton.onClick.AddListener(OpenScoutGachaLayer);
        GameButton.onClick.AddListener(OpenGameLayer);
        PromButton.onClick.AddListener(OpenPromLayer);
        MailBoxButton.onClick.AddListener(OpenMailBoxLayer);
        TrophyButton.onClick.AddListener(OpenTrophyListLayer);
        DictButton.onClick.AddListener(OpenZukanLayer);
        ConfigButton.onClick.AddListener(OpenConfigLayer);
        GiftCodeButton.onClick.AddListener(OpenInputGiftCodeLayer);
        QuitGameButton.onClick.AddListener(OpenQuitGameConfirm);
    }

    private void Update()
    {
        if (!_initialized)
        {
            return;
        }

        // Cues are timed against the movie: first paper sound past 0.1 s, second past 1.7 s,
        // sparkle past 3.8 s, slap and swing together in the first frame past 4.3 s.
        if (_gachaAnimPlaying)
        {
            _gachaAnimTimer += Time.deltaTime;
            if (!_gachaAnimPlayed.Contains(1) && _gachaAnimTimer > 0.1f)
            {
                SEManager.Instance.Play(SE_Paper1.AudioClip, SE_Paper1.Volume);
                _gachaAnimPlayed.Add(1);
            }

            if (!_gachaAnimPlayed.Contains(2) && _gachaAnimTimer > 1.7f)
            {
                SEManager.Instance.Play(SE_Paper2.AudioClip, SE_Paper2.Volume);
                _gachaAnimPlayed.Add(2);
            }

            if (!_gachaAnimPlayed.Contains(3) && _gachaAnimTimer > 3.8f)
            {
                SEManager.Instance.Play(SE_Kirari.AudioClip, SE_Kirari.Volume);
                _gachaAnimPlayed.Add(3);
            }

            if (!_gachaAnimPlayed.Contains(4) && _gachaAnimTimer > 4.3f)
            {
                SEManager.Instance.Play(SE_Slap.AudioClip, SE_Slap.Volume);
                _gachaAnimPlayed.Add(4);
            }

            if (!_gachaAnimPlayed.Contains(5) && _gachaAnimTimer > 4.3f)
            {
                SEManager.Instance.Play(SE_Swing.AudioClip, SE_Swing.Volume);
                _gachaAnimPlayed.Add(5);
            }

            // The effect appears past 4.4 s only when the best result rank is 3 or more; with
            // MaxRank 2 cue 6 never fires and GachaEffect stays hidden.
            if (_gachaResultParam.MaxRank >= 3 && !_gachaAnimPlayed.Contains(6) && _gachaAnimTimer > 4.4f)
            {
                GachaEffect.SetActive(true);
                _gachaAnimPlayed.Add(6);
            }
        }
    }

    #endregion

    #region Event機能

    /// <summary>
    /// Each Open handler plays the tap sound, then starts AddLayer without awaiting it; game list,
    /// floor select, party edit, talent list and promotion pass false as the fifth argument where
    /// the others pass true.
    /// </summary>
    private void OpenGameLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        uiManager.AddLayer(ULGameListPrefab, null, true, true, false, true).Forget();
    }

    public void OpenFloorSelectLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        // The floor selector is opened in story mode.
        uiManager.AddLayer(ULFloorSelectPrefab, new ULFloorSelect.Param() { FloorType = Enums.FloorType.Story }, true, true, false, true).Forget();
    }

    public void OpenPartyControlLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        uiManager.AddLayer(ULPartyEditPrefab, null, true, true, false, true).Forget();
    }

    private void OpenTalentListLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        uiManager.AddLayer(ULTalentListPrefab, null, true, true, false, true).Forget();
    }

    public void OpenScoutGachaLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        uiManager.AddLayer(ULScoutGachaPrefab, null, true, true, true, true).Forget();
    }

    public void OpenPromLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        uiManager.AddLayer(ULPromotionPrefab, null, true, true, false, true).Forget();
    }

    private void OpenMailBoxLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        uiManager.AddLayer(ULMailBoxPrefab, null, true, true, true, true).Forget();
    }

    private void OpenTrophyListLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        uiManager.AddLayer(ULTrophyPrefab, null, true, true, true, true).Forget();
    }

    private void OpenZukanLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        uiManager.AddLayer(ULZukanUnitPrefab, null, true, true, true, true).Forget();
    }

    public void OpenQuitGameConfirm()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        uiManager.AddLayer(UL_QuitGameConfirmPrefab, null, true, true, true, true).Forget();
    }

    private void OpenConfigLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        uiManager.AddLayer(ULConfigPrefab, null, true, true, true, true).Forget();
    }

    private void OpenInputGiftCodeLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        var uiManager = UiLayerManager.Instance;
        uiManager.AddLayer(ULInputGiftCodePrefab, null, true, true, true, true).Forget();
    }

    #endregion

    /// <summary>
    /// Reads the save passed in, not the saveData field, which this parameter shadows.
    /// </summary>
    public async UniTask<UniRx.Unit> UpdateNewMailNoticeIcon(UsrSaveData saveData)
    {
        // The badge turns on as soon as one active mail id is missing from OpenedEmails; for
        // example active ids 1 and 2 with opened [1] show it, and no active mails hides it.
        var mails = SingletonMonoBehaviour<MasterDataManager>.Instance.MstMail.GetActiveMails();
        var isNotOpenedEvent = false;
        foreach (var mail in mails)
        {
            if (!saveData.OpenedEmails.Any(id => id == mail.Id))
            {
                isNotOpenedEvent = true;
                break;
            }
        }

        NewMailIcon.SetActive(isNotOpenedEvent);

        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> UpdateNewTrophyNoticeIcon(UsrSaveData savedata)
    {
        // Mirrors the save's new-trophy-bonus flag directly.
        NewTrophyIcon.SetActive(savedata.HaveNewTrophyBonus);

        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> UpdateCoinAndTicketView()
    {
        // Reads the saveData field, so it reflects the save fetched in InitializeAsync; counts are
        // formatted with Utility.IntWithComma.
        HoloCoinText.text = Utility.IntWithComma(saveData.Coin);
        ScoutTicketText.text = Utility.IntWithComma(saveData.ScoutTicket);
        return UniRx.Unit.Default;
    }

    public void UpdatePRPointPreview()
    {
        // The circle shows only for a positive point count, while the text is refreshed in every
        // case, including 0.
        PRPointCircle.SetActive(saveData.PromPoint > 0);
        PRPointText.text = saveData.PromPoint.ToString();
    }

    public async UniTask<UniRx.Unit> UpdatePlayerInfo()
    {
        // The master row for the current level supplies the experience needed at that level.
        var mstExp = _masterDataManager.MstExp.GetEntityFromLevel(saveData.PlayerLevel);
        PlayerNameText.text = saveData.PlayerName;
        PlayerLevelText.text = "" + saveData.PlayerLevel;
        // The cast avoids integer division: Exp 150 against a row needing 600 gives 0.25, where
        // integer division would give 0.
        ExpBar.Value = (float)saveData.Exp / mstExp.Exp;
        return UniRx.Unit.Default;
    }

    #region 攻略画面

    /**
     * 戦闘画面を開く
     */
    public async UniTask<UniRx.Unit> GoToBattle(int floorId, int stageId, bool withTutorial = false)
    {
        // Loading is started but not awaited, so the method returns at once; Home is passed as the
        // scene to come back to, and the fade-out uses the Left pattern.
        SceneLoadManager.Instance.LoadScene(Scenes.Name.Battle,
            new BattleSceneParameter(Scenes.Name.Home, floorId, stageId, withTutorial)
            , loadingScreenName: SceneLoadManager.LoadingScreenName.None
            , fadeInPattern: FadeManager.FadePattern.Normal
            , fadeOutPattern: FadeManager.FadePattern.Left
        ).Forget();
        return UniRx.Unit.Default;
    }

    /**
     * Eventシーン（バトル＆シナリオ）を開く
     */
    public async UniTask<UniRx.Unit> GoToEvent(int floorId, int stageId, int stageLevel, int scenarioSceneId,
        bool skipScenario, bool withTutorial)
    {
        // Same hand-off as GoToBattle but to the battle-scenario scene, adding stage level,
        // scenario scene and skip flag, with a Normal fade-out.
        SceneLoadManager.Instance.LoadScene(Scenes.Name.BattleScenario,
            new ScenarioSceneParameter(Scenes.Name.Home, floorId, stageId, stageLevel, scenarioSceneId, skipScenario,
                withTutorial)
            , loadingScreenName: SceneLoadManager.LoadingScreenName.None
            , fadeInPattern: FadeManager.FadePattern.Normal
            , fadeOutPattern: FadeManager.FadePattern.Normal
        ).Forget();
        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> PlayGachaMovie(ULScoutResult.Param resultParam)
    {
        // Stored first so Update can read MaxRank from the first frame the movie plays.
        _gachaResultParam = resultParam;
        // The UI layers and the three header canvases are hidden while the movie plays;
        // EndGachaMovie brings all of them back.
        UiLayerManager.Instance.HideAllLayer();
        CanvasLeftTop.SetActive(false);
        CanvasRightTop.SetActive(false);
        CanvasBottom.SetActive(false);
        GachaMovie.gameObject.SetActive(true);
        // Resetting to the setup pose clears any pose left from a previous run before the one-shot
        // animation on track 0 starts.
        GachaMovie.Skeleton.SetToSetupPose();
        _gachaMovieTrackEntry = GachaMovie.AnimationState.SetAnimation(0, "animation", false);
        // Completion of the animation calls EndGachaMovie, the same method the skip button uses.
        _gachaMovieTrackEntry.Complete += EndGachaMovie;
        _gachaAnimPlaying = true;
        // Timer and cue list are reset so every cue in Update fires again for this movie.
        _gachaAnimTimer = 0f;
        _gachaAnimPlayed = new List<int>();

        // AudioSource holds the clip assigned from BGM in InitializeAsync; stopping first makes it
        // restart from the beginning while BgmManager's music is faded.
        AudioSource.Stop();

        AudioSource.Play();
        BgmManager.Instance.Fade(0.2f, 0f).Forget();

        // The skip button appears only after 500 ms.
        await UniTask.Delay(500);

        GachaMovieSkipBtn.gameObject.SetActive(true);

        return UniRx.Unit.Default;
    }

    public void EndGachaMovie(Spine.TrackEntry trackEntry)
    {
        // Undoes PlayGachaMovie step by step; the trackEntry argument is not read, so both the
        // Complete event and the skip button can call it.
        UiLayerManager.Instance.WakeFromHide();
        CanvasLeftTop.SetActive(true);
        CanvasRightTop.SetActive(true);
        CanvasBottom.SetActive(true);
        GachaMovie.AnimationState.ClearTrack(0);
        GachaMovie.gameObject.SetActive(false);
        GachaMovieSkipBtn.gameObject.SetActive(false);
        // Clearing _gachaAnimPlaying stops Update's cue checks; the timer and list are reset too.
        _gachaAnimPlaying = false;
        _gachaAnimTimer = 0f;
        _gachaAnimPlayed = new List<int>();

        AudioSource.Stop();
        BgmManager.Instance.Fade(0.5f, 1f).Forget();

        // The result layer receives the param stored by PlayGachaMovie.
        UiLayerManager.Instance.AddLayer(UL_GachaResultPrefab, _gachaResultParam, false, false, true, true).Forget();
    }

    #endregion
}
