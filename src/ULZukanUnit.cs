/*
 * Shows a slide-in UI layer that lists every character and mascot unit from master data.
 * InitializePostLogic caches the managers and save data, loads one instrument icon sprite per
 * InstrumentType from Resources, and hooks the close button. Each ActivateLogic call rebuilds the
 * whole list. For every master unit it looks up the owned unit, works out whether the unit is
 * locked, and initializes a UiZukanUnitNode with these values. Taps on unlocked nodes open a
 * detail layer, which receives the unit's index and the full master list so it can page through
 * them. DeactivateLogic disables the two buttons.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ULZukanUnit : UiLayerWithSlide
{
    public int LayerNum { get; private set; } = 0;
    /// <summary>
    /// Keyed by master unit id; the Add in ActivateLogic throws if the same id appears twice.
    /// </summary>
    private Dictionary<int, UiZukanUnitNode> AllUnitNodeList = new();
    private List<MstUnitEntity> MstUnitEntityList = new();

    [SerializeField] private UiNodeList UiUnitListComponent;
    [SerializeField] private GameObject ULZukanUnitDetailPrefab;
    [SerializeField] private Button FilterButton;
    [SerializeField] private Button CloseButton;
    [SerializeField] private Dictionary<Enums.InstrumentType, GameObject> instIconPrefabDictionary;

    private int SelectedUsrUnitId;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private Dictionary<Enums.InstrumentType, Sprite> _instrumentIcons;
    private UsrSaveData saveData;
    private MstUnitEntity PrevMstUnitEntity;
    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        this.UiLayerManager = uiLayerManager;
        this.LayerNum = layerNum;
        this.MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        this._instrumentIcons = new Dictionary<Enums.InstrumentType, Sprite>();

        // One entry per enum value; Resources.Load gives null when no sprite exists at that path,
        // and nodes skip a null icon.
        foreach (Enums.InstrumentType type in System.Enum.GetValues(typeof(Enums.InstrumentType)).Cast<Enums.InstrumentType>())
        {
            this._instrumentIcons[type] = Resources.Load<Sprite>(Const.RESOURCE_INSTRUMENT_ICON_DIR + type.ToString());
        }

        this.saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();
        this.CloseButton.onClick.AddListener(() => this.CloseLayer());

        return Unit.Default;
    }

    public override async UniTask<Unit> ActivateLogic()
    {
        // Turns the buttons back on after DeactivateLogic disabled them.
        this.FilterButton.enabled = true;
        this.CloseButton.enabled = true;

        this.AllUnitNodeList = new Dictionary<int, UiZukanUnitNode>();
        // Aborts and closes the layer when CurrentPartySeq is greater than the party count, e.g.
        // with 3 parties a seq of 4 closes and 3 passes.
        if (this.saveData.UsrBattlePartyList.Count < this.saveData.CurrentPartySeq)
        {
            Debug.LogError("Invalid UsrPartySeq found: " + this.saveData.CurrentPartySeq);
            this.UiLayerManager.CloseLayer(customLogic: false).Forget();
            return Unit.Default;
        }

        this.UiUnitListComponent.Initialize();

        this.MstUnitEntityList = this.MasterDataManager.MstUnit.GetCharacterAndMascot();

        int totalUnit = MstUnitEntityList.Count;
        for (int index = 0; index < totalUnit; index++)
        {
            MstUnitEntity mstUnit = MstUnitEntityList[index];
            // A copy for the lambda below; a C# for-loop variable is shared by all iterations, so
            // capturing index itself would give every button the final value.
            int unitIndex = index;

            UsrUnit usrUnit = this.saveData.UsrUnitList.FirstOrDefault(data => data.MstUnitId == mstUnit.Id);
            // 0 marks a unit the player does not own; the node darkens its icon for it.
            int usrUnitId = usrUnit != null ? usrUnit.UsrUnitId : 0;

            // A unit is locked only when it names an unlock stage (id above 0) that the save data
            // has not cleared.
            bool locked = mstUnit.UnlockCondStageId > 0 && !StageModel.CheckStageClearedFlag(this.saveData, mstUnit.UnlockCondStageId);

            UiZukanUnitNode node = (UiZukanUnitNode)this.UiUnitListComponent.AddAndGetNode();
            var param = new UiZukanUnitNode.Params
            {
                MstUnitId = mstUnit.Id,
                UsrUnitId = usrUnitId,
                Cost = mstUnit.Cost,
                Rarity = mstUnit.Rank,
                InstrumentIconImage = this._instrumentIcons[mstUnit.InstrumentType],
                Locked = locked,
                MstUnitEntity = mstUnit
            };
            // Awaited one by one, so nodes are set up in list order.
            await node.Initialize(param);

            if (!locked)
            {
                // Locked nodes get no listener, so tapping them does nothing.
                node.SelectUnitButton.onClick.AddListener(() =>
                {
                    this.OpenUnitDetail(unitIndex).Forget();
                });
            }

            this.AllUnitNodeList.Add(mstUnit.Id, node);
        }

        return Unit.Default;
    }

    public override async UniTask<Unit> DeactivateLogic()
    {
        this.FilterButton.enabled = false;
        this.CloseButton.enabled = false;

        return Unit.Default;
    }

    private async UniTask<Unit> OpenUnitDetail(int unitListIndex)
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap, 1.0f);

        // Not awaited; the tap sound plays and the method returns while the detail layer opens.
        this.UiLayerManager.AddLayer(this.ULZukanUnitDetailPrefab, new ULZukanUnitDetail.Param
        {
            UnitListIndex = unitListIndex,
            MstUnitEntities = MstUnitEntityList
        }).Forget();

        return Unit.Default;
    }

    private void CloseLayer()
    {
        this.UiLayerManager.CloseLayer(customLogic: true).Forget();
    }
}
