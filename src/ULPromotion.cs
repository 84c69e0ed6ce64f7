/*
 * A Unity UI layer that runs a promotion turn. InitializePostLogic seeds UnityEngine.Random from
 * the saved seed, builds tweet nodes with randomized like and repost counts, and builds the
 * strategy and process choice lists from master data. ActivateLogic reloads the view from
 * saveData: coins, followers, the room upgrade box and each desk's unit score, totalled per
 * process. The player toggles one strategy and one process. StartPromotion then rolls unit growth,
 * scores how well the choices match the tweets, splits the result into four phases with possible
 * random events, writes it to the save, plays two animations and opens a result layer.
 * InitializePostLogic must run before every other member, because it sets saveData, the managers
 * and the node dictionaries they all read.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using Sirenix.Utilities;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Linq;
using Unit = GameModels.Unit;

#pragma warning disable 1998
// ReSharper disable PossibleNullReferenceException
// ReSharper disable Unity.NoNullPropagation
// ReSharper disable RedundantCheckBeforeAssignment

public class ULPromotion : UiLayerWithSlide
{
    [SerializeField] private TMPro.TextMeshProUGUI CoinText;
    [SerializeField] private TMPro.TextMeshProUGUI FollowersText;
    [SerializeField] private TMPro.TextMeshProUGUI TargetFollowersText;
    [SerializeField] private TMPro.TextMeshProUGUI TotalCoinText;
    [SerializeField] private TMPro.TextMeshProUGUI NextCointTargetText;
    [SerializeField] private TMPro.TextMeshProUGUI TotalProduceScoreText;
    [SerializeField] private TMPro.TextMeshProUGUI TotalMovieScoreText;
    [SerializeField] private TMPro.TextMeshProUGUI TotalSoundScoreText;
    [SerializeField] private TMPro.TextMeshProUGUI TotalThumbnailScoreText;
    [SerializeField] private TMPro.TextMeshProUGUI TotalSummaryScoreText;

    /// <summary>
    /// One entry per desk slot, and the list index is the party slot. Only the first
    /// CurrentRoomLevelEntity.DeskNum entries are set up as open desks; the rest are shown
    /// inactive.
    /// </summary>
    [SerializeField] private List<UiPromUnit> UiPromUnitList;

    [SerializeField] private GameObject GradeUpBox;
    [SerializeField] private GameObject CondMaskBox;
    [SerializeField] private TMPro.TextMeshProUGUI CondStageNameText;
    [SerializeField] private TMPro.TextMeshProUGUI UpgradeCoinCostText;
    [SerializeField] private Button GradeUpButtonButton;
    [SerializeField] private TMPro.TextMeshProUGUI GradeUpButtonButtonText;
    [SerializeField] private UiNodeList UiHolotterListComponent;
    [SerializeField] private UiNodeList UiStrategyListComponent;
    [SerializeField] private UiNodeList UiProcessListComponent;
    [SerializeField] private Button CloseButton;
    [SerializeField] private TMPro.TextMeshProUGUI PRPointText;
    [SerializeField] private Button StartPromButton;
    [SerializeField] private TMPro.TextMeshProUGUI StartPromButtonText;
    /// <summary>
    /// EnabledButtonImage is used only by the start button. DisabledButtonImage greys out both the
    /// start button and the grade-up button.
    /// </summary>
    [SerializeField] private UnityEngine.Sprite EnabledButtonImage;
    [SerializeField] private UnityEngine.Sprite DisabledButtonImage;
    [SerializeField] private Image BlackMaskObj;

    [SerializeField] private AudioClip GradeUpSE;

    [SerializeField] private GameObject UL_PromUnitSelectPrefab;

    /// <summary>
    /// Both animation panels are hidden on every activation and play in sequence inside
    /// StartPromotion.
    /// </summary>
    [SerializeField] private PromScoreCalc PromScoreCalc;
    [SerializeField] private PromMyTweetMonitor PromMyTweetMonitor;
    [SerializeField] private GameObject ULPromResultPrefab;

    /// <summary>
    /// Keyed by direction id. Every lookup checks ContainsKey first, so an id with no sprite gives
    /// a null icon rather than an exception.
    /// </summary>
    [SerializeField] private Dictionary<int, Sprite> PromProcessImages;

    [SerializeField] private GameObject Tuto_Analytics;
    [SerializeField] private GameObject Tuto_Score;
    [SerializeField] private GameObject Tuto_Hensei;
    [SerializeField] private GameObject Tuto_GradeUp;
    [SerializeField] private GameObject Tuto_Sns;
    [SerializeField] private GameObject Tuto_Direction;
    [SerializeField] private GameObject Tuto_PromPoint;

    /// <summary>
    /// Keyed by tweet entity Id. Dictionary.Add throws on a duplicate key, so the tweet list must
    /// not repeat an Id. StartPromotion reads NodeInfo back from these nodes.
    /// </summary>
    private Dictionary<int, UiPromHolotterNode> HolotterNodeList = new Dictionary<int, UiPromHolotterNode>();
    private Dictionary<int, UiPromStrategyNode> StrategyNodeList = new Dictionary<int, UiPromStrategyNode>();
    private Dictionary<int, UiPromProcessNode> ProcessNodeList = new Dictionary<int, UiPromProcessNode>();
    /// <summary>
    /// A value of 0 means nothing is selected. Positive values are direction entity ids taken from
    /// the node dictionaries.
    /// </summary>
    private int SelectedStrategyId;
    private int SelectedProcessId;

    /// <summary>
    /// Current is loaded from saveData.PromRoomLevel and Next from that level plus one. A null Next
    /// means there is no higher level to buy.
    /// </summary>
    private MstPromRoomLevelEntity CurrentRoomLevelEntity;
    private MstPromRoomLevelEntity NextRoomLevelEntity;
    /// <summary>
    /// Per-process score totals. They are reset to a base of 5 on each activation before the unit
    /// scores are added.
    /// </summary>
    private int ProduceScore;
    private int MovieScore;
    private int SoundScore;
    private int ThumbnailScore;

    /// <summary>
    /// Holds the grade-up button's original sprite and text colour, so the enabled look can be
    /// restored after DisabledButtonImage or a faded alpha was applied.
    /// </summary>
    private UnityEngine.Sprite _gradeUpBtnImgEnabled;
    private UnityEngine.Color _gradeUpBtnTextColor;
    public int LayerNum { get; private set; }
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;

    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        if (BlackMaskObj != null)
        {
            BlackMaskObj.gameObject.SetActive(false);
        }

        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        // Listeners are added here rather than in ActivateLogic, so activating the layer again
        // does not stack duplicate handlers.
        CloseButton.onClick.AddListener(() => CloseLayer());
        StartPromButton.onClick.AddListener(() => StartPromotion().Forget());
        _gradeUpBtnImgEnabled = GradeUpButtonButton.image.sprite;
        _gradeUpBtnTextColor = GradeUpButtonButtonText.color;

        // After this call, UnityEngine.Random calls in this method and in StartPromotion draw from
        // a sequence fixed by saveData.PromRandSeed.
        UnityEngine.Random.InitState(saveData.PromRandSeed);

        UiHolotterListComponent.Initialize();
        HolotterNodeList = new Dictionary<int, UiPromHolotterNode>();
        // The season is derived from the total week number, and the season chooses which random
        // tweet list is drawn.
        var tweetList = Unit.PromotionModel.GetRandomTweetList(Utility.GetSeasonByTotalWeek(saveData.WeekNum));
        var tweetListPickUp = new MstPromTweetEntity();

        foreach (var mstTweetEntity in tweetList)
        {
            // A random name entity supplies the fallback. The tweet's own Name wins when it is not
            // blank, and its own IconUnitId wins when it is above 0.
            var nameEntity = Unit.PromotionModel.GetRandomTweetName();
            var name = nameEntity.Name;
            if (mstTweetEntity.Name.IsNullOrWhitespace() == false)
            {
                name = mstTweetEntity.Name;
            }

            var imageId = nameEntity.IconUnitId;
            if (mstTweetEntity.IconUnitId > 0)
            {
                imageId = mstTweetEntity.IconUnitId;
            }

            // The icon is loaded asynchronously from Resources by unit id. The loop awaits each
            // load, so the nodes are created one at a time in tweet order.
            var icon = (Sprite)await Resources.LoadAsync<Sprite>(Const.RESOURCE_UI_UNITICON_DIR + "UnitIcon_" + imageId);

            // .:．・:・：.．・.:．・:・：.． サブバズ ：．・：・.：．・：．・：．・ 

            var baseBuzz = UnityEngine.Random.Range(mstTweetEntity.BuzzBaseMin, mstTweetEntity.BuzzBaseMax + 1);
            // The integer Range excludes its max, which is why BuzzBaseMax is given +1 to make it
            // inclusive. Example: baseBuzz 10 gives a mean of 1024, and buzzNum falls in 819.2 to
            // 1228.8.
            var adjustedMean = UnityEngine.Mathf.Pow(2f, baseBuzz);
            var buzzNum = UnityEngine.Random.Range(adjustedMean * 0.8f, adjustedMean * 1.2f);

            // Likes scale with Popularity. Example: Popularity 1.5 with buzzNum 819.2 gives
            // ceil(1228.8) = 1229 likes, and reposts are 18 to 22 percent of that, so about 222 to
            // 271.
            var goodNum = UnityEngine.Mathf.CeilToInt(mstTweetEntity.Popularity * buzzNum);
            var randPercentageRateA = UnityEngine.Random.Range(0.18f, 0.22f);
            var repostNum = UnityEngine.Mathf.CeilToInt(goodNum * randPercentageRateA);

            // A tweet counts as trending at 10000 likes or more.
            var isTrend = goodNum >= 10000;

            // .:．・:・：.．・.:．・:・：.． 需要値集計 ：．・：・.：．・：．・：．・ 

            tweetListPickUp.Simple += mstTweetEntity.Simple;
            tweetListPickUp.Accurate += mstTweetEntity.Accurate;
            tweetListPickUp.Cute += mstTweetEntity.Cute;
            tweetListPickUp.Cool += mstTweetEntity.Cool;
            tweetListPickUp.Locale += mstTweetEntity.Locale;
            tweetListPickUp.Season += mstTweetEntity.Season;
            tweetListPickUp.Plan += mstTweetEntity.Plan;
            tweetListPickUp.Movie += mstTweetEntity.Movie;
            tweetListPickUp.Sound += mstTweetEntity.Sound;
            tweetListPickUp.Thumbnail += mstTweetEntity.Thumbnail;

            // .:．・:・：.．・.:．・:・：.． ホロッター ：．・：・.：．・：．・：．・         

            var uiHolotterNode = (UiPromHolotterNode)UiHolotterListComponent.AddAndGetNode();
            var nodeParam = new UiPromHolotterNode.Params();
            nodeParam.MstPromTweetEntity = mstTweetEntity;
            nodeParam.Name = name;
            nodeParam.GoodNum = goodNum;
            nodeParam.RepostNum = repostNum;
            nodeParam.IsTrend = isTrend;
            nodeParam.IconImage = icon;
            await uiHolotterNode.Initialize(nodeParam);
            HolotterNodeList.Add(mstTweetEntity.Id, uiHolotterNode);             
        }

        UiStrategyListComponent.Initialize();
        StrategyNodeList = new Dictionary<int, UiPromStrategyNode>();
        // Listeners are cleared before one is added, so a node's button carries exactly one
        // handler. The lambda captures the foreach variable, which is a fresh variable on each
        // iteration, so each button selects its own id.
        var mstDirectionList = MasterDataManager.MstPromDirection.GetByType(Enums.PromDirectionType.Strategy);
        foreach (var mstDirectionEntity in mstDirectionList)
        {
            var uiDirectionNode = (UiPromStrategyNode)UiStrategyListComponent.AddAndGetNode();
            var nodeParam = new UiPromStrategyNode.Params();
            nodeParam.MstPromDirectionEntity = mstDirectionEntity;
            await uiDirectionNode.Initialize(nodeParam);
            uiDirectionNode.Button.onClick.RemoveAllListeners();
            uiDirectionNode.Button.onClick.AddListener(()=> SelectStrategy(mstDirectionEntity.Id).Forget());
            StrategyNodeList.Add(mstDirectionEntity.Id, uiDirectionNode);
        }

        UiProcessListComponent.Initialize();
        ProcessNodeList = new Dictionary<int, UiPromProcessNode>();
        var mstFocusProcessList = MasterDataManager.MstPromDirection.GetByType(Enums.PromDirectionType.Process);
        foreach (var mstFocusProcessEntity in mstFocusProcessList)
        {
            var uiDirectionNode = (UiPromProcessNode)UiProcessListComponent.AddAndGetNode();
            var nodeParam = new UiPromProcessNode.Params();
            nodeParam.MstPromDirectionEntity = mstFocusProcessEntity;
            // The process icon comes from PromProcessImages by direction id, or null when no
            // sprite is mapped.
            nodeParam.IconImage = PromProcessImages.ContainsKey(mstFocusProcessEntity.Id) ? PromProcessImages[mstFocusProcessEntity.Id] : null;
            await uiDirectionNode.Initialize(nodeParam);
            uiDirectionNode.Button.onClick.RemoveAllListeners();
            uiDirectionNode.Button.onClick.AddListener(()=> SelectProcess(mstFocusProcessEntity.Id).Forget());
            ProcessNodeList.Add(mstFocusProcessEntity.Id, uiDirectionNode);
        }

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Rebuilds every number on the screen from saveData. Upgrade calls it again after the room
    /// level changes.
    /// </summary>
    public override async UniTask<UniRx.Unit> ActivateLogic()
    {
        CloseButton.enabled = true;

        PromScoreCalc.gameObject.SetActive(false);
        PromMyTweetMonitor.gameObject.SetActive(false);

        DisableTutorialObjects();

        // HomeSceneManager refreshes its own coin and ticket view without being awaited.
        CoinText.text = Utility.IntWithComma(saveData.Coin);
        SingletonMonoBehaviour<HomeSceneManager>.Instance.UpdateCoinAndTicketView().Forget();

        // Followers
        Unit.PromotionModel.CalcGainFollowerForecast(saveData.Followers);
        // The target follower count comes only from PromotionModel. This method passes it no
        // arguments.
        var targetFollowers = Unit.PromotionModel.CalcTargetFollowers();

        // Followerの表示
        FollowersText.text = Utility.IntWithComma(saveData.Followers);
        TargetFollowersText.text = Utility.IntWithComma(targetFollowers);
        TotalCoinText.text = Utility.IntWithComma(saveData.PromTotalCoin);

        // 次の広報能課アプグレ必要費の表示
        NextCointTargetText.text = "+" + Utility.IntWithComma(UnityEngine.Mathf.CeilToInt(Unit.PromotionModel.CalcIncome(
            Unit.PromotionModel.GetMyGoodVoteNumBase(saveData.Followers,
                Unit.PromotionModel.CalcGainFollowerBase(saveData.Followers))) * 2));

        // 広報室のグレードアップ可能かどうかの判定
        GradeUpButtonButton.onClick.RemoveAllListeners();
        GradeUpBox.SetActive(false);
        CurrentRoomLevelEntity = MasterDataManager.MstPromRoomLevel.GetEntityFromId(saveData.PromRoomLevel);
        NextRoomLevelEntity = MasterDataManager.MstPromRoomLevel.GetEntityFromId(saveData.PromRoomLevel + 1);
        
        
        // With no next level the grade-up box stays hidden and none of the cost or condition UI is
        // touched.
        if (NextRoomLevelEntity.IsUnityNull() == false)
        {
            // アップグレードが可能
            GradeUpBox.SetActive(true);
            UpgradeCoinCostText.text = Utility.IntWithComma(NextRoomLevelEntity.Cost);

            // An upgrade needs two things. The condition stage must be cleared, which attaches the
            // listener, and the coins must cover the cost, which sets the enabled flag below.
            if (StageModel.CheckStageClearedFlag(saveData, NextRoomLevelEntity.CondStageId))
            {
                //条件を満たしたので。条件式を非表示に

                GradeUpButtonButton.onClick.AddListener(() => Upgrade().Forget());
                CondMaskBox.SetActive(false);
            }
            else
            {
                //条件を満たしていないので。条件式を表示
                CondMaskBox.SetActive(true);
                var mstStageEntity = MasterDataManager.MstStage.GetEntityFromId(NextRoomLevelEntity.CondStageId);
                // A condition stage id missing from MstStage shows "-" and logs an error instead
                // of throwing.
                if (mstStageEntity.IsUnityNull())
                {
                    CondStageNameText.text = "-";
                    Debug.LogError("Invalid stage id was set as condition of PR Room Upgrade. StageId:" + NextRoomLevelEntity.CondStageId);
                }
                else
                {
                    CondStageNameText.text = mstStageEntity.StageName;
                }
            }

            if (NextRoomLevelEntity.Cost <= saveData.Coin)
            {
                //お金十分。ボタンを緑に
                GradeUpButtonButton.image.sprite = _gradeUpBtnImgEnabled;
                GradeUpButtonButtonText.color = _gradeUpBtnTextColor;
                GradeUpButtonButton.enabled = true;
            }
            else
            {
                //お金不足。ボタンを灰色に
                GradeUpButtonButton.image.sprite = DisabledButtonImage;
                // When coins are short, the original text colour is kept at half alpha, so the
                // button reads as greyed out.
                GradeUpButtonButtonText.color = new Color(_gradeUpBtnTextColor.r, _gradeUpBtnTextColor.g, _gradeUpBtnTextColor.b, 0.5f);
                GradeUpButtonButton.enabled = false;
            }
        }
        // Every process starts at 5 before the unit scores are added.
        ProduceScore = 5;
        MovieScore = 5;
        SoundScore = 5;
        ThumbnailScore = 5;


        // FirstOrDefault gives null when no saved party matches CurrentPromPartySeq. Every open
        // desk is then shown empty.
        var usrPromParty = saveData.UsrPromPartyList.FirstOrDefault(data =>
            data.UsrPartySeq == saveData.CurrentPromPartySeq);
        for (var i = 0; i < UiPromUnitList.Count; i++)
        {
            // A per-iteration copy of i. The for-loop variable is shared across iterations, so a
            // lambda capturing i directly would see its final value.
            var promPartyUnitSeq = i;
            // Slot i is open only when i + 1 <= DeskNum. Example: DeskNum 3 opens slots 0, 1 and
            // 2.
            if (CurrentRoomLevelEntity.DeskNum < i + 1)
            {
                //開放されていないデスク
                var nodeParam = new UiPromUnit.Params {IsDeskActive = false};
                UiPromUnitList[i].Initialize(nodeParam).Forget();
            }
            else
            {
                //開放されている
                var nodeParam = new UiPromUnit.Params();
                nodeParam.IsDeskActive = true;
                UiPromUnitList[i].ChangeUnitButton.onClick.RemoveAllListeners();
                UiPromUnitList[i].ChangeUnitButton.onClick.AddListener(()=> OpenPromUnitSelect(promPartyUnitSeq));

                // PromSettingに登録されているUnitがいない
                if (usrPromParty == null || usrPromParty.PartyUnitIdList.Count <= i)
                {
                    UiPromUnitList[i].Initialize(nodeParam).Forget();
                }
                else
                {
                    var usrUnitData = saveData.UsrUnitList.FirstOrDefault(data => data.UsrUnitId == usrPromParty.PartyUnitIdList[i]);
                    if (usrUnitData.IsUnityNull())
                    {
                        UiPromUnitList[i].Initialize(nodeParam).Forget();
                        Debug.LogError("Unknown UsrUnitId found in PromPartyUnitList. UsrUnitId:"+usrPromParty.PartyUnitIdList[i]);
                    }
                    else
                    {
                        var mstUnitEntity = MasterDataManager.MstUnit.GetEntityFromId(usrUnitData.MstUnitId);

                        // .:．・:・：.．・.:．・:・：.． Unit スコア計算 ：．・：・.：．・：．・：．・

                        var unitParameter = Unit.StatusCalculator.CalcUnitParameter(
                            mstUnitEntity,
                            usrUnitData.Level + usrUnitData.LimitBreak,
                            usrUnitData.MstAbilityIdList);

                        var unitProcessId = Unit.PromotionModel.GetUnitProcessId(mstUnitEntity.InstrumentType);
                        var unitScore = Unit.PromotionModel.CalcProcessSkill(
                            unitParameter,
                            mstUnitEntity,
                            usrUnitData.Level + usrUnitData.LimitBreak);

                        // UnitScore Fire/Tired 補正

                        var isUnitTired = saveData.PromTiredUnits.Contains(usrUnitData.UsrUnitId);
                        var isUnitFired = saveData.PromFireUnits.Contains(usrUnitData.UsrUnitId);

                        // Tired takes precedence over fired. Example: score 17 becomes ceil(5.1) =
                        // 6 when tired, or 34 when fired.
                        if (isUnitTired)
                        {
                            unitScore = UnityEngine.Mathf.CeilToInt(unitScore * 0.3f);
                        }
                        else if (isUnitFired)
                        {
                            unitScore = UnityEngine.Mathf.CeilToInt(unitScore * 2f);
                        }

                        // スコアの加算

                        switch (unitProcessId)
                        {
                            case 7:
                                ProduceScore += unitScore;
                                break;
                            case 8:
                                MovieScore += unitScore;
                                break;
                            case 9:
                                SoundScore += unitScore;
                                break;
                            case 10:
                                ThumbnailScore += unitScore;
                                break;
                        }


                        // .:．・:・：.．・.:．・:・：.． ユニット情報 ：．・：・.：．・：．・：．・

                        nodeParam.MstUnitEntity = mstUnitEntity;
                        // These NodeInfo values are what StartPromotion later reads for growth and
                        // scoring.
                        nodeParam.ProcessIconImage = PromProcessImages.ContainsKey(unitProcessId) ? PromProcessImages[unitProcessId] : null;
                        nodeParam.ProcessId = unitProcessId;
                        nodeParam.Score = unitScore;
                        nodeParam.IsFired = isUnitFired;
                        nodeParam.IsTired = isUnitTired;

                        UiPromUnitList[i].Initialize(nodeParam).Forget();
                    }
                }
            }
        }

        TotalMovieScoreText.text = Utility.IntWithComma(MovieScore);
        TotalSoundScoreText.text = Utility.IntWithComma(SoundScore);
        TotalThumbnailScoreText.text = Utility.IntWithComma(ThumbnailScore);
        TotalProduceScoreText.text = Utility.IntWithComma(ProduceScore);
        // The summary is the plain sum of the four process totals.
        TotalSummaryScoreText.text = Utility.IntWithComma(MovieScore + SoundScore + ThumbnailScore + ProduceScore);
        PRPointText.text = saveData.PromPoint.ToString();

        // The start button is re-evaluated because prom points may have changed since the last
        // activation.
        UpdateNextButton();

        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> Upgrade()
    {
        // Re-checks the level and the coins at click time, because saveData may have changed since
        // ActivateLogic ran.
        if (NextRoomLevelEntity.IsUnityNull() || saveData.Coin < NextRoomLevelEntity.Cost)
        {
            return UniRx.Unit.Default;
        }

        // The button is disabled during the sound, save and refresh, so repeated taps cannot buy
        // twice.
        GradeUpButtonButton.enabled = false;
        SEManager.Instance.Play(GradeUpSE);
        
        // NextRoomLevelEntity still refers to the level being bought, because ActivateLogic has
        // not reloaded it yet. Its Cost is therefore the correct amount to deduct.
        saveData.PromRoomLevel++;
        saveData.Coin -= NextRoomLevelEntity.Cost;
        await SaveDataManager.Instance.SaveUsrData();

        SingletonMonoBehaviour<HomeSceneManager>.Instance.UpdateCoinAndTicketView().Forget();
        
        await ActivateLogic();
        GradeUpButtonButton.enabled = true;

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Disables the close button while the layer is inactive.
    /// </summary>
    public override async UniTask<UniRx.Unit> DeactivateLogic()
    {
        CloseButton.enabled = false;

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Toggles the strategy selection. Example: with 3 selected, tapping 3 clears it to 0, and
    /// tapping 4 unhighlights 3 and highlights 4. The start button is refreshed either way.
    /// </summary>
    private async UniTask<UniRx.Unit> SelectStrategy(int strategyId, bool withSE = true)
    {
        if (withSE)
        {
            SEManager.Instance.Play(SEManager.RegularSE.Tap);
        }

        if (SelectedStrategyId != strategyId)
        {
            if (SelectedStrategyId > 0 && StrategyNodeList.ContainsKey(SelectedStrategyId))
            {
                StrategyNodeList[SelectedStrategyId].UpdateSelectedColor(false).Forget();
            }

            if (strategyId > 0 && StrategyNodeList.ContainsKey(strategyId))
            {
                StrategyNodeList[strategyId].UpdateSelectedColor(true).Forget();
            }

            SelectedStrategyId = strategyId;
        }
        else if (SelectedStrategyId > 0)
        {
            ClearStrategySelected();
        }

        UpdateNextButton();

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Same toggle rule as SelectStrategy, applied to the process list and SelectedProcessId.
    /// </summary>
    private async UniTask<UniRx.Unit> SelectProcess(int processId, bool withSE = true)
    {
        if (withSE)
        {
            SEManager.Instance.Play(SEManager.RegularSE.Tap);
        }

        if (SelectedProcessId != processId)
        {
            if (SelectedProcessId > 0 && ProcessNodeList.ContainsKey(SelectedProcessId))
            {
                ProcessNodeList[SelectedProcessId].UpdateSelectedColor(false).Forget();
            }

            if (processId > 0 && ProcessNodeList.ContainsKey(processId))
            {
                ProcessNodeList[processId].UpdateSelectedColor(true).Forget();
            }

            SelectedProcessId = processId;
        }
        else if (SelectedProcessId > 0)
        {
            ClearProcessSelected();
        }

        UpdateNextButton();

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Unhighlights the current strategy node when there is one, then resets the selection to 0.
    /// </summary>
    private void ClearStrategySelected()
    {
        if (SelectedStrategyId > 0)
        {
            StrategyNodeList[SelectedStrategyId].UpdateSelectedColor(false).Forget();
        }

        SelectedStrategyId = 0;
    }

    /// <summary>
    /// Unhighlights the current process node when there is one, then resets the selection to 0.
    /// </summary>
    private void ClearProcessSelected()
    {
        if (SelectedProcessId > 0)
        {
            ProcessNodeList[SelectedProcessId].UpdateSelectedColor(false).Forget();
        }

        SelectedProcessId = 0;
    }

    /// <summary>
    /// The start button is usable only when a process and a strategy are both selected and
    /// PromPoint is above 0. Otherwise it shows the disabled sprite with half-alpha text.
    /// </summary>
    private void UpdateNextButton()
    {
        if (0 < SelectedProcessId
            && 0 < SelectedStrategyId
            && 0 < saveData.PromPoint)
        {
            StartPromButton.enabled = true;

            StartPromButton.image.sprite = EnabledButtonImage;
            StartPromButtonText.color = new Color(StartPromButtonText.color.r, StartPromButtonText.color.g, StartPromButtonText.color.b, 1f);
        }
        else
        {
            StartPromButton.enabled = false;

            StartPromButton.image.sprite = DisabledButtonImage;
            StartPromButtonText.color = new Color(StartPromButtonText.color.r, StartPromButtonText.color.g, StartPromButtonText.color.b, 0.5f);
        }
    }

    /// <summary>
    /// Opens the unit selection layer for one party slot and passes along the process sprites for
    /// its icons.
    /// </summary>
    private void OpenPromUnitSelect(int partyUnitSeq)
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(
            UL_PromUnitSelectPrefab,
            new ULPromUnitList.Param
            {
                PartyUnitSeq = partyUnitSeq,
                PromProcessImages = PromProcessImages,
            },
            false, true, false, true
        ).Forget();
    }

    private async UniTask<UniRx.Unit> StartPromotion()
    {
        // Start and close stay disabled for the rest of this method. Nothing here enables them
        // again.
        StartPromButton.enabled = false;
        CloseButton.enabled = false;

        SEManager.Instance.Play(SEManager.RegularSE.Tap);

        // 判定材料をセット
        // 肉がマッチしたか、戦略がマッチしたか
        // 肉と戦略がマッチしていれば、それは「需要に」マッチしている
        var focusProcessBuffs = new Dictionary<int, float> {{7, 5f}, {8, 5f}, {9, 5f}, {10, 5f}}; // 初期値は後々の計算用に最もスタンダードな5のみ
        var growInfos = new List<PromScoreCalc.GrowInfo>();

        // スコア計算
        var totalIndex = 0;
        // Every desk slot is visited, inactive and empty ones included. IsSeatActive records which
        // was which, and totalIndex becomes the slot index.
        foreach (var unitNode in UiPromUnitList)
        {
            // GrowNum判定
            var growNum =
                UnityEngine.Random.Range(
                    unitNode.NodeInfo.ProcessId == SelectedProcessId ? 5 : 2,
                    9);

            //******************************
            // 　　　　　除籍ルーレット
            //******************************
                
            var isAfterFire = unitNode.NodeInfo.IsFired == false
                              && unitNode.NodeInfo.IsTired == false
                              && growNum >= 5 // 成長番号5以上かつ
                              && UnityEngine.Random.value < 0.1f; //10%，除籍！
            var fireVal = isAfterFire ? 2 : 1; 

            // Example: Score 20 with growNum 6 gives ceil(24) = 24, or 48 after a fire roll.
            var finalScore = UnityEngine.Mathf.Ceil(unitNode.NodeInfo.Score * 0.2f * growNum * fireVal);
            // Slots with ProcessId 0 are skipped. Any other id must be one of the four seeded
            // keys, or the indexer throws.
            if (unitNode.NodeInfo.ProcessId > 0)
            {
                focusProcessBuffs[unitNode.NodeInfo.ProcessId] += finalScore;
            }

            var growInfo = new PromScoreCalc.GrowInfo();
            growInfo.Score = unitNode.NodeInfo.Score;
            growInfo.Fire = unitNode.NodeInfo.IsFired;
            growInfo.Tired = unitNode.NodeInfo.IsTired;
            growInfo.FinalScore = finalScore;
            growInfo.ProcessId = unitNode.NodeInfo.ProcessId;
            growInfo.GrowNum = growNum;
            growInfo.IsSeatActive = unitNode.NodeInfo.IsDeskActive;
            growInfo.MstUnitEntity = unitNode.NodeInfo.MstUnitEntity;
            growInfo.PromPartyUnitSeq = totalIndex;
            growInfo.AfterFire = isAfterFire;

            growInfos.Add(growInfo);
            totalIndex++;
        }

        // MstPromTweetの特性をチェック
        var finalDirectionPoints = new Dictionary<int, float>();
        var tweetAttentionPoints = new Dictionary<int, float>();
        foreach (var mstDirectionEntity in MasterDataManager.MstPromDirection.Entities)
        {
            finalDirectionPoints.Add(mstDirectionEntity.Id, 0f);
            tweetAttentionPoints.Add(mstDirectionEntity.Id, 0f);
        }

        foreach (var holotter in HolotterNodeList)
        {
            var nodeEntity = holotter.Value.NodeInfo.MstPromTweetEntity;

            // Demand points are each tweet field weighted by that tweet's Popularity, summed over
            // all tweet nodes.
            finalDirectionPoints[1] += nodeEntity.Simple * nodeEntity.Popularity;
            finalDirectionPoints[2] += nodeEntity.Accurate * nodeEntity.Popularity;
            finalDirectionPoints[3] += nodeEntity.Cute * nodeEntity.Popularity;
            finalDirectionPoints[4] += nodeEntity.Cool * nodeEntity.Popularity;
            finalDirectionPoints[5] += nodeEntity.Locale * nodeEntity.Popularity;
            finalDirectionPoints[6] += nodeEntity.Season * nodeEntity.Popularity;
            finalDirectionPoints[7] += nodeEntity.Plan * nodeEntity.Popularity;
            finalDirectionPoints[8] += nodeEntity.Movie * nodeEntity.Popularity;
            finalDirectionPoints[9] += nodeEntity.Sound * nodeEntity.Popularity;
            finalDirectionPoints[10] += nodeEntity.Thumbnail * nodeEntity.Popularity;

            var goodNum = holotter.Value.NodeInfo.GoodNum;

            // Attention is each field weighted by sqrt(likes) plus the fourth root of likes.
            // Example: 10000 likes gives a weight of 100 + 10 = 110.
            tweetAttentionPoints[1] += nodeEntity.Simple * (UnityEngine.Mathf.Sqrt(goodNum)+UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Sqrt(goodNum)));
            tweetAttentionPoints[2] += nodeEntity.Accurate * (UnityEngine.Mathf.Sqrt(goodNum)+UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Sqrt(goodNum)));
            tweetAttentionPoints[3] += nodeEntity.Cute * (UnityEngine.Mathf.Sqrt(goodNum)+UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Sqrt(goodNum)));
            tweetAttentionPoints[4] += nodeEntity.Cool * (UnityEngine.Mathf.Sqrt(goodNum)+UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Sqrt(goodNum)));
            tweetAttentionPoints[5] += nodeEntity.Locale * (UnityEngine.Mathf.Sqrt(goodNum)+UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Sqrt(goodNum)));
            tweetAttentionPoints[6] += nodeEntity.Season * (UnityEngine.Mathf.Sqrt(goodNum)+UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Sqrt(goodNum)));
            tweetAttentionPoints[7] += nodeEntity.Plan * (UnityEngine.Mathf.Sqrt(goodNum)+UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Sqrt(goodNum)));
            tweetAttentionPoints[8] += nodeEntity.Movie * (UnityEngine.Mathf.Sqrt(goodNum)+UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Sqrt(goodNum)));
            tweetAttentionPoints[9] += nodeEntity.Sound * (UnityEngine.Mathf.Sqrt(goodNum)+UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Sqrt(goodNum)));
            tweetAttentionPoints[10] += nodeEntity.Thumbnail * (UnityEngine.Mathf.Sqrt(goodNum)+UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Sqrt(goodNum)));
        }

        // Only the two selected directions count. Example: a combined demand of 2 gives a like
        // ratio of 1.3 and a follower ratio of 1.06, and a combined attention of 250 gives a buzz
        // adjust of 1.0.
        var matchedDemandVoteRatio =
            1f + (finalDirectionPoints[SelectedStrategyId] + finalDirectionPoints[SelectedProcessId]) * 0.15f;
        var matchedDemandFollowerRatio =
            1f + (finalDirectionPoints[SelectedStrategyId] + finalDirectionPoints[SelectedProcessId]) * 0.03f;
        var matchedDemandBuzzAdjust = (tweetAttentionPoints[SelectedStrategyId] + tweetAttentionPoints[SelectedProcessId]) * 0.004f;
        //↓デバッグ
        Debug.Log("matchedDemandVoteRatio:"+matchedDemandVoteRatio);
        Debug.Log("matchedDemandFollowerRatio:"+matchedDemandFollowerRatio);
        Debug.Log("matchedDemandBuzzAdjust:"+matchedDemandBuzzAdjust);

        // Prom points multiply followers and income, but not the like count.
        var promPoint = saveData.PromPoint;

        // 元々の支持数：フォロワー依存（随時再計算）

        var vote = Unit.PromotionModel.GetMyGoodVoteNumBase(saveData.Followers,
            Unit.PromotionModel.CalcGainFollowerBase(saveData.Followers));
        var follower = Unit.PromotionModel.CalcGainFollowerBase(saveData.Followers);
        Debug.Log("Base GoodNum: " + vote);
        Debug.Log("Base Follower: " + follower);

        // Example: with no unit scores, the buffs sum to 20, which gives 300 extra likes and 100
        // extra followers.
        var voteAdd = focusProcessBuffs.Sum(x => x.Value) * 15f;
        var followerAdd = focusProcessBuffs.Sum(x => x.Value) * 5f;

        var tempVoteNum = (vote + voteAdd) * matchedDemandVoteRatio;
        var tempFollowerNum = (follower + followerAdd) * matchedDemandFollowerRatio * promPoint;
        var tempIncomeNum = Unit.PromotionModel.CalcIncome(tempVoteNum) * promPoint;
        var tempRepostNum = 0f;
        var tempCommentNum = 0f;

        // Prom数値プレイアニメーション用
        var tweetResponseInfos = new List<PromMyTweetMonitor.TweetResponseInfo>();
        var eventPhase = 0;

        Debug.Log("Temp GoodNum: " + tempVoteNum);
        Debug.Log("Temp Follower: " + tempFollowerNum);
        Debug.Log("Temp Income: " + tempIncomeNum);

        // 数値を分割
        for (var i = 0; i < 4; i++)
        {
            // Eventかどうか
            var tweetResponseInfo = new PromMyTweetMonitor.TweetResponseInfo();
            tweetResponseInfo.PhaseNum = i;

            // The roll is drawn from 0 to 1 - 0.1 × likeRatio, reduced by the buzz adjust, and
            // clamped at 0. An event fires when the roll is at or below the table value for the
            // current eventPhase, so better matches make events likelier.
            var resultBonusPercentThreshold = (1f - matchedDemandVoteRatio*0.1f);
            var eventPercent = UnityEngine.Random.Range(0f, resultBonusPercentThreshold);
            eventPercent = eventPercent - matchedDemandBuzzAdjust;
            if (eventPercent < 0f)
            {
                eventPercent = 0f;
            }
            
            // If the table has no entry for the current eventPhase, the loop stops and the
            // remaining phases get no response info.
            if (Const.PR_BUZZ_EVENT_PERCENT.ContainsKey(eventPhase) == false)
            {
                Debug.LogError("Invalid event phase:"+eventPhase);
                break;
            }

            if (eventPercent <= Const.PR_BUZZ_EVENT_PERCENT[eventPhase])
            {
                //Event発生
                var eventEntity = Unit.PromotionModel.GetRandomEvent(eventPhase);
                tempVoteNum *= eventEntity.BonusImpress;
                tempFollowerNum *= eventEntity.BonusFollower;
                Debug.Log("EventId: " + eventEntity.Id);
                tweetResponseInfo.EventEntity = eventEntity;

                // eventPhase advances only when an event fires, so each later event is tested
                // against the next table entry.
                eventPhase += 1;
            }

            var randPercentageRate = UnityEngine.Random.Range(0.18f, 0.22f);
            tempRepostNum = tempVoteNum * randPercentageRate;
            // Income is recomputed from the updated like count after any event. Reposts are 18 to
            // 22 percent of likes and comments about 1 percent.
            tempIncomeNum = Unit.PromotionModel.CalcIncome(tempVoteNum) * promPoint;
            var rand = UnityEngine.Random.Range(0.009f, 0.011f);
            tempCommentNum = tempVoteNum * rand;

            // Example: with a running total of 800 likes, phase index 1 lands on 800 / 4 × 2 =
            // 400.
            tweetResponseInfo.LandingVoteNum = Utility.Devide(tempVoteNum, 4f) * (i + 1);
            tweetResponseInfo.LandingFollower = Utility.Devide(tempFollowerNum, 4f) * (i + 1);
            tweetResponseInfo.LandingRepost = Utility.Devide(tempRepostNum, 4f) * (i + 1);
            tweetResponseInfo.LandingIncome = Utility.Devide(tempIncomeNum, 4f) * (i + 1);
            tweetResponseInfo.LandingComment = Utility.Devide(tempCommentNum, 4f) * (i + 1);

            tweetResponseInfos.Add(tweetResponseInfo);
        }

        Debug.Log("Final GoodNum: " + tempVoteNum);
        Debug.Log("Final Follower: " + tempFollowerNum);
        Debug.Log("Final Income: " + tempIncomeNum);

        var history = new UsrTweetHistory
        {
            WeekNum = saveData.WeekNum,
            GoodNum = UnityEngine.Mathf.CeilToInt(tempVoteNum),
            RepostNum = UnityEngine.Mathf.CeilToInt(tempRepostNum),
            CommentNum = UnityEngine.Mathf.CeilToInt(tempCommentNum),
        };

        // The totals are rounded up and added to followers, coins and lifetime promotion coins.
        saveData.Followers += UnityEngine.Mathf.CeilToInt(tempFollowerNum);
        saveData.Coin += UnityEngine.Mathf.CeilToInt(tempIncomeNum);
        saveData.PromTotalCoin += UnityEngine.Mathf.CeilToInt(tempIncomeNum);

        // Prom points are spent, so UpdateNextButton will keep the start button disabled until
        // points are added again.
        saveData.PromPoint = 0;
        
        //プロモーション実施の情報
        saveData.PromTweetHistories.Insert(0, history);

        //古すぎプロモ情報を削除
        if (saveData.PromTweetHistories.Count > 100)
        {
            saveData.PromTweetHistories.RemoveAt(saveData.PromTweetHistories.Count - 1);
        }

        // The save and the header refresh finish before either animation starts.
        await SaveDataManager.Instance.SaveUsrData();
        await SingletonMonoBehaviour<HomeSceneManager>.Instance.UpdateCoinAndTicketView();
        SingletonMonoBehaviour<HomeSceneManager>.Instance.UpdatePRPointPreview();

        // The score animation and then the tweet response animation are each awaited before the
        // result layer opens.
        await PromScoreCalc.Play(growInfos, PromProcessImages, SelectedStrategyId, SelectedProcessId, matchedDemandVoteRatio, HolotterNodeList);
        await PromMyTweetMonitor.Play(tweetResponseInfos);

        var param = new ULPromResult.Param
        {
            GoodNum = UnityEngine.Mathf.CeilToInt(tempVoteNum),
            RepostNum = UnityEngine.Mathf.CeilToInt(tempRepostNum),
            CommentNum = UnityEngine.Mathf.CeilToInt(tempCommentNum),
            PlusFollowerNum = UnityEngine.Mathf.CeilToInt(tempFollowerNum),
            PlusCoinNum = UnityEngine.Mathf.CeilToInt(tempIncomeNum),
            PromPoint = UnityEngine.Mathf.RoundToInt(promPoint),
        };

        UiLayerManager.AddLayer(ULPromResultPrefab, param, false, false).Forget();

        return UniRx.Unit.Default;
    }

    //ボタンイベントハンドラ
    //クローズ処理
    private void CloseLayer()
    {
        // Closing goes through UiLayerManager and is not awaited.
        UiLayerManager.CloseLayer().Forget();
    }

    /// <summary>
    /// Hides all seven tutorial highlight objects. ActivateLogic and TutoNotice both call it.
    /// </summary>
    public void DisableTutorialObjects()
    {
        Tuto_Analytics.SetActive(false);
        Tuto_Score.SetActive(false);
        Tuto_Hensei.SetActive(false);
        Tuto_GradeUp.SetActive(false);
        Tuto_Sns.SetActive(false);
        Tuto_Direction.SetActive(false);
        Tuto_PromPoint.SetActive(false);
    }

    /// <summary>
    /// Hides the other tutorials, then flashes obj on and off at 300 ms steps, about 1.2 seconds in
    /// total, and leaves it visible.
    /// </summary>
    private async UniTask<UniRx.Unit> TutoNotice(GameObject obj)
    {
        DisableTutorialObjects();
        obj.SetActive(true);
        await UniTask.Delay(300);
        obj.SetActive(false);
        await UniTask.Delay(300);
        obj.SetActive(true);
        await UniTask.Delay(300);
        obj.SetActive(false);
        await UniTask.Delay(300);
        obj.SetActive(true);
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Each public Tuto method flashes its one tutorial object through TutoNotice.
    /// </summary>
    public async UniTask<UniRx.Unit> TutoAnalytics()
    {
        await TutoNotice(Tuto_Analytics);
        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> TutoScore()
    {
        await TutoNotice(Tuto_Score);
        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> TutoHensei()
    {
        await TutoNotice(Tuto_Hensei);
        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> TutoGradeUp()
    {
        await TutoNotice(Tuto_GradeUp);
        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> TutoSns()
    {
        await TutoNotice(Tuto_Sns);
        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> TutoDirection()
    {
        await TutoNotice(Tuto_Direction);
        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> TutoPromPoint()
    {
        await TutoNotice(Tuto_PromPoint);
        return UniRx.Unit.Default;
    }
}
