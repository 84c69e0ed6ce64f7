/*
 * Fills one party summary card for an owned unit from its master entity and the player's unit
 * record. Initialize first blanks and dims every field, then computes the unit's parameters from
 * level plus limit break and its ability list. It adds one aura icon per positive aura value,
 * builds the ability text and total score, and fills the cost, level, guard and penetration
 * readouts. Face and instrument icons load from Resources. Rank selects the extra frame and slot
 * sprite: 2 picks the SR art, and 3 or higher picks the UR art.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Text;
using Cysharp.Threading.Tasks;
using UniRx;
using Unity.VisualScripting;

public class UiPartySummaryUnitNode : UiNodeBase
{
    [SerializeField] private Image UnitIconImage;
    [SerializeField] private TextMeshProUGUI CostText;
    [SerializeField] private TextMeshProUGUI LevelText;
    [SerializeField] private TextMeshProUGUI LimitBreakText;
    [SerializeField] private TextMeshProUGUI UnitScore;
    [SerializeField] private GameObject LimitBreakIcon;
    [SerializeField] private Image GuardIcon;
    [SerializeField] private TextMeshProUGUI GuardText;
    [SerializeField] private Image PenetrationIcon;
    [SerializeField] private TextMeshProUGUI PenetrationText;
    [SerializeField] private TextMeshProUGUI AbilityText;
    [SerializeField] private Image InstrumentIconImage;
    [SerializeField] private UiNodeList UiAuraVsIconList;
    [SerializeField] public GameObject AddUrFrame_SR;
    [SerializeField] public GameObject AddUrFrame_UR;
    [SerializeField] private Image UnitSlotImage;
    [SerializeField] public Sprite UnitSlot_SR;
    [SerializeField] public Sprite UnitSlot_UR;

    public Params NodeInfo { get; private set; }

    private MstUnitEntity mstUnitEntity;
    private UsrUnit usrUnit;
    private MasterDataManager _masterDataManager;

    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;

        mstUnitEntity = NodeInfo.MstUnitEntity;
        usrUnit = NodeInfo.UsrUnit;

        _masterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;

        if (!AddUrFrame_SR.IsUnityNull())
        {
            // With a null entity the lifted comparison is false, so the frame is hidden.
            AddUrFrame_SR.SetActive(NodeInfo.MstUnitEntity?.Rank == 2);
        }
        if (!AddUrFrame_UR.IsUnityNull())
        {
            AddUrFrame_UR.SetActive(NodeInfo.MstUnitEntity?.Rank >= 3);
        }

        // Everything starts blank or half transparent. Icons are enabled again only when their
        // sprite loads, so a missing sprite leaves them hidden.
        UnitIconImage.enabled = false;
        InstrumentIconImage.enabled = false;
        CostText.text = "";
        LevelText.text = "";
        LimitBreakText.text = "";
        AbilityText.text = "";

        LimitBreakIcon.SetActive(false);
        PenetrationIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        GuardIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);

        // ステータス計算
        var parameter =
            GameModels.Unit.StatusCalculator.CalcUnitParameter(mstUnitEntity, usrUnit.Level + usrUnit.LimitBreak,
                usrUnit.MstAbilityIdList);

        // オーラVSのステータスを描画
        UiAuraVsIconList.Initialize();

        // The order of these checks fixes the icon order: blue, red, black, then gold, each as
        // attack, defense, knock. A value of zero or less adds no icon.
        if (parameter.BlueAttack > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueAttack, parameter.BlueAttack);
        }

        if (parameter.BlueDefense > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueDefense, parameter.BlueDefense);
        }

        if (parameter.BlueKnock > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueKnock, parameter.BlueKnock);
        }

        if (parameter.RedAttack > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedAttack, parameter.RedAttack);
        }

        if (parameter.RedDefense > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedDefense, parameter.RedDefense);
        }

        if (parameter.RedKnock > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedKnock, parameter.RedKnock);
        }

        if (parameter.BlackAttack > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackAttack, parameter.BlackAttack);
        }

        if (parameter.BlackDefense > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackDefense, parameter.BlackDefense);
        }

        if (parameter.BlackKnock > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackKnock, parameter.BlackKnock);
        }

        if (parameter.GoldAttack > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldAttack, parameter.GoldAttack);
        }

        if (parameter.GoldDefense > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldDefense, parameter.GoldDefense);
        }

        if (parameter.GoldKnock > 0.0f)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldKnock, parameter.GoldKnock);
        }

        // Each ability becomes one coloured line. A Ratio of 0.155 floors to 15 and reads "Name +
        // 15%", coloured by Const.ABILITY_TEXT_COLOR indexed by Rarity. Every line, including the
        // last, ends in <br>.
        var abilityEntities = AbilityModel.GetAbilityEntities(usrUnit.MstAbilityIdList);
        var abilityNames = "";
        foreach (var e in abilityEntities)
        {
            var sb = new StringBuilder();
            sb.Append(e.Name).Append(" + ")
                .Append(Mathf.FloorToInt(e.Ratio * 100.0f)).Append("%");
            abilityNames += Utility.SetTMProColorTag(sb.ToString(), Const.ABILITY_TEXT_COLOR[e.Rarity]);
            abilityNames += "<br>";
        }

        var calcUnitScore = GameModels.Unit.StatusCalculator.CalcTotalScore(parameter, mstUnitEntity);

        CostText.text = mstUnitEntity.Cost.ToString();
        LevelText.text = usrUnit.Level.ToString();
        // Limit break 0 leaves the text blank and hides its icon.
        LimitBreakText.text = usrUnit.LimitBreak > 0 ? usrUnit.LimitBreak.ToString() : "";
        LimitBreakIcon.SetActive(usrUnit.LimitBreak > 0);
        AbilityText.text = abilityNames;
        UnitScore.text = calcUnitScore.ToString();

        // Dark blue text at full alpha when Defense is positive, half alpha otherwise. The
        // percentage is floored, so Defense 0.255 shows "25%".
        var guardTextColor = new Color(0.1f, 0.22f, 0.38f, 1.0f);
        guardTextColor.a = (parameter.Defense > 0.0f ? 1.0f : 0.5f);
        GuardText.color = guardTextColor;
        GuardText.text = new StringBuilder()
            .Append(Mathf.FloorToInt(parameter.Defense * 100.0f).ToString())
            .Append("%")
            .ToString();
        // Matches the half-transparent white set during the reset when there is no defense.
        GuardIcon.color = (parameter.Defense > 0.0f) ? Color.white : new Color(1.0f, 1.0f, 1.0f, 0.5f);

        var penetrationTextColor = new Color(0.1f, 0.22f, 0.38f, 1.0f);
        penetrationTextColor.a = (parameter.Penetration > 0.0f ? 1.0f : 0.5f);
        PenetrationText.color = penetrationTextColor;
        PenetrationText.text = new StringBuilder()
            .Append(Mathf.FloorToInt(parameter.Penetration * 100.0f).ToString())
            .Append("%")
            .ToString();
        PenetrationIcon.color =
            (parameter.Penetration > 0.0f) ? Color.white : new Color(1.0f, 1.0f, 1.0f, 0.5f);

        // These async methods contain no await, so each runs to completion inside the call. Forget
        // only discards the finished result.
        LoadAndInstantiateFaceIcon(NodeInfo.MstUnitEntity.Id).Forget();
        LoadAndInstantiateInstrumentIcon(NodeInfo.MstUnitEntity.InstrumentType).Forget();

        // Ranks below 2 and unassigned sprites leave the slot image's existing sprite untouched.
        if (NodeInfo.MstUnitEntity?.Rank == 2 && !UnitSlot_SR.IsUnityNull())
        {
            UnitSlotImage.sprite = UnitSlot_SR;
        }
        else if (NodeInfo.MstUnitEntity?.Rank >= 3 && !UnitSlot_UR.IsUnityNull())
        {
            UnitSlotImage.sprite = UnitSlot_UR;
        }

        return Unit.Default;
    }

    /// <summary>
    /// ユニット顔アイコンをロード＆インスタンス化
    /// </summary>
    private async UniTask<Unit> LoadAndInstantiateFaceIcon(int mstUnitId)
    {
        if (UnitIconImage == null)
        {
            return Unit.Default;
        }

        // 画像をロードしてユニットNodeに設定
        Sprite iconSprite =
            Resources.Load<Sprite>(Const.RESOURCE_UI_UNITICON_DIR + "UnitIcon_" + mstUnitId);
        if (iconSprite != null)
        {
            UnitIconImage.sprite = iconSprite;
            UnitIconImage.SetNativeSize();
            UnitIconImage.enabled = true;
        }

        return Unit.Default;
    }

    /// <summary>
    /// 楽器アイコンをロード＆インスタンス化
    /// </summary>
    private async UniTask<Unit> LoadAndInstantiateInstrumentIcon(Enums.InstrumentType instrumentType)
    {
        if (UnitIconImage == null)
        {
            return Unit.Default;
        }

        // 画像をロードしてユニットNodeに設定
        Sprite iconSprite =
            Resources.Load<Sprite>(Const.RESOURCE_INSTRUMENT_ICON_DIR + instrumentType.ToString());
        if (iconSprite != null)
        {
            InstrumentIconImage.sprite = iconSprite;
            InstrumentIconImage.enabled = true;
        }

        return Unit.Default;
    }

    /// <summary>
    /// NodeListにオーラVS持っていた場合のアイコンを追加
    /// ※簡易的な読み込みのためLoadAndInstantiate系は使わない
    /// </summary>
    private async void AddAuraVsIcon(Enums.VsAuraType vsAuraType, float ratio)
    {
        // The node is added before the await, so icons take list positions in call order. Because
        // the method is async void, callers cannot wait for Initialize to finish.
        var auraIcon = (UiAuraIconNode)UiAuraVsIconList.AddAndGetNode();
        var nodeInfo = new UiAuraIconNode.Params
        {
            ratio = ratio,
            vsAuraType = vsAuraType,
        };

        await auraIcon.Initialize(nodeInfo);
    }

    public class Params
    {
        public UsrUnit UsrUnit;
        public MstUnitEntity MstUnitEntity;
    }
}
