/*
 * Shows the unit granted by a select scout draw, with its stats and, for a duplicate draw, the
 * gain from the extra limit break. InitializePostLogic caches the parameter built by
 * ULSelectScoutConfirm and wires the close button. ActivateLogic then computes stats at the
 * combined level Level + LimitBreak and fills the aura icons, text fields and guard and
 * penetration values, and it starts loading the unit graphic. GotNow and UnitLBWasMax decide
 * whether increments are shown at all. When they are, they come from a second calculation at one
 * combined level lower.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using System;
using TMPro;
using UniRx;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
using Unit = GameModels.Unit;

public class ULSelectScoutResult : UiLayerWithSlide
{
    [SerializeField]
    private Button CloseButton;

    [SerializeField]
    private GameObject NewTextObj;

    [SerializeField]
    private GameObject UnitContainerObj;

    [SerializeField]
    private TextMeshProUGUI RankText;

    [SerializeField]
    private TextMeshProUGUI NameText;

    [SerializeField]
    private TextMeshProUGUI LevelText;

    [SerializeField]
    private GameObject LimitBreakBox;

    [SerializeField]
    private TextMeshProUGUI LimitBreakText;

    [SerializeField]
    private TextMeshProUGUI LimitBreakUpText;

    [SerializeField]
    private TextMeshProUGUI SummontCostText;

    [SerializeField]
    private TextMeshProUGUI SummontCoolTimeText;

    [SerializeField]
    private TextMeshProUGUI DpsText;

    [SerializeField]
    private TextMeshProUGUI Dps_UpText;

    [SerializeField]
    private TextMeshProUGUI HpText;

    [SerializeField]
    private TextMeshProUGUI Hp_UpText;

    [SerializeField]
    private TextMeshProUGUI AtkText;

    [SerializeField]
    private TextMeshProUGUI Atk_UpText;

    [SerializeField]
    private TextMeshProUGUI Description;

    [SerializeField]
    private UiNodeList UiAuraVsIconList;

    [SerializeField]
    private Image UnitPrevGuardIcon;

    [SerializeField]
    private TextMeshProUGUI UnitPrevGuardText;

    [SerializeField]
    private Image UnitPrevPenetrationIcon;

    [SerializeField]
    private TextMeshProUGUI UnitPrevPenetrationText;

    private UsrUnit _usrUnit;

    private MstUnitEntity _mstUnitEntity;

    public int LayerNum { get; private set; }

    /// <summary>
    /// GotNow marks a first acquisition and UnitLBWasMax a duplicate draw at the limit break cap;
    /// at most one of them is set by the confirm layer.
    /// </summary>
    public class Param : UiLayerParameter
    {
        public UsrUnit UsrUnit;
        public MstUnitEntity MstUnitEntity;
        public bool GotNow = false;
        public bool UnitLBWasMax = false;
    }

    private Param LayerParam;

    private UiLayerManager UiLayerManager;

    private MasterDataManager MasterDataManager;

    private UsrSaveData saveData;

    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        LayerParam = (Param)layerParam;
        _usrUnit = LayerParam.UsrUnit;
        _mstUnitEntity = LayerParam.MstUnitEntity;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        MasterDataManager = MasterDataManager.Instance;
        saveData = SaveDataManager.Instance.GetUsrSaveData();

        // BT
        CloseButton.onClick.AddListener(() => CloseLayer());

        return UniRx.Unit.Default;
    }

    public override async UniTask<UniRx.Unit> ActivateLogic()
    {
        // SE再生
        SEManager.Instance.Play(SEManager.RegularSE.OK2);

        // レベルに応じて上がったステータスを表示
        var unitParameterNow = Unit.StatusCalculator.CalcUnitParameter(_mstUnitEntity, _usrUnit.Level + _usrUnit.LimitBreak);
        // Each limit break counts as one level here, so Level 10 with LimitBreak 2 is calculated
        // at 12. DPS is Power divided by AtkDuration, rounded to the nearest integer; for example,
        // Power 150 and AtkDuration 2 give 75.
        var dpsNow = Mathf.RoundToInt(unitParameterNow.Power / _mstUnitEntity.AtkDuration);

        // One icon is added for each aura value above zero, in a fixed order: blue, red, black,
        // gold, each with attack, defense and knock.
        UiAuraVsIconList.Initialize();
        if (unitParameterNow.BlueAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueAttack, unitParameterNow.BlueAttack);
        }

        if (unitParameterNow.BlueDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueDefense, unitParameterNow.BlueDefense);
        }

        if (unitParameterNow.BlueKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueKnock, unitParameterNow.BlueKnock);
        }

        if (unitParameterNow.RedAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedAttack, unitParameterNow.RedAttack);
        }

        if (unitParameterNow.RedDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedDefense, unitParameterNow.RedDefense);
        }

        if (unitParameterNow.RedKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedKnock, unitParameterNow.RedKnock);
        }

        if (unitParameterNow.BlackAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackAttack, unitParameterNow.BlackAttack);
        }

        if (unitParameterNow.BlackDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackDefense, unitParameterNow.BlackDefense);
        }

        if (unitParameterNow.BlackKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackKnock, unitParameterNow.BlackKnock);
        }

        if (unitParameterNow.GoldAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldAttack, unitParameterNow.GoldAttack);
        }

        if (unitParameterNow.GoldDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldDefense, unitParameterNow.GoldDefense);
        }

        if (unitParameterNow.GoldKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldKnock, unitParameterNow.GoldKnock);
        }

        // Not awaited, so the text fields below are filled while the prefab is still loading.
        ApplyUnitGraphic().Forget();

        var localMgr = LocalizationManager.Instance;

        // Rank is used directly as an index into both arrays, so it must be within their bounds.
        RankText.text = Const.UNIT_RANK_TEXT[_mstUnitEntity.Rank];
        RankText.color = Const.UNIT_RANK_COLOR[_mstUnitEntity.Rank];

        NameText.text = _mstUnitEntity.Name;
        LevelText.text = _usrUnit.Level.ToString();

        // 突破レベルが1以上だったら突破情報をだす
        LimitBreakBox.SetActive(_usrUnit.LimitBreak > 0);
        // Set even when the box is hidden because LimitBreak is 0.
        LimitBreakText.text = _usrUnit.LimitBreak.ToString();

        SummontCostText.text = _mstUnitEntity.Cost.ToString();
        // Formatted with one decimal, so 2.5 shows as "2.5" followed by the localized "sec"
        // suffix.
        SummontCoolTimeText.text = _mstUnitEntity.CoolTime.ToString("F1") + localMgr.Localize("sec");
        // Units whose attack type is not Attack show "-" instead of a DPS value.
        DpsText.text = _mstUnitEntity.AttackType == Enums.AttackType.Attack ? dpsNow.ToString() : "-";
        HpText.text = unitParameterNow.HP.ToString();
        AtkText.text = unitParameterNow.Power.ToString();
        // Appends a localized "Range" suffix for multiple-target attacks, otherwise "Single", each
        // in parentheses.
        AtkText.text += _mstUnitEntity.AtkTargetType == Enums.AttackTargetType.Multiple ? "(" + localMgr.Localize("Range") + ")" : "(" + localMgr.Localize("Single") + ")";
        Description.text = _mstUnitEntity.Description;

        // A dark blue text color whose alpha is halved below when the value is zero, so zero
        // values appear dimmed.
        var prevSupportValueColorDark = new Color(0.1f, 0.22f, 0.38f, 1);

        prevSupportValueColorDark.a = unitParameterNow.Defense > 0 ? 1.0f : 0.5f;
        UnitPrevGuardText.color = prevSupportValueColorDark;
        // The ratio is scaled to percent and floored: 0.125 shows as "12%".
        UnitPrevGuardText.text = Mathf.FloorToInt(unitParameterNow.Defense * 100).ToString() + "%";
        UnitPrevGuardIcon.color = unitParameterNow.Defense > 0 ? Color.white : new Color(1, 1, 1, 0.5f);

        prevSupportValueColorDark.a = unitParameterNow.Penetration > 0 ? 1.0f : 0.5f;
        UnitPrevPenetrationText.color = prevSupportValueColorDark;
        UnitPrevPenetrationText.text = Mathf.FloorToInt(unitParameterNow.Penetration * 100).ToString() + "%";
        UnitPrevPenetrationIcon.color = unitParameterNow.Penetration > 0 ? Color.white : new Color(1, 1, 1, 0.5f);

        NewTextObj.SetActive(LayerParam.GotNow);

        // At the cap, only "MAX" is shown and all stat increments are blank. A first acquisition
        // also leaves them blank, and any other draw shows the gain.
        if (LayerParam.UnitLBWasMax)
        {
            // 突破が最大のやつを引いた時
            LimitBreakUpText.text = "MAX";
            Hp_UpText.text = "";
            Atk_UpText.text = "";
            Dps_UpText.text = "";
        }
        else
        {
            if (LayerParam.GotNow)
            {
                // 初めてそのユニットを引いた時
                Hp_UpText.text = "";
                Atk_UpText.text = "";
                Dps_UpText.text = "";
            }
            else
            {
                // ステータス更新
                var unitParameterOld = Unit.StatusCalculator.CalcUnitParameter(_mstUnitEntity, _usrUnit.Level + _usrUnit.LimitBreak - 1);
                // Uses the combined level minus one, matching the single limit break the confirm
                // layer added. For example, Level 10 with LimitBreak 3 compares stats at 13
                // against 12.
                var dpsOld = Mathf.RoundToInt(unitParameterOld.Power / _mstUnitEntity.AtkDuration);

                // Always 1, because one draw adds exactly one limit break.
                LimitBreakUpText.text = "↑ " + 1;
                Hp_UpText.text = "↑ " + (unitParameterNow.HP - unitParameterOld.HP).ToString();
                Atk_UpText.text = "↑ " + (unitParameterNow.Power - unitParameterOld.Power).ToString();
                // The DPS gain is shown only for the Attack type, in line with DpsText above.
                Dps_UpText.text = _mstUnitEntity.AttackType == Enums.AttackType.Attack ? "↑ " + (dpsNow - dpsOld).ToString() : "";
            }
        }

        CloseButton.enabled = true;

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Declared async void, so the callers in ActivateLogic do not wait for each icon node to
    /// finish initializing.
    /// </summary>
    private async void AddAuraVsIcon(Enums.VsAuraType vsAuraType, float ratio)
    {
        UiAuraIconNode uiIconNode = (UiAuraIconNode)UiAuraVsIconList.AddAndGetNode();
        var param = new UiAuraIconNode.Params();
        param.ratio = ratio;
        param.vsAuraType = vsAuraType;
        await uiIconNode.Initialize(param);
    }

    /// <summary>
    /// Clears the container, loads the prefab at Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + id (for
    /// example, id 105 gives "UIUnit_105"), and instantiates it under the container.
    /// </summary>
    private async UniTask<UniRx.Unit> ApplyUnitGraphic()
    {
        // スキンバリーション含めすでにあるアニメーションをキル
        foreach (Transform child in UnitContainerObj.transform)
        {
            // Unity's Destroy takes effect at the end of the frame, so old children remain until
            // then.
            UnityEngine.Object.Destroy(child.gameObject);
        }

        var request = Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + _mstUnitEntity.Id.ToString());
        await request;

        var currentUnitGo = (GameObject)request.asset;
        // If no prefab exists at that path, nothing is instantiated and the container stays empty.
        if (!currentUnitGo.IsUnityNull())
        {
            // 子オブジェクトからロードしたユニットのアニメーションをそのまま呼び出す
            UnityEngine.Object.Instantiate(currentUnitGo, UnitContainerObj.transform);
        }

        return UniRx.Unit.Default;
    }

    private void CloseLayer()
    {
        // Passes 3 to CloseLayer, whereas the confirm layer's close button calls it with no
        // argument.
        UiLayerManager.CloseLayer(3).Forget();
    }
}
