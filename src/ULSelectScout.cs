/*
 * Lists the units a scout can yield, previews the one the player taps and opens a confirm layer
 * for it. InitializePostLogic caches the managers and save data and wires the buttons. It then
 * builds one node per character or mascot unit in the scout's unit list, in descending rank order.
 * Tapping an unlocked node goes through SelectUnitList to DisplayUnitPreview, which fills the
 * preview panel and enables the gacha button. OpenGachaConfirm passes the scout and the previewed
 * unit on. SelectedMstUnitId and PrevMstUnitEntity carry the selection across deactivation and
 * reactivation of the layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using GameModels;
using Veldarex.Ixveto.Utility;
using TMPro;
using UniRx;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
using Unit = GameModels.Unit;

public class ULSelectScout : UiLayerWithSlide
{
    public int LayerNum { get; private set; }
    [SerializeField] private UiNodeList UiUnitListComponent;
    [SerializeField] private GameObject UnitPrevBox;
    [SerializeField] private GameObject UnitPrevUnitContainer;
    [SerializeField] private TextMeshProUGUI UniPrevRankText;
    [SerializeField] private TextMeshProUGUI UnitPrevName;
    [SerializeField] private TextMeshProUGUI UnitPrevLevel;
    [SerializeField] private TextMeshProUGUI UnitPrevCost;
    [SerializeField] private TextMeshProUGUI UnitPrevCT;
    [SerializeField] private TextMeshProUGUI UnitPrevHP;
    [SerializeField] private TextMeshProUGUI UnitPrevATK;
    [SerializeField] private TextMeshProUGUI UnitPrevDPS;
    [SerializeField] private TextMeshProUGUI UnitPrevDesc;
    [SerializeField] private Image UnitPrevInstrumentIcon;
    [SerializeField] private UiNodeList UiAuraVsIconList;
    [SerializeField] private Image UnitPrevGuardIcon;
    [SerializeField] private TextMeshProUGUI UnitPrevGuardText;
    [SerializeField] private Image UnitPrevPenetrationIcon;
    [SerializeField] private TextMeshProUGUI UnitPrevPenetrationText;
    [SerializeField] private Button GachaButton;
    [SerializeField] private TextMeshProUGUI SelectableScoutButtonLabel;
    [SerializeField] private Sprite EnabledSelectButtonImage;
    [SerializeField] private Sprite DisabledButtonImage;
    [SerializeField] private Button CloseButton;
    [SerializeField] private Button CancelButton;
    [SerializeField] private Dictionary<Enums.InstrumentType, GameObject> instIconPrefabDictionary;
    [SerializeField] private GameObject ULScoutSelectConfirmPrefab;

    private Param LayerParam;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private Dictionary<Enums.InstrumentType, Sprite> _instrumentIcons;
    private UsrSaveData saveData;

    /// <summary>
    /// Maps master unit id to its list node; cleared before each rebuild.
    /// </summary>
    private readonly Dictionary<int, UiUnitNode> AllUnitNodeList = new();
    /// <summary>
    /// Last chosen master unit id; 0 means nothing is selected.
    /// </summary>
    private int SelectedMstUnitId;
    /// <summary>
    /// Unit currently shown in the preview, or null while the preview is hidden; it becomes the
    /// unit sent to the confirm layer.
    /// </summary>
    private MstUnitEntity PrevMstUnitEntity;
    private List<MstUnitEntity> GachaUnitEntities;

    public class Param : UiLayerParameter
    {
        public MstScoutEntity MstScoutEntity;
    }

    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum,
        UiLayerParameter layerParam)
    {
        LayerParam = (Param)layerParam;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;

        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        _instrumentIcons = new Dictionary<Enums.InstrumentType, Sprite>();
        foreach (var enumValue in Enum.GetValues(typeof(Enums.InstrumentType)).Cast<Enums.InstrumentType>())
            _instrumentIcons[enumValue] = Resources.Load<Sprite>(
                Const.RESOURCE_INSTRUMENT_ICON_DIR + enumValue);
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();


        // Starts with an empty, hidden preview and a disabled gacha button until a unit is chosen.
        HideUnitPreview();
        GachaButton.onClick.AddListener(() => { OpenGachaConfirm(); });
        CloseButton.onClick.AddListener(() => { CloseLayer(); });
        CancelButton.onClick.AddListener(() => { CloseLayer(); });

        AllUnitNodeList.Clear();
        // CurrentPartySeq may equal the party count but not exceed it. Example: with 3 parties,
        // sequence 3 passes and 4 logs an error and closes the layer before any node is built.
        if (saveData.UsrBattlePartyList.Count < saveData.CurrentPartySeq)
        {
            Debug.LogError("Invalid UsrPartySeq found: " + saveData.CurrentPartySeq);

            UiLayerManager.CloseLayer(false).Forget();
            return UniRx.Unit.Default;
        }

        if (PrevMstUnitEntity != null) DisplayUnitPreview(PrevMstUnitEntity.Id).Forget();

        UiUnitListComponent.Initialize();
        var scoutEntity = LayerParam.MstScoutEntity;
        var scoutStatus = Unit.ScoutModel.GetScoutStatus(scoutEntity.Id);
        var gachaUnitList = MasterDataManager.MstScoutUnit.GetEntityFromGachaId(scoutEntity.Id);

        // Only Character and Mascot divisions take part, sorted highest rank first; that order
        // becomes the order of the nodes.
        var unitSortedByRank = MasterDataManager.MstUnit.Entities
            .Where(data => data.UnitDivision is Enums.UnitDivision.Character or Enums.UnitDivision.Mascot)
            .OrderByDescending(data => data.Rank)
            .ToList();

        // exclude cutin from list 
        GachaUnitEntities = new List<MstUnitEntity>();
        // Filtering the rank-sorted list, rather than the scout's own list, keeps the rank order
        // and drops scout entries whose unit is not a character or mascot.
        foreach (var mstUnitEntity in unitSortedByRank)
            if (gachaUnitList.Any(data => data.UnitId == mstUnitEntity.Id))
                GachaUnitEntities.Add(mstUnitEntity);


        foreach (var gachaUnitEntity in GachaUnitEntities)
        {
            // A unit is locked only if it names an unlock stage (id above 0) that the save data
            // has not cleared; an id of 0 or less never locks.
            var locked = gachaUnitEntity.UnlockCondStageId > 0 &&
                         !StageModel.CheckStageClearedFlag(saveData, gachaUnitEntity.UnlockCondStageId);

            var node = (UiUnitNode)UiUnitListComponent.AddAndGetNode();
            var @params = new UiUnitNode.Params
            {
                MstUnitId = gachaUnitEntity.Id,
                UsrUnitId = 9999,
                Cost = gachaUnitEntity.Cost,
                InstrumentIconImage = _instrumentIcons[gachaUnitEntity.InstrumentType],
                Locked = locked,
                MstUnitEntity = gachaUnitEntity
            };

            await node.Initialize(@params);
            // Locked nodes are still listed but get no click handler, so they can never be
            // previewed or sent to the confirm layer.
            if (!locked)
                node.SelectUnitButton.onClick.AddListener(() => SelectUnitList(gachaUnitEntity.Id).Forget());

            AllUnitNodeList.Add(gachaUnitEntity.Id, node);
        }

        return UniRx.Unit.Default;
    }

    public override async UniTask<UniRx.Unit> ActivateLogic()
    {
        // Turned off in DeactivateLogic, so the layer cannot be closed while it is inactive.
        CloseButton.enabled = true;
        CancelButton.enabled = true;

        // The previous selection is shown again silently. If it is 0, DisplayUnitPreview only
        // hides the panel and the gacha button stays disabled.
        var nextSelectId = SelectedMstUnitId;
        SelectedMstUnitId = 0;

        SelectUnitList(nextSelectId, false).Forget();

        return UniRx.Unit.Default;
    }

    public override async UniTask<UniRx.Unit> DeactivateLogic()
    {
        CloseButton.enabled = false;
        CancelButton.enabled = false;

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Records the choice before starting the preview, so ActivateLogic can restore it later; the
    /// sound effect is skipped on that restore.
    /// </summary>
    private async UniTask<UniRx.Unit> SelectUnitList(int mstUnitId, bool withSE = true)
    {
        if (withSE) SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap);
        SelectedMstUnitId = mstUnitId;

        DisplayUnitPreview(mstUnitId).Forget();

        return UniRx.Unit.Default;
    }

    private async UniTask<UniRx.Unit> DisplayUnitPreview(int mstUnitId)
    {
        // Clears the previous unit's texts and illustration first, so a failed lookup below leaves
        // an empty, hidden panel and a disabled gacha button.
        HideUnitPreview();
        if (mstUnitId == 0) return UniRx.Unit.Default;

        var unitEntity = MasterDataManager.MstUnit.GetEntityFromId(mstUnitId);
        if (unitEntity == null)
        {
            Debug.LogError("Couldn't find mstUnitEntity. mstUnitId: " + mstUnitId);
            return UniRx.Unit.Default;
        }

        // All numbers in the preview are the level 1 values, which matches the fixed "1" level
        // text.
        var param = Unit.StatusCalculator.CalcUnitParameter(unitEntity, 1);

        // Only aura types with a positive value get an icon, so a unit with no aura bonuses shows
        // an empty list.
        UiAuraVsIconList.Initialize();
        if (param.BlueAttack > 0) AddAuraVsIcon(Enums.VsAuraType.BlueAttack, param.BlueAttack);
        if (param.BlueDefense > 0) AddAuraVsIcon(Enums.VsAuraType.BlueDefense, param.BlueDefense);
        if (param.BlueKnock > 0) AddAuraVsIcon(Enums.VsAuraType.BlueKnock, param.BlueKnock);
        if (param.RedAttack > 0) AddAuraVsIcon(Enums.VsAuraType.RedAttack, param.RedAttack);
        if (param.RedDefense > 0) AddAuraVsIcon(Enums.VsAuraType.RedDefense, param.RedDefense);
        if (param.RedKnock > 0) AddAuraVsIcon(Enums.VsAuraType.RedKnock, param.RedKnock);
        if (param.BlackAttack > 0) AddAuraVsIcon(Enums.VsAuraType.BlackAttack, param.BlackAttack);
        if (param.BlackDefense > 0) AddAuraVsIcon(Enums.VsAuraType.BlackDefense, param.BlackDefense);
        if (param.BlackKnock > 0) AddAuraVsIcon(Enums.VsAuraType.BlackKnock, param.BlackKnock);
        if (param.GoldAttack > 0) AddAuraVsIcon(Enums.VsAuraType.GoldAttack, param.GoldAttack);
        if (param.GoldDefense > 0) AddAuraVsIcon(Enums.VsAuraType.GoldDefense, param.GoldDefense);
        if (param.GoldKnock > 0) AddAuraVsIcon(Enums.VsAuraType.GoldKnock, param.GoldKnock);
        
        var localize = SingletonMonoBehaviour<LocalizationManager>.Instance;
        
        // Rank indexes both Const tables directly, so it must lie within their bounds.
        UniPrevRankText.text = Const.UNIT_RANK_TEXT[unitEntity.Rank];
        UniPrevRankText.color = Const.UNIT_RANK_COLOR[unitEntity.Rank];
        UnitPrevName.text = unitEntity.Name;
        UnitPrevLevel.text = "1";
        UnitPrevCost.text = unitEntity.Cost.ToString();
        // One decimal place plus the localized "sec" key, e.g. a CoolTime of 2.5 gives "2.5" and
        // then that text.
        UnitPrevCT.text = unitEntity.CoolTime.ToString("F1") + localize.Localize("sec");
        UnitPrevHP.text = param.HP.ToString();
        UnitPrevATK.text = param.Power.ToString();
        UnitPrevATK.text += unitEntity.AtkTargetType == Enums.AttackTargetType.Multiple ? "(" + localize.Localize("Range")+")" : "("+ localize.Localize("Single")+")";
        // Only units whose AttackType is Attack get a DPS value: Power divided by AtkDuration,
        // then rounded. Example: Power 300 and AtkDuration 2 give 150; every other attack type
        // shows "-".
        UnitPrevDPS.text = unitEntity.AttackType != Enums.AttackType.Attack
            ? "-"
            : Mathf.RoundToInt((param.Power / unitEntity.AtkDuration)).ToString();
        UnitPrevDesc.text = unitEntity.Description;
        UnitPrevInstrumentIcon.sprite = _instrumentIcons[unitEntity.InstrumentType];
        PrevMstUnitEntity = unitEntity;

        var guardColor = new Color(0.1f, 0.22f, 0.38f, 1);
        // A zero value keeps its percentage visible but at half alpha, and the icon is dimmed the
        // same way.
        guardColor.a = param.Defense > 0 ? 1 : 0.5f;
        UnitPrevGuardText.color = guardColor;
        // The ratio is floored to a whole percent, e.g. 0.255 shows "25%".
        UnitPrevGuardText.text = Mathf.FloorToInt(param.Defense * 100).ToString() + "%";
        UnitPrevGuardIcon.color = param.Defense > 0 ? Color.white : new Color(1f, 1f, 1f, 0.5f);

        var penetrationColor = new Color(0.1f, 0.22f, 0.38f, 1);
        penetrationColor.a = param.Penetration > 0 ? 1 : 0.5f;
        UnitPrevPenetrationText.color = penetrationColor;
        UnitPrevPenetrationText.text = Mathf.FloorToInt(param.Penetration * 100).ToString() + "%";
        UnitPrevPenetrationIcon.color = param.Penetration > 0 ? Color.white : new Color(1f, 1f, 1f, 0.5f);

        UnitPrevBox.SetActive(true);

        // Unit Irust
        var prefab = await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + unitEntity.Id);
        // The load is awaited, so another selection may have happened meanwhile. The prefab is
        // only placed if this unit is still the previewed one and the container is empty, which
        // prevents a stale or second illustration.
        if (!prefab.IsUnityNull() && PrevMstUnitEntity == unitEntity && UnitPrevUnitContainer.transform.childCount == 0)
        {
            Instantiate(prefab as GameObject, UnitPrevUnitContainer.transform);
        }
        // Unit irust end

        UpdateGachaButton(true, GachaButton, EnabledSelectButtonImage, SelectableScoutButtonLabel);

        return UniRx.Unit.Default;
    }

    private void HideUnitPreview()
    {
        UniPrevRankText.text = "";
        UnitPrevName.text = "";
        UnitPrevLevel.text = "";
        UnitPrevCost.text = "";
        UnitPrevCT.text = "";
        UnitPrevHP.text = "";
        UnitPrevATK.text = "";
        UnitPrevDesc.text = "";
        foreach (Transform child in UnitPrevUnitContainer.transform)
        {
            Destroy(child.gameObject);
        }

        // Clearing this also makes a pending illustration load for the old unit fail its check in
        // DisplayUnitPreview.
        PrevMstUnitEntity = null;

        UpdateGachaButton(false, GachaButton, EnabledSelectButtonImage, SelectableScoutButtonLabel);

        UnitPrevBox.SetActive(false);
    }

    /// <summary>
    /// Disabling turns off the Button component so clicks stop, swaps in the disabled sprite and
    /// halves the label's alpha while keeping its colour.
    /// </summary>
    private void UpdateGachaButton(bool enabled, Button button, Sprite enabledSprite, TextMeshProUGUI buttonLabel)
    {
        if (enabled)
        {
            button.enabled = true;
            button.image.sprite = enabledSprite;
            buttonLabel.color = new Color(buttonLabel.color.r, buttonLabel.color.g, buttonLabel.color.b, 1);
        }
        else
        {
            button.enabled = false;
            button.image.sprite = DisabledButtonImage;
            buttonLabel.color = new Color(buttonLabel.color.r, buttonLabel.color.g, buttonLabel.color.b, 0.5f);
        }
    }

    /// <summary>
    /// Not awaited by callers, but AddAndGetNode runs before the first await, so icons appear in
    /// call order while their setup finishes later.
    /// </summary>
    private async void AddAuraVsIcon(Enums.VsAuraType vsAuraType, float ratio)
    {
        var node = (UiAuraIconNode)UiAuraVsIconList.AddAndGetNode();
        var @params = new UiAuraIconNode.Params
        {
            ratio = ratio,
            vsAuraType = vsAuraType
        };
        await node.Initialize(@params);
    }

    private void OpenGachaConfirm()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap);
        // The gacha button is only enabled after a preview is shown, so PrevMstUnitEntity is
        // normally the unit the player last picked.
        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(ULScoutSelectConfirmPrefab,
            new ULSelectScoutConfirm.Param
            {
                MstScoutEntity = LayerParam.MstScoutEntity,
                MstUnitEntity = PrevMstUnitEntity
            }, false, true, true, true).Forget();
    }

    private void CloseLayer()
    {
        UiLayerManager.CloseLayer(true).Forget();
    }
}
