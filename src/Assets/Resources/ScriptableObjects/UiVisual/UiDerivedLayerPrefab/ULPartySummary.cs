/*
 * Shows a summary of the current battle party: the player name, one node per party unit with their
 * summed score, the support-card buttons, trophy counts and the combined trophy bonus.
 * InitializePostLogic caches the save data, master data and one icon sprite per owned support
 * card. ActivateLogic reads those caches, so it relies on initialization having run first. Each
 * activation rebuilds the support-button dictionary and fills the unit and aura lists again, while
 * deactivation only disables the close button.
 */
using Cysharp.Threading.Tasks;
using static Enums;
using Veldarex.Ixveto.Utility;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Unit = GameModels.Unit;

public class ULPartySummary : UiLayerWithSlide
{
    #region serialize field

    [SerializeField]
    private List<UiPtEditSupportNode> _supButtons = default;

    [SerializeField]
    private UiNodeList UiPartyUnitListComponent = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI PartScoreText = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI TrophyPlyrLvNumText = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI HpText = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI PowText = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI TrophyStgNumText = default;

    [SerializeField]
    private UiNodeList UiAuraVsIconList = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI TrophyCollectNumText = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI VltSpdText = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI VltInitText = default;

    [SerializeField]
    private TMPro.TextMeshProUGUI PlayerNameText = default;

    [SerializeField]
    private GameObject ShareBoxForTutorial = default;

    [SerializeField]
    private Button CloseButton = default;
    #endregion
    
    public int LayerNum { get; private set; }

    private Dictionary<int, UiUnitNode> PartyUnitNodeList = new();
    private int SelectedPartyUnitNodeSeqNum = default;

    private Dictionary<int, UiPtEditSupportNode> PartySuppNodeList = new();
    private int SelectedPartySupportNodeSeqNum = default;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrParty UsrParty;
    /// <summary>
    /// Icon sprites keyed by MstSupportCardId, filled once at initialization and looked up when the
    /// support buttons are set up.
    /// </summary>
    private Dictionary<int, Sprite> _suppCardIcons;
    private UsrSaveData saveData;

    /// <summary>
    /// Shortcut labels indexed by support-button position: button 0 gets "5" and button 1 gets "4".
    /// </summary>
    private List<string> SuppKeyList = new List<string>(){"5","4"};//2-3章はしょうがなくとはいえ直書きにさせていただきます

    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        this.UiLayerManager = uiLayerManager;
        this.LayerNum = layerNum;
        this.MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        //アイコン画像
        _suppCardIcons = new Dictionary<int, Sprite>();
        // Dictionary.Add throws on a repeated key, so this loop expects each MstSupportCardId to
        // appear only once among the owned cards.
        foreach (var card in saveData.UsrSupportCards)
        {
            _suppCardIcons.Add(card.MstSupportCardId,Resources.Load<Sprite>(Const.RESOURCE_SUPPORT_ICON_DIR + "SupportIcon_" + card.MstSupportCardId));
        }

        // Deactivation disables this button and activation enables it again, so the listener is
        // added only once here.
        CloseButton.onClick.AddListener(() => { CloseLayer(); });//ボタン全体がクローズボタンになるのでリスナで

        return UniRx.Unit.Default;
    }

    public override async UniTask<UniRx.Unit> ActivateLogic()
    {
        CloseButton.enabled = true;
        // Rebuilt on every activation so that sequence numbers from an earlier showing do not
        // collide with the Add calls below.
        PartyUnitNodeList = new Dictionary<int, UiUnitNode>();
        PartySuppNodeList = new Dictionary<int, UiPtEditSupportNode>();
        //受け取ったユーザー編成IDを参照して、編成データを画面に表示する

        if (saveData.UsrBattlePartyList.Count < saveData.CurrentPartySeq)
        {
            Debug.LogError("Invalid UsrPartySeq found: " + saveData.CurrentPartySeq);
            UiLayerManager.CloseLayer(false).Forget();
            return UniRx.Unit.Default;
        }

        PlayerNameText.text = saveData.PlayerName;
        UsrParty = saveData.UsrBattlePartyList.FirstOrDefault(data => data.UsrPartySeq == saveData.CurrentPartySeq);
        int partyScore = 0;
        var partyUsrUnitIdList = new List<int>();
        // Party unit ids that match no owned unit or no master entry are logged and skipped, so
        // they get no node and add nothing to the score.
        foreach (var usrUnitId in UsrParty.PartyUnitIdList)
        {
            var usrUnit = saveData.UsrUnitList.FirstOrDefault(data => data.UsrUnitId == usrUnitId);
            if (usrUnit == null)
            {
                Debug.LogError("Detected unknown UsrUnitId in party unit list : " + usrUnitId);
                continue;
            }
            var mstUnitEntity = MasterDataManager.MstUnit.GetEntityFromId(usrUnit.MstUnitId);
            if (mstUnitEntity == null)
            {
                Debug.LogError("Detected unknown MstUnitId in party unit list : " + usrUnit.MstUnitId);
                continue;
            }

            var addedNode = (UiPartySummaryUnitNode)UiPartyUnitListComponent.AddAndGetNode();

            var param = new UiPartySummaryUnitNode.Params();
            param.MstUnitEntity = mstUnitEntity;
            param.UsrUnit = usrUnit;
            await addedNode.Initialize(param);
            partyUsrUnitIdList.Add(usrUnit.UsrUnitId);

            // Level and limit break are summed and passed as one level value; for example, level
            // 20 with limit break 2 is calculated as 22.
            Unit.Parameter unitParam = Unit.StatusCalculator.CalcUnitParameter(
                mstUnitEntity,
            usrUnit.Level + usrUnit.LimitBreak,
            usrUnit.MstAbilityIdList);

            partyScore += Unit.StatusCalculator.CalcTotalScore(unitParam, mstUnitEntity);
            
        }
        PartScoreText.text = partyScore.ToString();

        ///pt編成サポートボタンのセットアップ
        
        var suppButtonsCount = _supButtons.Count;
        var partySuppCardIdList = new List<int>();
        // Buttons are matched to the party's support cards by position, and sequence numbers start
        // at 1. For example, with two buttons and one party card, button 0 shows that card and
        // button 1 is set up empty.
        for (int i = 0; i < suppButtonsCount; i++)
        {
            var partySuppSeq = i + 1;

            if (UsrParty.UsrSupportCardList.Count >= partySuppSeq)
            {
                // The party stores card references, so the owned card is found again by
                // MstSupportCardId. If it or its master entry is missing, the button is neither
                // initialized nor added to PartySuppNodeList.
                var usrSupportCard = saveData.UsrSupportCards.FirstOrDefault(data => data.MstSupportCardId == UsrParty.UsrSupportCardList[i].MstSupportCardId);
                if (usrSupportCard == null)
                {
                    Debug.LogError("Detected unknown usrSupportCardId in party : " + UsrParty.UsrSupportCardList[i].MstSupportCardId);
                    continue;
                }
                var mstSuppEntity = MasterDataManager.MstSupportCard.GetEntityFromId(usrSupportCard.MstSupportCardId);
                if (mstSuppEntity == null)
                {
                    Debug.LogError("Detected unknown MstSupportCardId in supportCardList : " + UsrParty.UsrSupportCardList[i].MstSupportCardId);
                    continue;
                }
                
                var node = _supButtons[i];
                var param = new UiPtEditSupportNode.Params();
                param.SuppCardId = usrSupportCard.MstSupportCardId;
                // The icon comes from the cache built at initialization, so the card must have
                // been among the owned cards at that time or this lookup throws.
                param.SuppCardIconImage = _suppCardIcons[usrSupportCard.MstSupportCardId];
                param.ShortcutKey = SuppKeyList[i];
                await node.Initialize(param);
                PartySuppNodeList.Add(partySuppSeq, node);
                partySuppCardIdList.Add(usrSupportCard.MstSupportCardId);
            }
            else
            {
                //カードなしボタンの初期化
                var node = _supButtons[i];
                var param = new UiPtEditSupportNode.Params();
                param.ShortcutKey = SuppKeyList[i];
                await node.Initialize(param);
                PartySuppNodeList.Add(partySuppSeq, node);
            }
        }

        

        //トロフィー情報


            int trophyNumPlayerLv = saveData.GetTrophyNum(TrophyType.Level);
            int trophyNumStage = saveData.GetTrophyNum(TrophyType.Stage);
            int trophyNumCollect = saveData.GetTrophyNum(TrophyType.Collect);
        MstTrophyBonusEntity bonus = TrophyModel.GetTotalBonus();
        TrophyPlyrLvNumText.text = trophyNumPlayerLv.ToString();
        TrophyStgNumText.text= trophyNumStage.ToString();
        TrophyCollectNumText.text = trophyNumCollect.ToString();
        // Ratio bonuses are shown as whole percentages; for example, 0.15 becomes 15 and is
        // displayed as "+15%". The initial bonus below is shown as a raw number without a percent
        // sign.
        HpText.text = "+" + Mathf.RoundToInt(bonus.HpRatioBonus * 100).ToString() + "%";
        PowText.text = "+" + Mathf.RoundToInt(bonus.PowerRatioBonus * 100).ToString() + "%";
        VltSpdText.text = "+" + Mathf.RoundToInt(bonus.VltSpdBonus * 100).ToString() + "%";
        VltInitText.text = "+" + bonus.VltInitialBonus.ToString();

        // The aura list is initialized before adding the four colour icons, which are added in
        // order Blue, Red, Black, Gold.
        UiAuraVsIconList.Initialize();
        AddAuraVsIcon(VsAuraType.BlueAttack, bonus.BluePowerRatioBonus);
        AddAuraVsIcon(VsAuraType.RedAttack, bonus.RedPowerRatioBonus);
        AddAuraVsIcon(VsAuraType.BlackAttack, bonus.BlackPowerRatioBonus);
        AddAuraVsIcon(VsAuraType.GoldAttack, bonus.GoldPowerRatioBonus);

        return UniRx.Unit.Default;
    }

    public override async UniTask<UniRx.Unit> DeactivateLogic()
    {
        CloseButton.enabled = false;
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// The node is added to the list before the first await, so icon order follows call order even
    /// though callers do not wait for initialization to finish.
    /// </summary>
    private async void AddAuraVsIcon(VsAuraType vsAuraType, float ratio)
    {
        var auraIconNode = (UiAuraIconNode)UiAuraVsIconList.AddAndGetNode();
        var param = new UiAuraIconNode.Params();
        param.ratio = ratio;
        param.vsAuraType = vsAuraType;
        await auraIconNode.Initialize(param);
    }

    private void CloseLayer()
    {
        // This user close passes true, while the invalid-party path in ActivateLogic passes false.
        UiLayerManager.CloseLayer(true).Forget();
    }

    /// <summary>
    /// Returns the transform of the serialized share box object so other code can locate it for the
    /// tutorial.
    /// </summary>
    public Transform GetShareBoxTransform()
    {
        return ShareBoxForTutorial.transform;
    }
}
