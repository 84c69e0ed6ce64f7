/*
 * Shows one node per drawn unit and lets the player keep exactly one of them. InitializePostLogic
 * caches the parameter, one sprite per instrument type and the save data, and ActivateLogic then
 * builds a node per GachaResult, keyed by SeqFromZero. Picking SeqFromZero 0 keeps what entry 0
 * already put in the save data. Picking any other entry first undoes the effect recorded on entry
 * 0 and then grants the chosen unit. Both paths close the layer; the entry 0 path saves only when
 * that entry is a new unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using UniRx;
using UnityEngine;
using Unit = GameModels.Unit;

public class ULScoutResult : UiLayerWithSlide
{
    public int LayerNum { get; private set; }
    [SerializeField] private UiNodeList _uiNodeListComponent;
    [SerializeField] private GameObject NoelMilkBox;
    private Param LayerParam;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;
    private Dictionary<Enums.InstrumentType, Sprite> _instrumentIcons;
    /// <summary>
    /// Set by the first SelectUnit call; later calls return at once, so repeated taps cannot roll
    /// back or grant twice.
    /// </summary>
    private bool _unitSelected;

    private readonly Dictionary<int, UiScoutResultUnitNode> ScoutUnitNodeList = new();

    // ScoutResult draw result
    public class Param : UiLayerParameter
    {
        public List<GachaResult> GachaResults;
        public int MaxRank;
        public bool GotNoelMilk;
    }

    public class GachaResult
    {
        public int SeqFromZero;
        public UsrUnit UsrUnit;
        public MstUnitEntity MstUnitEntity;
        public bool GotNow;
        public bool UnitLBWasMax;
        public RollbackType RollbackType;
    }

    // rollback-type for drawn unit
    public enum RollbackType
    {
        None,
        NewUnit,
        LimitBreak
    }

    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum,
        UiLayerParameter layerParam)
    {
        LayerParam = (Param)layerParam;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;

        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        _instrumentIcons = new Dictionary<Enums.InstrumentType, Sprite>();
        // Every InstrumentType value gets an entry, so the lookup in ActivateLogic always finds a
        // key; each path is the directory constant followed by the enum member's name.
        foreach (var enumValue in Enum.GetValues(typeof(Enums.InstrumentType)).Cast<Enums.InstrumentType>())
            _instrumentIcons[enumValue] = Resources.Load<Sprite>(
                Const.RESOURCE_INSTRUMENT_ICON_DIR + enumValue);
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        return UniRx.Unit.Default;
    }

    public override async UniTask<UniRx.Unit> ActivateLogic()
    {
        NoelMilkBox.SetActive(LayerParam.GotNoelMilk);

        ScoutUnitNodeList.Clear();
        _uiNodeListComponent.Initialize();
        foreach (var gachaRes in LayerParam.GachaResults)
        {
            var node = (UiScoutResultUnitNode)_uiNodeListComponent.AddAndGetNode();
            var @params = new UiScoutResultUnitNode.Params
            {
                SeqFromZero = gachaRes.SeqFromZero,
                MstUnitEntity = gachaRes.MstUnitEntity,
                UsrUnit = gachaRes.UsrUnit,
                GotNow = gachaRes.GotNow,
                UnitLBWasMax = gachaRes.UnitLBWasMax,
                RollbackType = gachaRes.RollbackType,
                InstrumentIconImage = _instrumentIcons[gachaRes.MstUnitEntity.InstrumentType]
            };
            await node.Initialize(@params);
            // Clearing first leaves only this layer's handler on the button, even if the node
            // already carried listeners.
            node.SelectButton.onClick.RemoveAllListeners();
            // gachaRes is a fresh variable on each foreach pass, so each button's closure keeps
            // its own SeqFromZero.
            node.SelectButton.onClick.AddListener(() => SelectUnit(gachaRes.SeqFromZero).Forget());
            ScoutUnitNodeList.Add(gachaRes.SeqFromZero, node);
        }

        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> SelectUnit(int selectedSeqFromZero)
    {
        if (_unitSelected) return UniRx.Unit.Default;
        _unitSelected = true;
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.OK2);

        var selectedUnitNode = ScoutUnitNodeList[selectedSeqFromZero].NodeInfo;
        // The rollback decisions all read entry 0, so a result list without SeqFromZero 0 throws
        // here.
        var seqZero = ScoutUnitNodeList[0].NodeInfo;

        if (selectedSeqFromZero == 0)
        {
            switch (seqZero.RollbackType)
            {
                case RollbackType.NewUnit:
                    TrophyModel.GainTrophy(Enums.TrophyType.Collect);

                    await SingletonMonoBehaviour<SaveDataManager>.Instance.SaveUsrData();
                    break;
            }

            UiLayerManager.CloseLayer(2).Forget();
            return UniRx.Unit.Default;
        }

        // Undo entry 0 before granting the chosen unit. Example: a LimitBreak rollback drops entry
        // 0's unit from 3 to 2; if the chosen entry has the same MstUnitId, the branch below
        // raises it back to 3.
        switch (seqZero.RollbackType)
        {
            case RollbackType.NewUnit:
                saveData.UsrUnitList.Remove(seqZero.UsrUnit);
                break;
            case RollbackType.LimitBreak:
                seqZero.UsrUnit.LimitBreak -= 1;
                break;
        }

        // Matching by master id gives an owned unit one more limit break instead of a duplicate
        // entry; at Const.UNIT_LIMITBREAK_MAX the unit stays unchanged and nothing else is
        // granted.
        var selectedUnit = saveData.UsrUnitList.FirstOrDefault(data =>
            data.MstUnitId == selectedUnitNode.MstUnitEntity.Id);
        if (selectedUnit == null)
        {
            selectedUnit = Unit.UnitModel.GetUnitInitialized(
                selectedUnitNode.MstUnitEntity.Id, true);

            saveData.UsrUnitList.Add(selectedUnit);
        }
        else
        {
            if (selectedUnit.LimitBreak < Const.UNIT_LIMITBREAK_MAX)
                selectedUnit.LimitBreak += 1;
        }

        await SingletonMonoBehaviour<SaveDataManager>.Instance.SaveUsrData();

        UiLayerManager.CloseLayer(2).Forget();
        return UniRx.Unit.Default;
    }
}
