/*
 * Fills one scout result card for a unit. Initialize computes the unit's stats with
 * StatusCalculator at level plus limit-break count. It then writes rank, name, level, cost, cool
 * time, DPS, HP, attack, guard and penetration, adds one aura icon for each positive aura value,
 * and starts loading the unit prefab from Resources without waiting for it. For a duplicate that
 * is not maxed, it recomputes the stats one step lower and shows the differences as gains.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Veldarex.Ixveto.Utility;
using TMPro;
using UniRx;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
using Unit = GameModels.Unit;

public class UiScoutResultUnitNode : UiNodeBase
{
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
    [SerializeField]
    private Image InstrumentIconImage;
    [SerializeField]
    public Button SelectButton;
    private UsrUnit _usrUnit;
    private MstUnitEntity _mstUnitEntity;

    public Params NodeInfo { get; private set; } = null;

    public class Params
    {
        /// <summary>
        /// When nonzero, and the unit was not already at max limit break, one is added to the
        /// stored LimitBreak.
        /// </summary>
        public int SeqFromZero;
        public MstUnitEntity MstUnitEntity;
        public UsrUnit UsrUnit;
        public bool GotNow;
        public bool UnitLBWasMax;
        public Sprite InstrumentIconImage = null;
        public ULScoutResult.RollbackType RollbackType;
    }
    public async UniTask<UniRx.Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;
        _usrUnit = NodeInfo.UsrUnit;
        _mstUnitEntity = NodeInfo.MstUnitEntity;

        int lBCnt = 0;
        int level = 1;

        Unit.Parameter parameter;

        // Without a user unit the card shows level 1 with no abilities, and lBCnt stays 0.
        if (_usrUnit == null)
        {
            level = 1;
            parameter = Unit.StatusCalculator.CalcUnitParameter(_mstUnitEntity, level, null);    // null: no Ability
        }
        else
        {
            level = _usrUnit.Level;

            // Example: with stored LimitBreak 2, a result at SeqFromZero 0 shows 2, while a later
            // result that was not maxed shows 3.
            if (NodeInfo.SeqFromZero != 0 && !NodeInfo.UnitLBWasMax)
            {
                lBCnt = _usrUnit.LimitBreak + 1;
            }
            else
            {
                lBCnt = _usrUnit.LimitBreak;
            }

            // Level and limit breaks are summed into one level argument. Level 10 with lBCnt 3 is
            // calculated at 13.
            parameter = Unit.StatusCalculator.CalcUnitParameter(_mstUnitEntity, level + lBCnt, _usrUnit.MstAbilityIdList);
        }

        // Power divided by attack duration, rounded. Power 300 with AtkDuration 2 gives 150.
        int dps = Mathf.RoundToInt(parameter.Power / _mstUnitEntity.AtkDuration);

        // vsAura
        {
            // Resets the icon list before adding. Icons are added in a fixed order: blue, red,
            // black, then gold, each as attack, defense and knock.
            UiAuraVsIconList.Initialize();

            if (parameter.BlueAttack > 0)
                AddAuraVsIcon(Enums.VsAuraType.BlueAttack, parameter.BlueAttack);

            if (parameter.BlueDefense > 0)
                AddAuraVsIcon(Enums.VsAuraType.BlueDefense, parameter.BlueDefense);

            if (parameter.BlueKnock > 0)
                AddAuraVsIcon(Enums.VsAuraType.BlueKnock, parameter.BlueKnock);

            if (parameter.RedAttack > 0)
                AddAuraVsIcon(Enums.VsAuraType.RedAttack, parameter.RedAttack);

            if (parameter.RedDefense > 0)
                AddAuraVsIcon(Enums.VsAuraType.RedDefense, parameter.RedDefense);

            if (parameter.RedKnock > 0)
                AddAuraVsIcon(Enums.VsAuraType.RedKnock, parameter.RedKnock);

            if (parameter.BlackAttack > 0)
                AddAuraVsIcon(Enums.VsAuraType.BlackAttack, parameter.BlackAttack);

            if (parameter.BlackDefense > 0)
                AddAuraVsIcon(Enums.VsAuraType.BlackDefense, parameter.BlackDefense);

            if (parameter.BlackKnock > 0)
                AddAuraVsIcon(Enums.VsAuraType.BlackKnock, parameter.BlackKnock);

            if (parameter.GoldAttack > 0)
                AddAuraVsIcon(Enums.VsAuraType.GoldAttack, parameter.GoldAttack);

            if (parameter.GoldDefense > 0)
                AddAuraVsIcon(Enums.VsAuraType.GoldDefense, parameter.GoldDefense);

            if (parameter.GoldKnock > 0)
                AddAuraVsIcon(Enums.VsAuraType.GoldKnock, parameter.GoldKnock);
        }

        // Forget lets the prefab load finish after Initialize returns, so the text fields are
        // filled before the graphic appears.
        ApplyUnitGraphic().Forget();

        var lm = SingletonMonoBehaviour<LocalizationManager>.Instance;
        // Rank indexes both the text and the colour tables, so both must cover every rank value.
        RankText.text = Const.UNIT_RANK_TEXT[_mstUnitEntity.Rank];
        RankText.color = Const.UNIT_RANK_COLOR[_mstUnitEntity.Rank];
        NameText.text = _mstUnitEntity.Name;
        LevelText.text = level.ToString();
        LimitBreakBox.SetActive(lBCnt > 0);
        LimitBreakText.text = lBCnt.ToString();
        SummontCostText.text = _mstUnitEntity.Cost.ToString();
        SummontCoolTimeText.text = _mstUnitEntity.CoolTime.ToString("F1") + lm.Localize("sec");
        // Units whose AttackType is not Attack show "-" in place of a DPS figure.
        DpsText.text = _mstUnitEntity.AttackType == Enums.AttackType.Attack ? dps.ToString() : "-";
        HpText.text = parameter.HP.ToString();
        AtkText.text = parameter.Power.ToString();
        AtkText.text += (_mstUnitEntity.AtkTargetType == Enums.AttackTargetType.Multiple) ? "(" + lm.Localize("Range") + ")" : "(" + lm.Localize("Single") + ")";
        Description.text = _mstUnitEntity.Description;

        // Defense is a fraction shown as a floored percent, so 0.255 shows as 25%. At zero, both
        // the text and the icon drop to half alpha. Penetration below uses the same rules.
        var enGuard = new Color(0.1f, 0.22f, 0.38f, 1f);
        enGuard.a = (parameter.Defense > 0 ? 1f : 0.5f);
        UnitPrevGuardText.color = enGuard;
        UnitPrevGuardText.text = Mathf.FloorToInt(parameter.Defense * 100).ToString() + "%";
        UnitPrevGuardIcon.color = parameter.Defense > 0 ? Color.white : new Color(1f, 1f, 1f, 0.5f);

        var enPenetration = new Color(0.1f, 0.22f, 0.38f, 1f);
        enPenetration.a = (parameter.Penetration > 0 ? 1f : 0.5f);
        UnitPrevPenetrationText.color = enPenetration;
        UnitPrevPenetrationText.text = Mathf.FloorToInt(parameter.Penetration * 100).ToString() + "%";
        UnitPrevPenetrationIcon.color = parameter.Penetration > 0 ? Color.white : new Color(1f, 1f, 1f, 0.5f);

        // IsUnityNull also treats a destroyed sprite as absent. With no icon, the Image keeps
        // whatever enabled state it already had.
        if (!NodeInfo.InstrumentIconImage.IsUnityNull())
        {
            InstrumentIconImage.sprite = NodeInfo.InstrumentIconImage;
            InstrumentIconImage.enabled = true;
        }

        NewTextObj.SetActive(NodeInfo.GotNow);

        // Checked in this order: a maxed unit shows MAX, a new unit shows blank gains, and any
        // other unit shows the gain from one limit break.
        if (NodeInfo.UnitLBWasMax)
        {
            LimitBreakUpText.text = "MAX";
            Hp_UpText.text = "";
            Atk_UpText.text = "";
            Dps_UpText.text = "";
        }
        else if (NodeInfo.GotNow)
        {
            Hp_UpText.text = "";
            Atk_UpText.text = "";
            Dps_UpText.text = "";
        }
        else
        {
            // Runs only when the unit was neither maxed nor new, and reads
            // _usrUnit.MstAbilityIdList. Example: level 10 with lBCnt 3 compares stats at 13 with
            // stats at 12.
            Unit.Parameter prevParameter = Unit.StatusCalculator.CalcUnitParameter(_mstUnitEntity, level + lBCnt - 1, _usrUnit.MstAbilityIdList);
            var prevDps = Mathf.RoundToInt(prevParameter.Power / _mstUnitEntity.AtkDuration);

            LimitBreakUpText.text = "↑ 1";
            Hp_UpText.text = "↑ " + (parameter.HP - prevParameter.HP).ToString();
            Atk_UpText.text = "↑ " + (parameter.Power - prevParameter.Power).ToString();
            // The DPS gain is left blank for non-Attack units, matching the "-" shown in DpsText.
            Dps_UpText.text = _mstUnitEntity.AttackType == Enums.AttackType.Attack ? "↑ " + (dps - prevDps).ToString() : "";
        }

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// async void means Initialize does not wait for the node's setup to finish.
    /// </summary>
    private async void AddAuraVsIcon(Enums.VsAuraType vsAuraType, float ratio)
    {
        var node = (UiAuraIconNode)UiAuraVsIconList.AddAndGetNode();
        var nodeParam = new UiAuraIconNode.Params { ratio = ratio, vsAuraType = vsAuraType };
        await node.Initialize(nodeParam);
    }

    /// <summary>
    /// Destroys the old children, loads "UIUnit_" plus the unit Id from RESOURCE_UIUNIT_DIR and
    /// places the result under UnitContainerObj.
    /// </summary>
    private async UniTask<UniRx.Unit> ApplyUnitGraphic()
    {
        foreach (Transform child in UnitContainerObj.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        var request = Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + _mstUnitEntity.Id);
        await request;
        GameObject gameObj = (GameObject)request.asset;
        // If no prefab exists at that path, the container is left empty.
        if (!gameObj.IsUnityNull())
        {
            GameObject.Instantiate(gameObj, UnitContainerObj.transform);
        }

        return UniRx.Unit.Default;
    }
}
