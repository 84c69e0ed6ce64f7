/*
 * Runs a party-editing screen that shows the current party's unit and support-card slots next to
 * lists of the owned units and cards not yet placed, and writes every change back to the user save
 * data. InitializePostLogic caches icons and wires the fixed buttons once. ActivateLogic then
 * rebuilds all nodes, dictionaries and listeners from save data for the party numbered by
 * CurrentPartySeq. Four selection fields (unit slot, listed unit, support slot, listed card) drive
 * outlines, the preview boxes and whether the change and remove buttons work. Every edit changes
 * the save data, saves, zeroes the selections, reruns ActivateLogic and then reselects a slot, so
 * the screen always reflects what was saved.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;
using System;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using DG.Tweening;
using GameModels.Unit;
using Veldarex.Ixveto.Utility;
using UnityEngine.Localization.Settings;
using Unit = GameModels.Unit;

/// <summary>
/// ユニットを編集する画面。
/// </summary>
public class ULPartyUnitEdit : UiLayerWithSlide
{
    /// <summary>ユニットのボタン一覧</summary>
    [SerializeField]
    public List<UiUnitNode> _unitButtons = null;

    /// <summary>味方の位置入れ替えボタン。</summary>
    [SerializeField]
    private List<ChangePartyUnitOrder> _changeUnitOrderButtons = null;

    /// <summary>サポーターカードのボタン一覧</summary>
    [SerializeField]
    private List<UiPtEditSupportNode> _supButtons = null;

    /// <summary>全ユニットリスト。</summary>
    [SerializeField]
    public UiNodeList UiUnitListComponent = null;

    /// <summary>全サポートカードリスト。</summary>
    [SerializeField]
    private UiNodeList UiSupportCardListComponent = null;

    /// <summary>編成スコア。</summary>
    [SerializeField]
    private TextMeshProUGUI PartScoreText = null;

    /// <summary>入替ボタンイメージ。</summary>
    [SerializeField]
    private Image SwapButtonImage = null;
    /// <summary>
    /// Label of the change button; UpdateEnableChangeButton sets its alpha to 1 or 0.5 and keeps
    /// its RGB.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI SwapPartyButtonLabel = null;
    /// <summary>
    /// Sprite put on SwapButtonImage when a slot and a list entry of the same kind are both
    /// selected; DisabledButtonImage is used otherwise.
    /// </summary>
    [SerializeField]
    private Sprite EnabledButtonImage = null;
    [SerializeField]
    private Sprite DisabledButtonImage = null;

    /// <summary>削除ボタン。</summary>
    [SerializeField]
    private Image RemoveButtonImage = null;
    /// <summary>
    /// Label of the remove button; UpdateEnableRemoveButton sets its alpha to 1 or 0.5 along with
    /// RemoveButtonImage.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI RemovePartyButtonLabel = null;

    // ====================================================================
    // UnitPreviewBox
    // ====================================================================
    /// <summary>編成リストレイヤー</summary>
    [SerializeField]
    private GameObject ULPartySummaryPrefab = null;

    /// <summary>ユニットレベルアップ</summary>
    [SerializeField]
    private GameObject ULUnitLevelUpPrefab = null;

    [SerializeField]
    private GameObject PrevBoxOutPos = null;

    /// <summary>
    /// Root of the unit preview; DisplayUnitPreview activates it and HideUnitPreview deactivates
    /// it.
    /// </summary>
    [SerializeField]
    private GameObject UnitPrevBox = null;

    /// <summary>UIUnit表示時のコンテナ</summary>
    [SerializeField]
    private GameObject UnitPrevUnitContainer = null;

    /// <summary>
    /// Text and color come from the Const.UNIT_RANK_TEXT and Const.UNIT_RANK_COLOR tables, indexed
    /// by the unit's Rank.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI UniPrevRankText = null;

    [SerializeField]
    private TextMeshProUGUI UnitPrevName = null;

    [SerializeField]
    private TextMeshProUGUI UnitPrevLevel = null;
    [SerializeField]
    private TextMeshProUGUI UnitPrevScore = null;

    /// <summary>リミブレ表示本番</summary>
    [SerializeField]
    private GameObject LimitBreakBox = null;

    [SerializeField]
    private TextMeshProUGUI LimitBreakText = null;

    [SerializeField]
    private TextMeshProUGUI UnitPrevCost = null;
    [SerializeField]
    private TextMeshProUGUI UnitPrevCT = null;
    [SerializeField]
    private TextMeshProUGUI UnitPrevHP = null;
    [SerializeField]
    private TextMeshProUGUI UnitPrevATK = null;
    /// <summary>
    /// Shows power divided by attack duration for units whose AttackType is Attack, and "-" for
    /// every other attack type.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI UnitPrevDPS = null;
    [SerializeField]
    private TextMeshProUGUI UnitPrevDesc = null;

    /// <summary>
    /// White when the computed Defense is above zero, half-transparent at zero, and fully clear
    /// while the preview is hidden.
    /// </summary>
    [SerializeField]
    private Image UnitPrevGuardIcon = null;
    [SerializeField]
    private TextMeshProUGUI UnitPrevGuardText = null;
    [SerializeField]
    private Image UnitPrevPenetrationIcon = null;
    [SerializeField]
    private TextMeshProUGUI UnitPrevPenetrationText = null;

    /// <summary>
    /// Cleared on each unit preview and then given one node for each aura value above zero.
    /// </summary>
    [SerializeField]
    private UiNodeList UiAuraVsIconList = null;

    [SerializeField]
    private Image UnitPrevInstrumentIcon = null;

    /// <summary>
    /// Enabled only while a unit preview is filled in, because OpenUnitLevelUp passes on the unit
    /// held in PrevMstUnitEntity and PrevUsrUnit.
    /// </summary>
    [SerializeField]
    private Button UnitLevelUpBtn = null;

    [SerializeField]
    private Button PartySummaryBtn = null;

    // ====================================================================
    // BoxPreview - Support Card
    // ====================================================================
    [SerializeField]
    private GameObject SuppCardPrevBox = null;
    /// <summary>
    /// Gets the cached icon of the previewed card and is resized to the sprite's native size.
    /// </summary>
    [SerializeField]
    private Image SuppPrevImage = null;
    [SerializeField]
    private TextMeshProUGUI SuppPrevName = null;
    [SerializeField]
    private TextMeshProUGUI SuppPrevCT = null;
    [SerializeField]
    private TextMeshProUGUI SuppPrevDesc = null;

    // ====================================================================
    // Bottom Button
    // ====================================================================
    [SerializeField]
    private Button ChangePartyBtn1 = null;
    /// <summary>
    /// Each of the five numbered buttons calls ChangeParty with its own number; ActivateLogic
    /// disables the button of the party on show.
    /// </summary>
    [SerializeField]
    private Button ChangePartyBtn2 = null;
    [SerializeField]
    private Button ChangePartyBtn3 = null;
    [SerializeField]
    private Button ChangePartyBtn4 = null;
    [SerializeField]
    private Button ChangePartyBtn5 = null;
    /// <summary>
    /// The arrow buttons step one party from CurrentPartySeq; ActivateLogic disables Left on party
    /// 1 and Right on party 5.
    /// </summary>
    [SerializeField]
    private Button ChangePartyBtnRight = null;
    [SerializeField]
    private Button ChangePartyBtnLeft = null;
    /// <summary>
    /// Commits the current selection through ChangePartyUnitOrSupp; it only works when a slot and a
    /// list entry of the same kind are both selected.
    /// </summary>
    [SerializeField]
    private Button ChangePartyUnitButton = null;
    // 非活性化するために使用する
    [SerializeField]
    private Button FilterButton = null;
    [SerializeField]
    private Button SortButton = null;
    // 削除
    [SerializeField]
    private Button RemoveFromPartyButton = null;
    [SerializeField]
    private Button CloseButton = null;

    [SerializeField]
    private Dictionary<Enums.InstrumentType, GameObject> instIconPrefabDictionary;
    [SerializeField] private SymphonyIcons _symphonyIcons;
    /// <summary>
    /// Slot nodes keyed by 1-based slot number; holds empty slots too, but a slot whose saved unit
    /// can't be resolved is left out.
    /// </summary>
    Dictionary<int, UiUnitNode> PartyUnitNodeList = new Dictionary<int, UiUnitNode>();
    /// <summary>
    /// Currently selected unit slot number; 0 means none is selected.
    /// </summary>
    int SelectedPartyUnitNodeSeqNum = 0;
    /// <summary>
    /// Support slot nodes keyed by 1-based slot number, built the same way as PartyUnitNodeList.
    /// </summary>
    Dictionary<int, UiPtEditSupportNode> PartySuppNodeList = new Dictionary<int, UiPtEditSupportNode>();
    /// <summary>
    /// Currently selected support slot number; 0 means none is selected.
    /// </summary>
    int SelectedPartySupportNodeSeqNum = 0;

    /// <summary>
    /// List nodes keyed by UsrUnitId; only holds units that are not in the current party.
    /// </summary>
    Dictionary<int, UiUnitNode> AllUnitNodeList = new Dictionary<int, UiUnitNode>();
    /// <summary>
    /// UsrUnitId chosen in the list; 0 means none is selected.
    /// </summary>
    int SelectedUsrUnitId = 0;
    /// <summary>
    /// List nodes keyed by MstSupportCardId; only holds cards that are not in the current party.
    /// </summary>
    Dictionary<int, UiPtEditSupportNode> AllSupportNodeList = new Dictionary<int, UiPtEditSupportNode>();
    /// <summary>
    /// MstSupportCardId chosen in the card list; 0 means none is selected.
    /// </summary>
    int SelectedSupportId = 0;


    /// <summary>レイヤー番号</summary>
    public int LayerNum { get; private set; }

    /// <summary>UILayerManager</summary>
    private UiLayerManager UiLayerManager = null;
    private MasterDataManager MasterDataManager = null;

    /// <summary>パーティユニットのセーブデータ</summary>
    private UsrParty UsrParty = null;

    /// <summary>楽器のアイコンのキャッシュデータ。ゲーム起動中はオブジェクトを保持することで無駄なメモリ確保を防止する。</summary>
    private Dictionary<Enums.InstrumentType, Sprite> _instrumentIcons = null;

    /// <summary>サポーターカードのアイコンのキャッシュデータ。ゲーム起動中はオブジェクトを保持することで無駄なメモリ確保を防止する。</summary>
    private Dictionary<int, Sprite> _suppCardIcons = null;

    /// <summary>セーブデータ。</summary>
    private UsrSaveData saveData = null;


    /// <summary>ユニットボタンの表示用キャプション</summary>
    private List<string> UnitKeyList = new List<string>() {"T", "R", "E", "W", "G", "F", "D", "S"};
    /// <summary>
    /// Indexed by support slot position, so it needs at least as many entries as _supButtons;
    /// UnitKeyList needs as many entries as _unitButtons in the same way.
    /// </summary>
    private List<string> SuppKeyList = new List<string>() {"5", "4"};

    /// <summary>
    /// Tint for party buttons that can't be pressed; only the alpha differs from _btnEnabledColor.
    /// </summary>
    private Color _btnDisabledColor = new Color(1,1,1,0.5f);
    private Color _btnEnabledColor = new Color(1, 1, 1, 1.0f);
    /// <summary>
    /// Set for the whole of ChangeParty so that clicks arriving before the save and the rebuild
    /// finish are ignored.
    /// </summary>
    private bool _changingParty; // パーティ切り替えの更新中
    /// <summary>
    /// The unit on show in the preview, or null. OpenUnitLevelUp reads it, ActivateLogic shows it
    /// again after a rebuild, and DisplayUnitPreview uses it to drop a graphic load that finishes
    /// too late.
    /// </summary>
    private MstUnitEntity PrevMstUnitEntity = null;
    private UsrUnit PrevUsrUnit = null;

    /// <summary>初期化</summary>
    /// <seealso cref="UiLayerWithSlide.Initialize"/>
    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        // =====================================================
        // 初期化
        // =====================================================
        // レイヤー番号を確認
        this.UiLayerManager = uiLayerManager;
        // The layer number is kept so other code can read it through LayerNum.
        this.LayerNum = layerNum;

        // マスターデータ管理マネージャーを取得
        this.MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;

        // Loads one sprite for every InstrumentType value, using the directory constant plus the
        // enum name as the Resources path.
        _instrumentIcons = new Dictionary<Enums.InstrumentType, Sprite>();
        foreach (Enums.InstrumentType instType in Enum.GetValues(typeof(Enums.InstrumentType)).Cast<Enums.InstrumentType>())
        {
            _instrumentIcons[instType] = Resources.Load<Sprite>(Const.RESOURCE_INSTRUMENT_ICON_DIR + instType.ToString());
        }

        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        // Keyed by MstSupportCardId for every card the user owns; a duplicate id in
        // UsrSupportCards would make Add throw.
        _suppCardIcons = new Dictionary<int, Sprite>();
        foreach (var usrSuppCard in saveData.UsrSupportCards)
        {
            _suppCardIcons.Add(usrSuppCard.MstSupportCardId, Resources.Load<Sprite>(Const.RESOURCE_SUPPORT_ICON_DIR + "SupportIcon_" + usrSuppCard.MstSupportCardId));
        }

        // Both preview boxes start hidden, so nothing is shown until something is selected.
        HideUnitPreview();
        HideSuppCardPreview();
        // =====================================================
        // レベルアップ
        // =====================================================
        UnitLevelUpBtn.onClick.AddListener(OpenUnitLevelUp);

        // =====================================================
        // 閉じる
        // =====================================================
        CloseButton.onClick.AddListener(() => { CloseLayer(); });
        // onClick takes synchronous handlers, so each async call is started and left to run with
        // Forget.
        ChangePartyBtn1.onClick.AddListener(() => ChangeParty(1).Forget());
        ChangePartyBtn2.onClick.AddListener(() => ChangeParty(2).Forget());
        ChangePartyBtn3.onClick.AddListener(() => ChangeParty(3).Forget());
        ChangePartyBtn4.onClick.AddListener(() => ChangeParty(4).Forget());
        ChangePartyBtn5.onClick.AddListener(() => ChangeParty(5).Forget());
        // Only the relative step happens here; ChangeParty rejects a target outside 1 to 5.
        ChangePartyBtnRight.onClick.AddListener(() => NextParty().Forget());
        ChangePartyBtnLeft.onClick.AddListener(() => PreviousParty().Forget());
        PartySummaryBtn.onClick.AddListener(OpenPartySummary);
        // The current selections are read when the button is clicked, not when the listener is
        // added.
        ChangePartyUnitButton.onClick.AddListener(() => ChangePartyUnitOrSupp(SelectedPartyUnitNodeSeqNum, SelectedPartySupportNodeSeqNum, SelectedUsrUnitId, SelectedSupportId).Forget());
        // The list ids are left at their default of 0, which makes ChangeParty*FromList remove the
        // selected slot's entry instead of replacing it.
        RemoveFromPartyButton.onClick.AddListener(() => ChangePartyUnitOrSupp(SelectedPartyUnitNodeSeqNum, SelectedPartySupportNodeSeqNum).Forget());
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Rebuilds the whole screen for the current party. It runs when the layer activates and again
    /// after every edit, party switch and reorder, so everything here must be safe to repeat.
    /// </summary>
    public override async UniTask<UniRx.Unit> ActivateLogic()
    {
        // =====================================================
        // ボタン有効化
        // =====================================================
        FilterButton.enabled = true;
        // Undoes DeactivateLogic, which turns these buttons off.
        RemoveFromPartyButton.enabled = true;
        CloseButton.enabled = true;
        // =====================================================
        // パーティボタン
        // =====================================================
        EnablePartyChangeButton(ChangePartyBtn1);
        // Every party button is enabled first and then the current party's one is disabled, so a
        // disabled state left by the party shown before is cleared.
        EnablePartyChangeButton(ChangePartyBtn2);
        EnablePartyChangeButton(ChangePartyBtn3);
        EnablePartyChangeButton(ChangePartyBtn4);
        EnablePartyChangeButton(ChangePartyBtn5);
        EnablePartyChangeButton(ChangePartyBtnRight);
        EnablePartyChangeButton(ChangePartyBtnLeft);
        // 現在のパーティを非活性
        switch (saveData.CurrentPartySeq) {
            case 1:
                // 非活性
                DisablePartyChangeButton(ChangePartyBtn1);
                DisablePartyChangeButton(ChangePartyBtnLeft);
                break;
            case 2:
                DisablePartyChangeButton(ChangePartyBtn2);
                break;
            case 3:
                DisablePartyChangeButton(ChangePartyBtn3);
                break;
            case 4:
                DisablePartyChangeButton(ChangePartyBtn4);
                break;
            case 5:
                DisablePartyChangeButton(ChangePartyBtn5);
                DisablePartyChangeButton(ChangePartyBtnRight);
                break;
            default:
                break;
        }

        // =====================================================
        // 選択肢と選択値をリセット
        // =====================================================
        PartyUnitNodeList = new Dictionary<int, UiUnitNode>();
        AllUnitNodeList = new Dictionary<int, UiUnitNode>();
        // ユニットのセーブデータを分析して、パーティを表示
        PartySuppNodeList = new Dictionary<int, UiPtEditSupportNode>();
        AllSupportNodeList = new Dictionary<int, UiPtEditSupportNode>();

        // A CurrentPartySeq beyond the number of saved parties is logged, the layer is closed and
        // the rebuild stops.
        if (saveData.UsrBattlePartyList.Count < saveData.CurrentPartySeq) {
            Debug.LogError("Invalid UsrPartySeq found: " + saveData.CurrentPartySeq);
            UiLayerManager.CloseLayer(false).Forget();
            return UniRx.Unit.Default;
        }

        // The unit previewed before the rebuild is looked up again by id, so its preview shows the
        // data now in the save.
        if (this.PrevUsrUnit != null)
        {
            // 直近情報のプレビュー
            await DisplayUnitPreview(this.PrevUsrUnit.UsrUnitId);
        }

        this.UsrParty = saveData.UsrBattlePartyList.FirstOrDefault(data => data.UsrPartySeq == saveData.CurrentPartySeq);

        // =====================================================
        // 味方パーティユニット表示
        // =====================================================
        int partyScore = 0;
        // One slot per unit button; slot i + 1 shows the i-th id of PartyUnitIdList when there is
        // one. Example: 3 ids and 8 buttons fill slots 1 to 3 and leave slots 4 to 8 empty.
        int maxSlotCount = _unitButtons.Count;
        List<int> notAddTargetIds = new List<int>();
        for (int i = 0; i < maxSlotCount; i++)
        {
            int partyUnitSeq = i + 1;
            if (this.UsrParty.PartyUnitIdList.Count >= partyUnitSeq)
            {
                // UsrUnitId
                UsrUnit usrUnit = saveData.UsrUnitList.FirstOrDefault(data => data.UsrUnitId == this.UsrParty.PartyUnitIdList[i]);
                // An id missing from UsrUnitList is logged and skipped, so that slot gets no entry
                // in PartyUnitNodeList.
                if (usrUnit == null)
                {
                    Debug.LogError("Detected unknown UsrUnitId in party unit list : " + this.UsrParty.PartyUnitIdList[i] + ".");
                    continue;
                }

                MstUnitEntity mstUnit = MasterDataManager.MstUnit.GetEntityFromId(usrUnit.MstUnitId);
                if (mstUnit == null)
                {
                    Debug.LogError("Detected unknown MstUnitId in party unit list : " + usrUnit.MstUnitId + ".");
                    continue;
                }

                UiUnitNode unitNode = _unitButtons[i];
                await unitNode.Initialize(new UiUnitNode.Params()
                {
                    MstUnitId = usrUnit.MstUnitId,
                    UsrUnitId = usrUnit.UsrUnitId,
                    Cost = mstUnit.Cost,
                    InstrumentIconImage = _instrumentIcons[mstUnit.InstrumentType],
                    MstUnitEntity = mstUnit,
                    ShortcutKey = UnitKeyList[i],
                });
                // The same button objects are used on every rebuild, so old listeners are removed
                // first; without this each click would select the slot once per earlier rebuild.
                unitNode.SelectUnitButton.onClick.RemoveAllListeners();
                // partyUnitSeq is declared inside the loop, so each lambda keeps its own slot
                // number.
                unitNode.SelectUnitButton.onClick.AddListener(() => SelectPartyUnit(partyUnitSeq).Forget());
                PartyUnitNodeList.Add(partyUnitSeq, unitNode);

                // Party members are recorded so that the full list below leaves them out.
                notAddTargetIds.Add(usrUnit.UsrUnitId);

                // Level plus limit break is passed as the level used for stats. Example: level 10
                // with limit break 2 is computed as 12, and that unit's score is added to the
                // party total.
                Unit.Parameter statusData = StatusCalculator.CalcUnitParameter(mstUnit, usrUnit.Level + usrUnit.LimitBreak, usrUnit.MstAbilityIdList);
                partyScore += StatusCalculator.CalcTotalScore(statusData, mstUnit);
            }
            else
            {
                UiUnitNode unitNode = _unitButtons[i];
                await unitNode.Initialize(new UiUnitNode.Params()
                {
                    ShortcutKey = UnitKeyList[i],
                });
                unitNode.SelectUnitButton.onClick.RemoveAllListeners();
                unitNode.SelectUnitButton.onClick.AddListener(() => SelectPartyUnit(partyUnitSeq).Forget());
                PartyUnitNodeList.Add(partyUnitSeq, unitNode);
            }
        }
        PartScoreText.text = partyScore.ToString();

        // 位置入れ替えボタンの初期化
        int CurrentPartyUnitNodeSeqNum = 1;
        foreach (var partyChangeButton in _changeUnitOrderButtons)
        {
            // A slot counts as set only if it has a node with a UsrUnitId above zero. For slot 1,
            // HavePrevSlot checks key 0, which is never added, so it is false.
            var nodeInfo = new ChangePartyUnitOrder.Params()
            {
                PartySeq = CurrentPartyUnitNodeSeqNum,
                UnitSet = this.PartyUnitNodeList.ContainsKey(CurrentPartyUnitNodeSeqNum) && this.PartyUnitNodeList[CurrentPartyUnitNodeSeqNum].NodeInfo.UsrUnitId > 0,
                HaveNextSlot = this.PartyUnitNodeList.ContainsKey(CurrentPartyUnitNodeSeqNum + 1) && this.PartyUnitNodeList[CurrentPartyUnitNodeSeqNum + 1].NodeInfo.UsrUnitId > 0,
                HavePrevSlot = this.PartyUnitNodeList.ContainsKey(CurrentPartyUnitNodeSeqNum - 1) && this.PartyUnitNodeList[CurrentPartyUnitNodeSeqNum - 1].NodeInfo.UsrUnitId > 0,
            };
            partyChangeButton.Initialize(nodeInfo);
            // These buttons are reused on each rebuild as well, so stale listeners are cleared
            // before new ones are added.
            partyChangeButton.RightButton.onClick.RemoveAllListeners();
            partyChangeButton.LeftButton.onClick.RemoveAllListeners();
            // Left swaps with the next slot (seq + 1) and Right with the previous one (seq - 1);
            // ChangePartyUnitOrder ignores a target beyond the filled slots.
            partyChangeButton.LeftButton.onClick.AddListener(() => ChangePartyUnitOrder(nodeInfo.PartySeq, nodeInfo.PartySeq + 1).Forget());
            partyChangeButton.RightButton.onClick.AddListener(() => ChangePartyUnitOrder(nodeInfo.PartySeq, nodeInfo.PartySeq - 1).Forget());
            ++CurrentPartyUnitNodeSeqNum;
        }

        // =====================================================
        // 全ユニット表示
        // =====================================================
        UiUnitListComponent.Initialize();
        // Units are listed in the order returned by UnitModel.GetUsrUnitByLevelDesc.
        List<UsrUnit> allUsrUnitList = Unit.UnitModel.GetUsrUnitByLevelDesc();
        int usrUnitCount = allUsrUnitList.Count;
        for (int i = 0; i < usrUnitCount; i++) {
            UsrUnit usrUnit = allUsrUnitList[i];
            MstUnitEntity mstUnit = MasterDataManager.MstUnit.GetEntityFromId(usrUnit.MstUnitId);
            if (mstUnit == null) {
                Debug.LogError("Detected unknown MstUnitId in UsrUnitList : " + allUsrUnitList[i] + ".");
                continue;
            }

            // Party追加対象はスキップ
            if (notAddTargetIds.Contains(usrUnit.UsrUnitId)) {
                continue;
            }

            UiUnitNode unitNode = UiUnitListComponent.AddAndGetNode() as UiUnitNode;
            await unitNode.Initialize(new UiUnitNode.Params() {
                MstUnitId = usrUnit.MstUnitId,
                UsrUnitId = usrUnit.UsrUnitId,
                Cost = mstUnit.Cost,
                InstrumentIconImage = _instrumentIcons[mstUnit.InstrumentType],
                MstUnitEntity = mstUnit
            });

            unitNode.SelectUnitButton.onClick.AddListener(() => SelectUnitList(usrUnit.UsrUnitId).Forget());
            // Keyed by UsrUnitId, so SelectUnitList can find the node to outline from the id
            // alone.
            AllUnitNodeList.Add(usrUnit.UsrUnitId, unitNode);
        }

        // =====================================================
        // 味方サポーターリスト表示
        // =====================================================
        int maxSlotSuppCount = _supButtons.Count;
        List<int> notAddSuppIds = new List<int>();
        for (int i = 0; i < maxSlotSuppCount; i++)
        {
            int partySuppSeq = i + 1;
            // 編成済みのサポーターを表示
            if (this.UsrParty.UsrSupportCardList.Count >= partySuppSeq)
            {
                // The party stores cards by master id, so the owned card is found by matching
                // MstSupportCardId.
                UsrSupportCard usrSuppCard = saveData.UsrSupportCards.FirstOrDefault(data => data.MstSupportCardId == UsrParty.UsrSupportCardList[i].MstSupportCardId);
                if (usrSuppCard == null)
                {
                    Debug.LogError("Detected unknown usrSupportCardId in party : " + UsrParty.UsrSupportCardList[i].MstSupportCardId);
                    continue;
                }
                MstSupportCardEntity mstSuppCard = MasterDataManager.MstSupportCard.GetEntityFromId(usrSuppCard.MstSupportCardId);
                if (mstSuppCard == null)
                {
                    Debug.LogError("Detected unknown MstSupportCardId in supportCardList : " + UsrParty.UsrSupportCardList[i].MstSupportCardId);
                    continue;
                }

                UiPtEditSupportNode supportNode = _supButtons[i];
                await supportNode.Initialize(new UiPtEditSupportNode.Params() {
                    SuppCardId = usrSuppCard.MstSupportCardId, 
                    SuppCardIconImage = _suppCardIcons[usrSuppCard.MstSupportCardId],
                    ShortcutKey = SuppKeyList[i],
                });

                supportNode.SelectSupportButton.onClick.RemoveAllListeners();
                supportNode.SelectSupportButton.onClick.AddListener(() => SelectPartySupp(partySuppSeq).Forget());
                PartySuppNodeList.Add(partySuppSeq, supportNode);

                // Placed cards are recorded so the full card list below leaves them out.
                notAddSuppIds.Add(usrSuppCard.MstSupportCardId);
            } else
            {
                UiPtEditSupportNode supportNode = _supButtons[i];
                await supportNode.Initialize(new UiPtEditSupportNode.Params() {
                    ShortcutKey = SuppKeyList[i],
                });
                supportNode.SelectSupportButton.onClick.RemoveAllListeners();
                supportNode.SelectSupportButton.onClick.AddListener(() => SelectPartySupp(partySuppSeq).Forget());
                PartySuppNodeList.Add(partySuppSeq, supportNode);
            }
        }

        // =====================================================
        // 全サポーター表示
        // =====================================================
        UiSupportCardListComponent.Initialize();
        int coundUsrSupportCardCount = saveData.UsrSupportCards.Count;
        for (int i = 0; i < coundUsrSupportCardCount; i++) {
            UsrSupportCard usrSuppCard = saveData.UsrSupportCards[i];
            MstSupportCardEntity mstSuppCard = MasterDataManager.MstSupportCard.GetEntityFromId(usrSuppCard.MstSupportCardId);
            if (mstSuppCard == null) {
                Debug.LogError("Detected unknown MstSuppCardId in UsrSupportCards : " + saveData.UsrSupportCards[i] + ".");
                continue;
            }

            // Party追加対象はスキップ
            if (notAddSuppIds.Contains(usrSuppCard.MstSupportCardId)) {
                continue;
            }

            UiPtEditSupportNode supportNode = UiSupportCardListComponent.AddAndGetNode() as UiPtEditSupportNode;
            await supportNode.Initialize(new UiPtEditSupportNode.Params() {
                SuppCardId = usrSuppCard.MstSupportCardId, 
                SuppCardIconImage = _suppCardIcons[usrSuppCard.MstSupportCardId],
            });

            supportNode.SelectSupportButton.onClick.AddListener(() => SelectSuppList(usrSuppCard.MstSupportCardId).Forget());
            AllSupportNodeList.Add(usrSuppCard.MstSupportCardId, supportNode);

        }

        // =====================================================
        // 使われているすべての楽器の表示
        // =====================================================
        List<Enums.InstrumentType> instList = new List<Enums.InstrumentType>();
        Dictionary<Enums.InstrumentType, MstInstrumentEntity> instDictionary = new Dictionary<Enums.InstrumentType, MstInstrumentEntity>();
        // Master instruments keyed by type; a duplicate Type in the master data would make Add
        // throw.
        foreach (var mstInst in MasterDataManager.MstInstrument.Entities)
        {
            instDictionary.Add(mstInst.Type, mstInst);
        }
        foreach (var item in PartyUnitNodeList)
        {
            MstUnitEntity MstUnitEntity = item.Value.NodeInfo.MstUnitEntity;
            if (MstUnitEntity == null || MstUnitEntity.InstrumentType == Enums.InstrumentType.None || instList.Contains(MstUnitEntity.InstrumentType))
            {
                continue;
            }
            instList.Add(MstUnitEntity.InstrumentType);
        }
        await _symphonyIcons.InitializeForPtEdit(instIconPrefabDictionary, instList, instDictionary);
        return UniRx.Unit.Default;
    }

    /// <summary>無効化処理</summary>
    public override async UniTask<UniRx.Unit> DeactivateLogic() {
        // Turns these buttons off while the layer is not active; ActivateLogic turns them back on.
        FilterButton.enabled = false;
        RemoveFromPartyButton.enabled = false;
        CloseButton.enabled = false;
        return UniRx.Unit.Default;
    }


    async UniTask<UniRx.Unit> OpenUnitDetail(int usrUnitId)
    {

        // SE再生
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// 編成中のユニットの順番を入れ替える
    /// </summary>
    /// <param name="partyUnitSeq"></param>
    /// <param name="swapTargetSeq"></param>
    /// <returns></returns>
    async UniTask<UniRx.Unit> ChangePartyUnitOrder(int partyUnitSeq, int swapTargetSeq)
    {
        // Both slot numbers must point at filled slots. Example: with 3 units, a request to swap
        // slot 3 with slot 4 returns without any change.
        if (UsrParty.PartyUnitIdList.Count < partyUnitSeq || UsrParty.PartyUnitIdList.Count < swapTargetSeq) {
            return UniRx.Unit.Default;
        }

        SEManager.Instance.Play(SEManager.RegularSE.Tap);

        // Swaps the two UsrUnitIds in place in the saved party list before saving.
        int swapTargetUnitId = UsrParty.PartyUnitIdList[swapTargetSeq - 1];
        int partyUnitId = UsrParty.PartyUnitIdList[partyUnitSeq - 1];
        UsrParty.PartyUnitIdList[partyUnitSeq - 1] = swapTargetUnitId;
        UsrParty.PartyUnitIdList[swapTargetSeq - 1] = partyUnitId;

        await SaveDataManager.Instance.SaveUsrData();
        // The target slot is kept and the selection is zeroed before the rebuild, so
        // SelectPartyUnit sees a new slot and outlines it instead of toggling it off. Example:
        // moving slot 2 to slot 3 leaves slot 3 selected with the moved unit previewed.
        SelectedPartyUnitNodeSeqNum = swapTargetSeq;
        int partySeqNum = SelectedPartyUnitNodeSeqNum;
        SelectedPartyUnitNodeSeqNum = 0;
        SelectedUsrUnitId = 0;
        await ActivateLogic();
        await SelectPartyUnit(partySeqNum, false);

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// パーティ枠を選択
    /// </summary>
    /// <param name="partyUnitSeq"></param>
    /// <returns></returns>
    public async UniTask<UniRx.Unit> SelectPartyUnit(int partyUnitSeq, bool withSE = true, bool withPrev = true)
    {
        // SE再生
        if (withSE)
        {
            SEManager.Instance.Play(SEManager.RegularSE.Tap);
        }

        // A unit selection and a support selection never exist together, so any support selection
        // is cleared first.
        ClearSuppCardSelected();

        if (SelectedPartyUnitNodeSeqNum != partyUnitSeq)
        {
            if (SelectedPartyUnitNodeSeqNum > 0 && PartyUnitNodeList.ContainsKey(SelectedPartyUnitNodeSeqNum))
            {
                PartyUnitNodeList[SelectedPartyUnitNodeSeqNum].UpdateSelectedOutline(false).Forget();
            }
            if (partyUnitSeq > 0 && PartyUnitNodeList.ContainsKey(partyUnitSeq))
            {
                PartyUnitNodeList[partyUnitSeq].UpdateSelectedOutline(true).Forget();
            }
            SelectedPartyUnitNodeSeqNum = partyUnitSeq;

            // Empty slots don't replace the preview, so a unit picked from the list first stays
            // previewed when SelectUnitList selects an empty slot for it.
            if (withPrev && PartyUnitNodeList[partyUnitSeq].NodeInfo.UsrUnitId > 0)
            {
                await DisplayUnitPreview(PartyUnitNodeList[partyUnitSeq].NodeInfo.UsrUnitId);
            }
        } else if (SelectedPartyUnitNodeSeqNum > 0 )
        {
            PartyUnitNodeList[SelectedPartyUnitNodeSeqNum].UpdateSelectedOutline(false).Forget();
            SelectedPartyUnitNodeSeqNum = 0;
            HideUnitPreview();
        }

        // After any selection change the change, remove and reorder buttons are brought in line
        // with the new selection.
        UpdateEnableChangeButton();
        UpdateEnableRemoveButton();
        foreach (var partyChangeButton in _changeUnitOrderButtons)
        {
            partyChangeButton.UpdateView(SelectedPartyUnitNodeSeqNum);
        }

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// 全ユニットのリストを選択
    /// </summary>
    /// <param name="usrUnitId"></param>
    private async UniTask<UniRx.Unit> SelectUnitList(int usrUnitId, bool withSE = true, bool withPrev = true)
    {
        // SE再生
        if (withSE)
        {
            SEManager.Instance.Play(SEManager.RegularSE.Tap);
        }

        ClearSuppCardSelected();

        if (SelectedUsrUnitId != usrUnitId) {
            if (SelectedUsrUnitId > 0 && AllUnitNodeList.ContainsKey(SelectedUsrUnitId)) {
                AllUnitNodeList[SelectedUsrUnitId].UpdateSelectedOutline(false).Forget();
            }
            if (usrUnitId > 0 && AllUnitNodeList.ContainsKey(usrUnitId))
            {
                AllUnitNodeList[usrUnitId].UpdateSelectedOutline(true).Forget();
            }
            SelectedUsrUnitId = usrUnitId;

            if (withPrev)
            {
                await DisplayUnitPreview(usrUnitId);
            }

            // If no slot is selected and the party has fewer than 8 units, the first empty slot
            // (count + 1) is selected so the change button appends. Example: with 5 units, slot 6
            // is selected.
            if (SelectedPartyUnitNodeSeqNum <= 0 && UsrParty.PartyUnitIdList.Count < 8)
            {
                await SelectPartyUnit(UsrParty.PartyUnitIdList.Count + 1, false);
            }

        } else if (SelectedUsrUnitId > 0)
        {
            // Clicking the selected unit again clears it and hides its preview, but any selected
            // slot stays selected.
            AllUnitNodeList[SelectedUsrUnitId].UpdateSelectedOutline(false).Forget();
            SelectedUsrUnitId = 0;
            HideUnitPreview();
        }

        UpdateEnableChangeButton();
        UpdateEnableRemoveButton();

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// パーティサポーターを選択
    /// </summary>
    /// <param name="partySuppSeq"></param>
    /// <returns></returns>
    private async UniTask<UniRx.Unit> SelectPartySupp(int partySuppSeq, bool withSE = true)
    {
        // SE再生
        if (withSE)
        {
            SEManager.Instance.Play(SEManager.RegularSE.Tap);
        }
        // Selecting a support slot clears any unit selection, which mirrors SelectPartyUnit.
        ClearUnitSelected();
        if (SelectedPartySupportNodeSeqNum != partySuppSeq)
        {
            if (SelectedPartySupportNodeSeqNum > 0 && PartySuppNodeList.ContainsKey(SelectedPartySupportNodeSeqNum))
            {
                PartySuppNodeList[SelectedPartySupportNodeSeqNum].UpdateSelectedOutline(false).Forget();
            }
            if (partySuppSeq > 0 && PartySuppNodeList.ContainsKey(partySuppSeq))
            {
                PartySuppNodeList[partySuppSeq].UpdateSelectedOutline(true).Forget();
            }
            SelectedPartySupportNodeSeqNum = partySuppSeq;

            // Only a filled support slot is previewed; an empty one leaves the current preview as
            // it is.
            if (PartySuppNodeList[partySuppSeq].NodeInfo.SuppCardId > 0)
            {
                await DisplaySuppCardPreview(PartySuppNodeList[partySuppSeq].NodeInfo.SuppCardId);
            }
        } else if (SelectedPartySupportNodeSeqNum > 0)
        {
            PartySuppNodeList[SelectedPartySupportNodeSeqNum].UpdateSelectedOutline(false).Forget();
            SelectedPartySupportNodeSeqNum = 0;
            HideSuppCardPreview();
        }

        UpdateEnableChangeButton();
        UpdateEnableRemoveButton();
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// 全サポーターのリストを選択
    /// </summary>
    /// <param name="mstSuppId"></param>
    private async UniTask<UniRx.Unit> SelectSuppList(int mstSuppId, bool withSE = true)
    {
        // SE再生
        if (withSE)
        {
            SEManager.Instance.Play(SEManager.RegularSE.Tap);
        }
        // Clears units only; support state is kept, because SelectPartySupp (called below) clears
        // units as well but not the chosen card.
        ClearUnitSelected();
        if (SelectedSupportId != mstSuppId)
        {
            if (SelectedSupportId > 0 && AllSupportNodeList.ContainsKey(SelectedSupportId))
            {
                AllSupportNodeList[SelectedSupportId].UpdateSelectedOutline(false).Forget();
            }
            if (mstSuppId > 0 && AllSupportNodeList.ContainsKey(mstSuppId))
            {
                AllSupportNodeList[mstSuppId].UpdateSelectedOutline(true).Forget();
            }
            SelectedSupportId = mstSuppId;

            // 編成中のパーティ枠が編成されていなかったら、編成中のパーティ枠を空いているところに設定
            if (SelectedPartySupportNodeSeqNum <= 0 && UsrParty.UsrSupportCardList.Count < 2)
            {
                await SelectPartySupp(UsrParty.UsrSupportCardList.Count +1, false);
            }

            // The preview runs after the slot is selected: the empty slot shows nothing, and this
            // call then shows the chosen card.
            await DisplaySuppCardPreview(mstSuppId);
        } else if (SelectedSupportId > 0)
        {
            AllSupportNodeList[SelectedSupportId].UpdateSelectedOutline(false).Forget();
            SelectedSupportId = 0;
            HideSuppCardPreview();
        }

        UpdateEnableChangeButton();
        UpdateEnableRemoveButton();
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Removes the outlines and zeroes both unit selections without touching the preview. It
    /// indexes the dictionaries directly, so the selected keys must belong to the current build;
    /// that is why rebuild paths zero selections before calling ActivateLogic.
    /// </summary>
    private void ClearUnitSelected()
    {
        if (SelectedUsrUnitId > 0)
        {
            AllUnitNodeList[SelectedUsrUnitId].UpdateSelectedOutline(false).Forget();
        }
        if (SelectedPartyUnitNodeSeqNum > 0)
        {
            PartyUnitNodeList[SelectedPartyUnitNodeSeqNum].UpdateSelectedOutline(false).Forget();
        }
        SelectedUsrUnitId = 0;
        SelectedPartyUnitNodeSeqNum = 0;
    }

    /// <summary>
    /// Support counterpart of ClearUnitSelected, with the same rule about keys.
    /// </summary>
    private void ClearSuppCardSelected()
    {
        if (SelectedSupportId > 0)
        {
            AllSupportNodeList[SelectedSupportId].UpdateSelectedOutline(false).Forget();
        }
        if (SelectedPartySupportNodeSeqNum > 0)
        {
            PartySuppNodeList[SelectedPartySupportNodeSeqNum].UpdateSelectedOutline(false).Forget();
        }
        SelectedSupportId = 0;
        SelectedPartySupportNodeSeqNum = 0;
    }

    /// <summary>
    /// The change button works when a unit slot and a listed unit are selected, or a support slot
    /// and a listed card; only the alpha of the button and its label changes, not the RGB.
    /// </summary>
    void UpdateEnableChangeButton() {
        if ((SelectedPartyUnitNodeSeqNum > 0 && SelectedUsrUnitId > 0) ||
            (SelectedPartySupportNodeSeqNum > 0 && SelectedSupportId > 0))
        {
            ChangePartyUnitButton.enabled = true;
            SwapButtonImage.sprite = EnabledButtonImage;
            SwapButtonImage.color = new Color(SwapButtonImage.color.r, SwapButtonImage.color.g, SwapButtonImage.color.b, 1.0f);
            SwapPartyButtonLabel.color = new Color(SwapPartyButtonLabel.color.r, SwapPartyButtonLabel.color.g, SwapPartyButtonLabel.color.b, 1.0f);
        } else
        {
            ChangePartyUnitButton.enabled = false;
            SwapButtonImage.sprite = DisabledButtonImage;
            SwapButtonImage.color = new Color(SwapButtonImage.color.r, SwapButtonImage.color.g, SwapButtonImage.color.b, 0.5f);
            SwapPartyButtonLabel.color = new Color(SwapPartyButtonLabel.color.r, SwapPartyButtonLabel.color.g, SwapPartyButtonLabel.color.b, 0.5f);
        }
    }

    /// <summary>
    /// The remove button works only when the selected slot is filled. Example: with 3 units placed
    /// and slot 4 selected, it is disabled.
    /// </summary>
    void UpdateEnableRemoveButton() {
        if ((SelectedPartyUnitNodeSeqNum > 0 && SelectedPartyUnitNodeSeqNum <= UsrParty.PartyUnitIdList.Count) ||
            (SelectedPartySupportNodeSeqNum > 0 && SelectedPartySupportNodeSeqNum <= UsrParty.UsrSupportCardList.Count))
        {
            RemoveFromPartyButton.enabled = true;
            RemoveButtonImage.color = new Color(RemoveButtonImage.color.r, RemoveButtonImage.color.g, RemoveButtonImage.color.b, 1.0f);
            RemovePartyButtonLabel.color = new Color(RemovePartyButtonLabel.color.r, RemovePartyButtonLabel.color.g, RemovePartyButtonLabel.color.b, 1.0f);
        } else
        {
            RemoveFromPartyButton.enabled = false;
            RemoveButtonImage.color = new Color(RemoveButtonImage.color.r, RemoveButtonImage.color.g, RemoveButtonImage.color.b, 0.5f);
            RemovePartyButtonLabel.color = new Color(RemovePartyButtonLabel.color.r, RemovePartyButtonLabel.color.g, RemovePartyButtonLabel.color.b, 0.5f);
        }
    }

    /// <summary>
    /// パーティユニットのリストの値に、ほかのリストの値を同期させる
    /// みたいな処理。選択状態の枠に、編成対象のユニットID、もしくは、サポートカードIDを設定する
    /// </summary>
    /// <returns></returns>
    async UniTask<UniRx.Unit> ChangePartyUnitOrSupp(int partyUnitSeq, int supportCardSeq, int selectedUnitListUsrUnitId = 0, int selectedSuppListMstSuppId = 0)
    {
        // A selected unit slot takes precedence; with no unit slot selected, the support path runs
        // even when supportCardSeq is 0.
        if (partyUnitSeq > 0)
        {
            await ChangePartyUnitFromList(partyUnitSeq, selectedUnitListUsrUnitId);
        } else
        {
            await ChangeSupportCardFromList(supportCardSeq, selectedSuppListMstSuppId);
        }

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// 編成中のユニットのリストを書き換える
    /// </summary>
    /// <param name="partyUnitSeq">パーティ枠のシーケンス。１スタート</param>
    /// <returns></returns>
    async UniTask<UniRx.Unit> ChangePartyUnitFromList(int partyUnitSeq, int selectedUnitListUsrUnitId = 0)
    {
        // 範囲外だったら末尾で初期化
        if (this.UsrParty.PartyUnitIdList.Count + 1 < partyUnitSeq)
        {
            partyUnitSeq = this.UsrParty.PartyUnitIdList.Count + 1;
        }

        int seqIndex = partyUnitSeq - 1;
        // 編成要求された内容を反映する
        if (selectedUnitListUsrUnitId > 0)
        {
            // A slot equal to count + 1 appends the unit; a lower slot number replaces the unit
            // stored at that index.
            if (this.UsrParty.PartyUnitIdList.Count + 1 == partyUnitSeq)
            {
                this.UsrParty.PartyUnitIdList.Add(selectedUnitListUsrUnitId);
                SEManager.Instance.Play(SEManager.RegularSE.OK);
            } else {
                if (this.UsrParty.PartyUnitIdList.Count + 1 < partyUnitSeq) {
                    Debug.LogError("Invalid skillSetSeq requested to ChangeSkillSetFromList. partyUnitSeq:" + partyUnitSeq + " UsrUnitSkillSet.Count:" + this.UsrParty.PartyUnitIdList.Count);
                    return UniRx.Unit.Default;
                }
                this.UsrParty.PartyUnitIdList[seqIndex] = selectedUnitListUsrUnitId;
                SEManager.Instance.Play(SEManager.RegularSE.OK);
            }
        }
        // リストから外す
        else if (this.UsrParty.PartyUnitIdList.Count >= 2 && this.UsrParty.PartyUnitIdList.Count > seqIndex && partyUnitSeq > 0)
        {
            this.UsrParty.PartyUnitIdList.RemoveAt(seqIndex);
            SEManager.Instance.Play(SEManager.RegularSE.OK);
        }
        // The save runs on every path, whether or not the list changed.
        await SaveDataManager.Instance.SaveUsrData();
        // The slot is kept, the selection is zeroed and the screen rebuilt; the preview restored
        // by ActivateLogic is then hidden, and reselecting the slot previews whichever unit now
        // sits there.
        int partyUnitNodeSeqNum = SelectedPartyUnitNodeSeqNum;
        // 描画する
        SelectedPartyUnitNodeSeqNum = 0;
        SelectedUsrUnitId = 0;
        await ActivateLogic();

        // プレビューを非表示にする
        HideUnitPreview();
        // 同じ場所を再選択する
        await SelectPartyUnit(partyUnitNodeSeqNum, false, true);
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// 編成中のサポートカードのリストを書き換える
    /// </summary>
    /// <param name="supportCardSeq">サポート枠のシーケンス。１スタート</param>
    /// <returns></returns>
    async UniTask<UniRx.Unit> ChangeSupportCardFromList(int supportCardSeq, int selectedSuppListMstSuppId = 0)
    {
        // 範囲外だったら末尾で初期化
        if (this.UsrParty.UsrSupportCardList.Count + 1 < supportCardSeq)
        {
            supportCardSeq = this.UsrParty.UsrSupportCardList.Count + 1;
        }

        int seqIndex = supportCardSeq - 1;
        // 編成要求された内容を反映する
        if (selectedSuppListMstSuppId > 0)
        {
            if (this.UsrParty.UsrSupportCardList.Count + 1 == supportCardSeq)
            {
                // A new UsrSupportCard is stored with only MstSupportCardId set.
                this.UsrParty.UsrSupportCardList.Add(new UsrSupportCard() { MstSupportCardId = selectedSuppListMstSuppId });
                SEManager.Instance.Play(SEManager.RegularSE.OK);
            } else {
                if (this.UsrParty.UsrSupportCardList.Count + 1 < supportCardSeq) {
                    Debug.LogError("Invalid skillSetSeq requested to ChangeSkillSetFromList. partyUnitSeq:" + supportCardSeq + " UsrUnitSkillSet.Count:" + this.UsrParty.PartyUnitIdList.Count);
                    return UniRx.Unit.Default;
                }

                this.UsrParty.UsrSupportCardList[seqIndex] = new UsrSupportCard() { MstSupportCardId = selectedSuppListMstSuppId };
                SEManager.Instance.Play(SEManager.RegularSE.OK);

            }
        }
        // リストから外す
        else if (this.UsrParty.UsrSupportCardList.Count > seqIndex && supportCardSeq > 0)
        {
            this.UsrParty.UsrSupportCardList.RemoveAt(seqIndex);
            SEManager.Instance.Play(SEManager.RegularSE.OK);
        }
        await SaveDataManager.Instance.SaveUsrData();

        // The slot is kept, the selection is zeroed before the rebuild, and the slot is then
        // reselected so its card, if any, is previewed.
        int suppListSeqNum = SelectedPartySupportNodeSeqNum;
        // 描画する
        SelectedPartySupportNodeSeqNum = 0;
        SelectedSupportId = 0;
        await ActivateLogic();

        await SelectPartySupp(suppListSeqNum, false);
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// ユニットのプレビュー表示を更新する
    /// </summary>
    /// <param name="usrUnitId"></param>
    /// <param name="withGraphic"></param>
    async UniTask<UniRx.Unit> DisplayUnitPreview(int usrUnitId, bool withGraphic = true)
    {
        // An id of 0 clears the unit preview and nothing more.
        if (usrUnitId == 0)
        {
            HideUnitPreview();
            return UniRx.Unit.Default;
        }

        // ユニットが選択されている場合に情報を表示する
        HideSuppCardPreview();
        HideUnitPreview();
        UsrUnit usrUnit = saveData.UsrUnitList.FirstOrDefault(data => data.UsrUnitId == usrUnitId);

        if (usrUnit == null)
        {
            Debug.LogError("Couldn't find unit in usrUnit. usrUnitId: " + usrUnitId);
            return UniRx.Unit.Default;
        }

        var mstUnitEntity = MasterDataManager.MstUnit.GetEntityFromId(usrUnit.MstUnitId);
        if (mstUnitEntity == null)
        {
            Debug.LogError("Couldn't find mstUnitEntity. mstUnitId: " + usrUnit.MstUnitId);
            return UniRx.Unit.Default;
        }


        // Uses the same stat calculation as the party score, with level plus limit break as the
        // level.
        Unit.Parameter statusData = Unit.StatusCalculator.CalcUnitParameter(mstUnitEntity, usrUnit.Level + usrUnit.LimitBreak, usrUnit.MstAbilityIdList);

        // 効果値の表示
        UiAuraVsIconList.Initialize();
        if (statusData.BlueAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueAttack, statusData.BlueAttack);
        }
        if (statusData.BlueDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueDefense, statusData.BlueDefense);
        }
        if (statusData.BlueKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlueKnock, statusData.BlueKnock);
        }
        if (statusData.RedAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedAttack, statusData.RedAttack);
        }
        if (statusData.RedDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedDefense, statusData.RedDefense);
        }
        if (statusData.RedKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.RedKnock, statusData.RedKnock);
        }
        if (statusData.BlackAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackAttack, statusData.BlackAttack);
        }
        if (statusData.BlackDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackDefense, statusData.BlackDefense);
        }
        if (statusData.BlackKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.BlackKnock, statusData.BlackKnock);
        }
        if (statusData.GoldAttack > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldAttack, statusData.GoldAttack);
        }
        if (statusData.GoldDefense > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldDefense, statusData.GoldDefense);
        }
        if (statusData.GoldKnock > 0)
        {
            AddAuraVsIcon(Enums.VsAuraType.GoldKnock, statusData.GoldKnock);
        }

        // ステータス表示計算
        var localizationService = SingletonMonoBehaviour<LocalizationManager>.Instance;
        UniPrevRankText.text = Const.UNIT_RANK_TEXT[mstUnitEntity.Rank];
        UniPrevRankText.color = Const.UNIT_RANK_COLOR[mstUnitEntity.Rank];
        UnitPrevName.text = mstUnitEntity.Name;
        UnitPrevLevel.text = usrUnit.Level.ToString();
        LimitBreakBox.SetActive(usrUnit.LimitBreak > 0);
        LimitBreakText.text = usrUnit.LimitBreak.ToString();
        UnitPrevScore.text = StatusCalculator.CalcTotalScore(statusData, mstUnitEntity).ToString();
        UnitPrevCost.text = mstUnitEntity.Cost.ToString();
        // Cool time with one decimal place, followed by the localized "sec" text.
        UnitPrevCT.text = mstUnitEntity.CoolTime.ToString("F1") + localizationService.Localize("sec");
        UnitPrevHP.text = statusData.HP.ToString();
        UnitPrevATK.text = statusData.Power.ToString();
        // The power text gets a localized range or single-target suffix based on AtkTargetType.
        UnitPrevATK.text += mstUnitEntity.AtkTargetType == Enums.AttackTargetType.Multiple ? "(" + localizationService.Localize("Range") + ")" : "(" + localizationService.Localize("Single") + ")";
        // Only units with AttackType Attack show a DPS. Example: power 150 with duration 2 shows
        // 75.
        UnitPrevDPS.text = mstUnitEntity.AttackType switch {
            Enums.AttackType.Attack => Mathf.RoundToInt(statusData.Power / mstUnitEntity.AtkDuration).ToString(),
            _ => "-",
        };
        UnitPrevDesc.text = mstUnitEntity.Description;
        UnitPrevInstrumentIcon.sprite = _instrumentIcons[mstUnitEntity.InstrumentType];
        // Kept for the level-up layer and for the check after the graphic loads below.
        PrevMstUnitEntity = mstUnitEntity;
        PrevUsrUnit = usrUnit;

        // ユニットステータス
        Color guardStatusColor = new Color(0.1f, 0.22f, 0.38f, 1f);
        // Stats at zero are drawn at half alpha, so they look inactive but stay readable.
        guardStatusColor.a = statusData.Defense > 0 ? 1.0f : 0.5f;
        UnitPrevGuardText.color = guardStatusColor;
        // Defense is a fraction, shown as a floored percentage. Example: 0.256 shows 25%.
        UnitPrevGuardText.text = new StringBuilder().Append(Mathf.FloorToInt(statusData.Defense * 100)).Append("%").ToString();
        UnitPrevGuardIcon.color = (statusData.Defense > 0 ? Color.white : new Color(1, 1, 1, 0.5f));

        Color penetrationStatusColor = new Color(0.1f, 0.22f, 0.38f, 1f);
        penetrationStatusColor.a = statusData.Penetration > 0 ? 1.0f : 0.5f;
        UnitPrevPenetrationText.color = penetrationStatusColor;
        UnitPrevPenetrationText.text = new StringBuilder().Append(Mathf.FloorToInt(statusData.Penetration * 100)).Append("%").ToString();
        UnitPrevPenetrationIcon.color = (statusData.Penetration > 0 ? Color.white : new Color(1, 1, 1, 0.5f));

        UnitPrevBox.SetActive(true);

        // ユニットのグラフィックを表示する
        if (withGraphic)
        {
            // The prefab loads asynchronously. It is placed only if PrevUsrUnit is still this
            // unit, so a load that finishes after another preview or a hide adds nothing.
            GameObject unitGraphPrefab = await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + mstUnitEntity.Id) as GameObject;
            if (!Unity.VisualScripting.UnityObjectUtility.IsUnityNull(unitGraphPrefab) && PrevUsrUnit == usrUnit)
            {
                GameObject unitObj = Instantiate(unitGraphPrefab, UnitPrevUnitContainer.transform);
            }
        }

        // Level-up works only while a unit is previewed; HideUnitPreview disables it again.
        UnitLevelUpBtn.enabled = true;

        return UniRx.Unit.Default;
    }

    void HideUnitPreview()
    {
        UniPrevRankText.text = "";
        UnitPrevName.text = "";
        UnitPrevLevel.text = "";
        LimitBreakBox.SetActive(false);
        UnitPrevCost.text = "";
        UnitPrevCT.text = "";
        UnitPrevHP.text = "";
        UnitPrevATK.text = "";
        UnitPrevDesc.text = "";
        UnitPrevScore.text = "";

        // ユニットステータス
        UnitPrevGuardIcon.color = Color.clear;
        UnitPrevGuardText.color = Color.clear;
        UnitPrevGuardText.text = "";
        UnitPrevPenetrationIcon.color = Color.clear;
        UnitPrevPenetrationText.color = Color.clear;
        UnitPrevPenetrationText.text = "";

        // The children are copied with ToList before they are destroyed, so the loop does not walk
        // a child list that changes as objects are removed.
        foreach (Transform child in UnitPrevUnitContainer.transform.Cast<Transform>().ToList())
        {
            GameObject.DestroyImmediate(child.gameObject);
        }

        // Clearing these stops ActivateLogic from restoring a preview and empties what the
        // level-up layer would receive.
        PrevMstUnitEntity = null;
        PrevUsrUnit = null;

        UnitLevelUpBtn.enabled = false;
        UnitPrevBox.SetActive(false);
    }

    async UniTask<UniRx.Unit> DisplaySuppCardPreview(int mstSuppCardId)
    {
        if (mstSuppCardId == 0)
        {
            HideSuppCardPreview();
            return UniRx.Unit.Default;
        }

        HideSuppCardPreview();
        HideUnitPreview();
        // Both previews are hidden first, so a card preview never shows together with a unit
        // preview.
        var mstSuppCardEntity = MasterDataManager.MstSupportCard.GetEntityFromId(mstSuppCardId);
        if (mstSuppCardEntity == null)
        {
            Debug.LogError("Couldn't find MstSupportCard. mstSuppCardId: " + mstSuppCardId);
            return UniRx.Unit.Default;
        }

        var localizationService = SingletonMonoBehaviour<LocalizationManager>.Instance;
        SuppPrevName.text = mstSuppCardEntity.Name;
        SuppPrevCT.text = mstSuppCardEntity.CoolTime.ToString("F1") + localizationService.Localize("sec");
        SuppPrevDesc.text = mstSuppCardEntity.Description;

        // Reads the icon cache built in InitializePostLogic, so the id must belong to a card that
        // was owned then, or the lookup throws.
        SuppPrevImage.sprite = _suppCardIcons[mstSuppCardId];
        SuppPrevImage.SetNativeSize();
        SuppPrevImage.enabled = true;
        SuppCardPrevBox.SetActive(true);
        return UniRx.Unit.Default;
    }

    void HideSuppCardPreview()
    {
        SuppPrevName.text = "";
        SuppPrevCT.text = "";
        SuppPrevDesc.text = "";
        SuppPrevImage.enabled = false;
        SuppCardPrevBox.SetActive(false);
    }

    /// <summary>次のパーティ</summary>
    async UniTask<UniRx.Unit> NextParty()
    {
        // Only adds one to CurrentPartySeq; a target above 5 is rejected by ChangeParty.
        ChangeParty(saveData.CurrentPartySeq+1).Forget();
        return UniRx.Unit.Default;
    }
    /// <summary>前のパーティ</summary>
    async UniTask<UniRx.Unit> PreviousParty()
    {
        // Only subtracts one from CurrentPartySeq; a target below 1 is rejected by ChangeParty.
        ChangeParty(saveData.CurrentPartySeq-1).Forget();
        return UniRx.Unit.Default;
    }

    async UniTask<UniRx.Unit> ChangeParty(int partySeq) {

        int PT_COUNT_MAX = 5;
        // Ignores party numbers outside 1 to 5 and calls made while a change is still running.
        if (partySeq < 1 || PT_COUNT_MAX < partySeq || _changingParty)
        {
            return UniRx.Unit.Default;
        }
        // The flag is set before the first await, so repeated clicks during the save and the
        // rebuild are ignored.
        _changingParty = true;

        // Selections are zeroed because the old keys don't belong to the rebuilt dictionaries of
        // the new party.
        SelectedSupportId = 0;
        SelectedPartySupportNodeSeqNum = 0;
        SelectedUsrUnitId = 0;
        SelectedPartyUnitNodeSeqNum = 0;

        SEManager.Instance.Play(SEManager.RegularSE.Tap);

        // The chosen party is stored in save data before saving, and ActivateLogic then reads it
        // to pick the party to show.
        saveData.CurrentPartySeq = partySeq;

        await SaveDataManager.Instance.SaveUsrData();
        await ActivateLogic();
        _changingParty = false;

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Turns off the button's response and dims its image with _btnDisabledColor.
    /// </summary>
    private void DisablePartyChangeButton(Button button) {
        button.enabled = false;
        button.image.color = _btnDisabledColor;
        return;
    }

    private void EnablePartyChangeButton(Button button) {
        button.enabled = true;
        button.image.color = _btnEnabledColor;
        return;
    }

    /// <summary>
    /// Runs as async void, so DisplayUnitPreview does not wait for it; nodes are added in call
    /// order, but each one finishes initializing on its own.
    /// </summary>
    private async void AddAuraVsIcon(Enums.VsAuraType vsAuraType, float ratio) {
        UiAuraIconNode uiAuraIconNode = (UiAuraIconNode)UiAuraVsIconList.AddAndGetNode();
        await uiAuraIconNode.Initialize(new UiAuraIconNode.Params() {
            ratio = ratio,
            vsAuraType = vsAuraType
        });

    }

    /// <summary>
    /// ユニットレベルアップ画面を開く
    /// </summary>
    public void OpenUnitLevelUp() {
        // SE再生
        SEManager.Instance.Play(SEManager.RegularSE.Tap);

        // Opens the level-up layer for the unit last previewed; through the button this only
        // happens while a preview is filled in.
        UiLayerManager.Instance.AddLayer(ULUnitLevelUpPrefab, new ULUnitLevelUp.Param() { MstUnitEntity = PrevMstUnitEntity, UsrUnit = PrevUsrUnit }, false).Forget();
        return;
    }

    /// <summary>
    /// 全編成リストを開く
    /// </summary>
    public void OpenPartySummary() {
        // SE再生
        SEManager.Instance.Play(SEManager.RegularSE.Tap);

        // Opens the party summary layer without any parameter.
        UiLayerManager.Instance.AddLayer(ULPartySummaryPrefab, null, false).Forget();
        return;
    }

    void CloseLayer()
    {
        UiLayerManager.CloseLayer().Forget();
    }


    public GameObject GetUnitChangeBtnObj()
    {
        return ChangePartyUnitButton.gameObject;
    }

    /// <summary>
    /// チュートリアル用ユニットを編成部隊に補充する。
    /// </summary>
    /// <seealso cref="ULPartyUnitEdit.ChangePartyUnitFromList(int, int)"/>
    public async UniTask<UniRx.Unit> ChangePartyUnitFromListTutorial() {

        // Commits the current unit selection like the change button, but always takes the unit
        // path, even when no unit slot is selected.
        await ChangePartyUnitFromList(SelectedPartyUnitNodeSeqNum, SelectedUsrUnitId);
        return UniRx.Unit.Default;
    }

    public GameObject GetCloseBtnObj() {
        return CloseButton.gameObject;
    }

    public Transform GetPartyUnitFirstSlot() {
        // The transform of the first party unit slot button.
        return _unitButtons[0].transform;
    }

    public void OpenUnitLevelUpTutorial() {
        // SE再生
        SEManager.Instance.Play(SEManager.RegularSE.Tap);

        // Does the same as OpenUnitLevelUp: plays the tap sound and opens level-up for the
        // previewed unit.
        UiLayerManager.Instance.AddLayer(ULUnitLevelUpPrefab, new ULUnitLevelUp.Param() { MstUnitEntity = PrevMstUnitEntity, UsrUnit = PrevUsrUnit }, false).Forget();
        return;
    }

    public Transform GetPowerUpBtnTransform() {
        return UnitLevelUpBtn.transform;
    }

    public Transform GetUnitGraphicTransform() {
        // The container that holds the previewed unit's graphic, which DisplayUnitPreview fills
        // and HideUnitPreview empties.
        return UnitPrevUnitContainer.transform;
    }

    public Transform GetPartySummaryBtnTransform() {
        return PartySummaryBtn.transform;
    }
}
