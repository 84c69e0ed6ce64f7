/*
 * Shows the details of one unit from a list the caller passes in. The user can step through that
 * list, play the unit's animations and change the seasonal snow dome around it.
 * InitializePostLogic must run first: it keeps the list, the start index and the save data, loads
 * one icon per instrument type and wires every button once. ActivateLogic then redraws the text,
 * aura icons, unit model and season for the current index, and Next and Prev move that index and
 * call Activate again. Whether the save data owns the unit decides if it is drawn black, has its
 * stats masked and can use two of the animation buttons.
 */
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Triggers;
using DG.Tweening;
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Action = System.Action;
using Random = System.Random;

public class ULZukanUnitDetail : UiLayerWithSlide
{
    [SerializeField] private Button CloseButton;
    [SerializeField] private SkeletonGraphic SnowDomeAnim;
    [SerializeField] private GameObject UnitContainerObj;

    [SerializeField] private GameObject StatusMaskObj;

    //NameアイコンやRarity
    [SerializeField] private Image InstrumentIconImage;
    [SerializeField] private TextMeshProUGUI NameText;
    [SerializeField] private TextMeshProUGUI RarityText;

    //総戦力やDPS
    [SerializeField] private TextMeshProUGUI SummontCostText;
    [SerializeField] private TextMeshProUGUI SummontCoolTimeText;
    [SerializeField] private TextMeshProUGUI DpsText;
    [SerializeField] private TextMeshProUGUI HpText;
    [SerializeField] private TextMeshProUGUI AtkText;

    //説明
    [SerializeField] private TextMeshProUGUI Description;

    //tempオーラ
    [SerializeField] private UiNodeList UiAuraVsIconList;

    //Next、Prev
    [SerializeField] private Button NextButton;
    [SerializeField] private Button PrevButton;

    //スノードームにて、共通アニメーション。Standby、Walk、Knockback、Attack
    [SerializeField] private Button StandbyButton;
    [SerializeField] private Button WalkButton;
    [SerializeField] private Button KnockbackButton;
    [SerializeField] private Button AttackButton;

    //スノードームにて、Fall、Winter、Spring、Summer
    [SerializeField] private Button FallButton;
    [SerializeField] private Button WinterButton;
    [SerializeField] private Button SummerButton;
    [SerializeField] private Button SpringButton;

    /// <summary>
    /// Input for the layer: the units that can be browsed and the index of the one shown first. The
    /// start index is used as given, even when it points at a unit that browsing would skip.
    /// </summary>
    public class Param : UiLayerParameter
    {
        public List<MstUnitEntity> MstUnitEntities;
        public int UnitListIndex;
    }

    private List<MstUnitEntity> _unitEntities;
    private int _unitIndex;
    private SkeletonGraphic _unitSkeletonGraphic;
    /// <summary>
    /// Counts graphic loads so that only the newest load may place its model; ApplyUnitGraphic uses
    /// it.
    /// </summary>
    private int _unitGraphicRequest;
    private bool _unitOwned;
    /// <summary>
    /// Filled in InitializePostLogic with one entry per InstrumentType value, so a lookup by any
    /// unit's instrument type finds a key.
    /// </summary>
    private Dictionary<Enums.InstrumentType, Sprite> _instrumentIcons;

    private Param LayerParam;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;

    public int LayerNum { get; private set; }

    /// <summary>
    /// Each name reaches Spine through ToString, so it must match an animation name in the unit's
    /// skeleton data.
    /// </summary>
    public enum CommonAnims
    {
        Standby,
        Walk,
        Knockback,
        Attack
    }

    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        LayerParam = (Param)layerParam;
        _unitIndex = LayerParam.UnitListIndex;

        // ユニットデータ一覧を取得
        _unitEntities = LayerParam.MstUnitEntities;

        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();
        _instrumentIcons = new();

        // Each icon is loaded by the enum member's name and awaited in turn, so initialization
        // ends only after all of them have loaded.
        foreach (var instrumentType in Enum.GetValues(typeof(Enums.InstrumentType)).Cast<Enums.InstrumentType>())
        {
            _instrumentIcons[instrumentType] = (Sprite)await Resources.LoadAsync<Sprite>(Const.RESOURCE_INSTRUMENT_ICON_DIR + instrumentType.ToString());
        }

        // Listeners are added here and not in ActivateLogic, because ActivateLogic runs again on
        // every Next or Prev and would stack duplicate handlers.
        CloseButton.onClick.AddListener(() =>
        {
            CloseLayer();
        });
        NextButton.onClick.AddListener(Next);
        PrevButton.onClick.AddListener(Prev);
        StandbyButton.onClick.AddListener(Standby);
        WalkButton.onClick.AddListener(Walk);
        AttackButton.onClick.AddListener(Attack);
        KnockbackButton.onClick.AddListener(Knockback);
        FallButton.onClick.AddListener(Fall);
        WinterButton.onClick.AddListener(Winter);
        SummerButton.onClick.AddListener(Summer);
        SpringButton.onClick.AddListener(Spring);

        return UniRx.Unit.Default;
    }

    public override async UniTask<UniRx.Unit> ActivateLogic()
    {
        // 閉じるボタンを有効にする
        CloseButton.enabled = true;

        // A unit counts as owned when any save entry carries its master ID.
        bool unitOwned = saveData.UsrUnitList.FirstOrDefault(data => data.MstUnitId == _unitEntities[_unitIndex].Id) != null;
        var unitParam = GameModels.Unit.StatusCalculator.CalcUnitParameter(_unitEntities[_unitIndex], 1);
        // DPS is power divided by attack duration, rounded to the nearest integer; for example,
        // power 30 and duration 2 give 15. It is shown only for units whose attack type is Attack,
        // and the others show "-".
        int dps = Mathf.RoundToInt(unitParam.Power / _unitEntities[_unitIndex].AtkDuration);

        // The list is initialized on each activation before any icon is added. An icon is added
        // only for an aura value above zero, in a fixed order of blue, red, black and gold, each
        // as attack, defense and knock.
        UiAuraVsIconList.Initialize();
        if (unitParam.BlueAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueAttack, unitParam.BlueAttack);
        }

        if (unitParam.BlueDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueDefense, unitParam.BlueDefense);
        }

        if (unitParam.BlueKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueKnock, unitParam.BlueKnock);
        }

        if (unitParam.RedAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedAttack, unitParam.RedAttack);
        }

        if (unitParam.RedDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedDefense, unitParam.RedDefense);
        }

        if (unitParam.RedKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedKnock, unitParam.RedKnock);
        }

        if (unitParam.BlackAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackAttack, unitParam.BlackAttack);
        }

        if (unitParam.BlackDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackDefense, unitParam.BlackDefense);
        }

        if (unitParam.BlackKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackKnock, unitParam.BlackKnock);
        }

        if (unitParam.GoldAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldAttack, unitParam.GoldAttack);
        }

        if (unitParam.GoldDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldDefense, unitParam.GoldDefense);
        }

        if (unitParam.GoldKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldKnock, unitParam.GoldKnock);
        }

        // This call is not awaited, so the text below is filled while the model loads. Until the
        // load ends, _unitSkeletonGraphic is null, and the animation buttons log an error and do
        // nothing.
        ApplyUnitGraphic(unitOwned).Forget();

        InstrumentIconImage.sprite = _instrumentIcons[_unitEntities[_unitIndex].InstrumentType];
        
        var localization = SingletonMonoBehaviour<LocalizationManager>.Instance;
        NameText.text = _unitEntities[_unitIndex].Name;
        SummontCostText.text = _unitEntities[_unitIndex].Cost.ToString();
        // Cool time is shown with one decimal and a localized seconds suffix; for example, 3
        // becomes "3.0" followed by the localized "sec".
        SummontCoolTimeText.text = _unitEntities[_unitIndex].CoolTime.ToString("F1") + localization.Localize("sec");
        DpsText.text = _unitEntities[_unitIndex].AttackType == Enums.AttackType.Attack ? dps.ToString() : "-";
        HpText.text = unitParam.HP.ToString();
        AtkText.text = unitParam.Power.ToString();
        // Rank indexes both the rank text table and the rank color table, so it must be a valid
        // key in each.
        RarityText.text = Const.UNIT_RANK_TEXT[_unitEntities[_unitIndex].Rank];
        RarityText.color = Const.UNIT_RANK_COLOR[_unitEntities[_unitIndex].Rank];
        // Appends the localized target kind in parentheses to the attack value; for example, 120
        // with multiple targets becomes "120(" plus the localized "Range" plus ")".
        AtkText.text += _unitEntities[_unitIndex].AtkTargetType == Enums.AttackTargetType.Multiple ? "(" + localization.Localize("Range") + ")" : "(" + localization.Localize("Single") + ")";
        Description.text = _unitEntities[_unitIndex].Description;

        // For units not owned, the status area is covered and Attack and Knockback are disabled,
        // while Standby and Walk stay usable.
        StatusMaskObj.SetActive(!unitOwned);
        AttackButton.enabled = unitOwned;
        KnockbackButton.enabled = unitOwned;

        // Starts from the unit's own season; the season buttons change it only until the next
        // activation.
        SetSeason(_unitEntities[_unitIndex].Season);

        return UniRx.Unit.Default;
    }

    private async UniTask<UniRx.Unit> ApplyUnitGraphic(bool unitOwned)
    {
        //親の中身を消去
        foreach (Transform child in UnitContainerObj.transform)
        {
            Destroy(child.gameObject);
        }
        _unitSkeletonGraphic = null;

        // Each call takes a new number, and after the await the model is placed only if no later
        // call has started. If Next is tapped twice quickly, the first load holds 1 while the
        // counter is 2, so its result is dropped. A missing prefab leaves the container empty.
        var request = ++_unitGraphicRequest;
        var unitObj = await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + _unitEntities[_unitIndex].Id.ToString());
        if (!unitObj.IsUnityNull() && request == _unitGraphicRequest)
        {
            var obj = Instantiate((GameObject)unitObj, UnitContainerObj.transform);
            _unitSkeletonGraphic = obj.GetComponent<SkeletonGraphic>();

            if (!unitOwned)
            {
                // Unowned units are tinted black as a silhouette.
                _unitSkeletonGraphic.color = Color.black;
            }
        }

        return UniRx.Unit.Default;
    }

    private void Next()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap, 1f);
        _unitIndex = GetNextSeq(_unitIndex);
        Activate().Forget();
    }

    private void Prev()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap, 1f);
        _unitIndex = GetPrevSeq(_unitIndex);
        Activate().Forget();
    }

    /// <summary>
    /// Moves forward one place and wraps past the end to 0. It then recurses past any unit whose
    /// unlock stage is set above 0 and not yet cleared. With 5 units and index 4, the next index is
    /// 0, and if unit 0 is locked it goes on to 1.
    /// </summary>
    private int GetNextSeq(int seq)
    {
        seq++;
        if (_unitEntities.Count <= seq)
        {
            seq = 0;
        }

        if (_unitEntities[seq].UnlockCondStageId > 0 && !StageModel.CheckStageClearedFlag(saveData, _unitEntities[seq].UnlockCondStageId))
        {
            seq = GetNextSeq(seq);
        }

        return seq;
    }

    /// <summary>
    /// Mirrors GetNextSeq: steps back, wraps from below 0 to the last index, and skips locked units
    /// the same way.
    /// </summary>
    private int GetPrevSeq(int seq)
    {
        seq--;
        if (seq < 0)
        {
            seq = _unitEntities.Count - 1;
        }

        if (_unitEntities[seq].UnlockCondStageId > 0 && !StageModel.CheckStageClearedFlag(saveData, _unitEntities[seq].UnlockCondStageId))
        {
            seq = GetPrevSeq(seq);
        }

        return seq;
    }

    private void Attack()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap, 1f);

        if (_unitSkeletonGraphic == null)
        {
            Debug.LogError("SkeletonAnimation was null.");
            return;
        }

        // Plays Attack once on track 0. Resetting to the setup pose right after keeps bone
        // positions from the previous animation from carrying over, and the Complete handler then
        // returns the unit to a looping Standby.
        var entry = _unitSkeletonGraphic.AnimationState.SetAnimation(0, CommonAnims.Attack.ToString(), false);
        _unitSkeletonGraphic.Skeleton.SetToSetupPose();

        entry.Complete += OnShotAnimComplete;
    }

    /// <summary>
    /// Shared by Attack and Knockback: once the one-shot animation finishes, Standby loops on track
    /// 0 again.
    /// </summary>
    private void OnShotAnimComplete(TrackEntry trackEntry)
    {
        _unitSkeletonGraphic.AnimationState.SetAnimation(0, CommonAnims.Standby.ToString(), true);
    }

    private void Standby()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap, 1f);

        if (_unitSkeletonGraphic == null)
        {
            Debug.LogError("SkeletonAnimation was null.");
            return;
        }

        _unitSkeletonGraphic.AnimationState.SetAnimation(0, CommonAnims.Standby.ToString(), true);
        _unitSkeletonGraphic.Skeleton.SetToSetupPose();
    }

    private void Knockback()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap, 1f);

        if (_unitSkeletonGraphic == null)
        {
            Debug.LogError("SkeletonAnimation was null.");
            return;
        }

        var entry = _unitSkeletonGraphic.AnimationState.SetAnimation(0, CommonAnims.Knockback.ToString(), false);
        _unitSkeletonGraphic.Skeleton.SetToSetupPose();
        entry.Complete += OnShotAnimComplete;
    }

    private void Walk()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap, 1f);

        if (_unitSkeletonGraphic == null)
        {
            Debug.LogError("SkeletonAnimation was null.");
            return;
        }

        _unitSkeletonGraphic.AnimationState.SetAnimation(0, CommonAnims.Walk.ToString(), true);
        _unitSkeletonGraphic.Skeleton.SetToSetupPose();
    }

    private void Fall()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap, 1f);
        SetSeason(Enums.Season.Fall);
    }

    private void Winter()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap, 1f);
        SetSeason(Enums.Season.Winter);
    }

    private void Spring()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap, 1f);
        SetSeason(Enums.Season.Spring);
    }

    private void Summer()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap, 1f);
        SetSeason(Enums.Season.Summer);
    }

    private void SetSeason(Enums.Season seasons)
    {
        //前の情報をリセットする
        SnowDomeAnim.AnimationState.ClearTrack(0);
        SnowDomeAnim.AnimationState.ClearTrack(1);
        SnowDomeAnim.AnimationState.ClearTrack(2);

        // The skin is chosen by the season's enum name, so each Season member needs a skin with
        // the same name.
        SnowDomeAnim.Skeleton.SetSkin(seasons.ToString());
        // Track 0 plays the awake animation once, then the loop queued behind it with no delay;
        // tracks 1 and 2 loop from the start.
        SnowDomeAnim.AnimationState.SetAnimation(0, "0_Awake", false);
        SnowDomeAnim.AnimationState.AddAnimation(0, "0_Loop", true, 0);
        SnowDomeAnim.AnimationState.SetAnimation(1, "1_GlassKiraKira", true);
        SnowDomeAnim.AnimationState.SetAnimation(2, "2_Loop", true);
        SnowDomeAnim.Skeleton.SetToSetupPose();
    }

    /// <summary>
    /// As async void it cannot be awaited, so ActivateLogic goes on while each node initializes.
    /// </summary>
    private async void AddAuraVsIcon(Enums.VsAuraType vsAuraType, float ratio)
    {
        var uiAuraIconNode = (UiAuraIconNode)UiAuraVsIconList.AddAndGetNode();
        await uiAuraIconNode.Initialize(new UiAuraIconNode.Params()
        {
            ratio = ratio,
            vsAuraType = vsAuraType
        });
    }

    private void CloseLayer()
    {
        // The snow dome camera is scaled to zero before the layer closes.
        SingletonMonoBehaviour<SnowDomeCamera>.Instance.SetCameraScale(Vector3.zero);
        UiLayerManager.CloseLayer(true).Forget();
    }
}
