/*
 * Lists units that can be placed in a promo party slot. InitializePostLogic finds the current
 * promo party, skips units already in it, computes each remaining unit's promotion score and fills
 * the node list. Tapping a node runs SelectUnit, which writes the unit into the slot given by
 * Param.PartyUnitSeq, saves and closes the layer. The close button instead closes without changing
 * anything.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DarkTonic.MasterAudio;
using Veldarex.Ixveto.Utility;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Unit = GameModels.Unit;

/// <summary>
/// プロモ用ユニット選択画面。
/// </summary>
public class ULPromUnitList : UiLayerWithSlide
{
    /// <summary>
    /// PartyUnitSeq is the slot being filled; PromProcessImages maps process ids to the icons shown
    /// on each node.
    /// </summary>
    public class Param : UiLayerParameter
    {
        public int                       PartyUnitSeq;
        public Dictionary<int, Sprite>   PromProcessImages;
    }

    [SerializeField] private UiNodeList UiUnitListComponent;
    [SerializeField] private Button     CloseButton;

    private Param              LayerParam;
    private UsrPromParty       UsrPromParty;
    private Dictionary<int, Sprite> PromProcessImages;
    /// <summary>
    /// Keyed by UsrUnitId; Dictionary.Add throws if the save data lists the same id twice.
    /// </summary>
    private Dictionary<int, UiPromUnitNode> AllUnitNodeList = new();

    private UiLayerManager    UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData       saveData;

    private MstUnitEntity PrevMstUnitEntity;
    private UsrUnit       PrevUsrUnit;

    public  int  LayerNum { get; private set; }

    // 初期化
    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum,
                                                                  UiLayerParameter layerParam)
    {
        // 引数から設定
        LayerParam       = (Param)layerParam;
        UiLayerManager   = uiLayerManager;
        LayerNum         = layerNum;
        PromProcessImages = LayerParam.PromProcessImages;

        this.MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        this.saveData          = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();


        CloseButton.enabled = true;

        this.AllUnitNodeList = new();

        // ユニット一覧のロード
        if (this.saveData.UsrBattlePartyList.Count < this.saveData.CurrentPartySeq)
        {
            Debug.LogError("Invalid UsrPartySeq found: " + this.saveData.CurrentPartySeq);
            UiLayerManager.CloseLayer(false).Forget();
            return UniRx.Unit.Default;
        }

        UsrPromParty =
            this.saveData.UsrPromPartyList.FirstOrDefault(data => data.UsrPartySeq == this.saveData.CurrentPromPartySeq);

        UiUnitListComponent.Initialize();


        for (var i = 0; i < this.saveData.UsrUnitList.Count; i++)
        {
            var usrUnit = this.saveData.UsrUnitList[i];

            // Units already in this promo party are not offered again.
            if (this.UsrPromParty.PartyUnitIdList.Contains(usrUnit.UsrUnitId)) continue;

            var mstUnitEntity = MasterDataManager.MstUnit.GetEntityFromId(usrUnit.MstUnitId);
            if (mstUnitEntity == null)
            {
                Debug.LogError("Detected unknown MstUnitId in UsrUnitList : " +
                               this.saveData.UsrUnitList[i] + ".");
                continue;
            }

            // Level plus LimitBreak is passed as the effective level to both the parameter
            // calculation and the skill calculation.
            var unitParameter = Unit.StatusCalculator.CalcUnitParameter(mstUnitEntity,
                                                                        usrUnit.Level + usrUnit.LimitBreak,
                                                                        usrUnit.MstAbilityIdList);
            var processId = Unit.PromotionModel.GetUnitProcessId(mstUnitEntity.InstrumentType);
            var score = Unit.PromotionModel.CalcProcessSkill(unitParameter, mstUnitEntity,
                                                             usrUnit.Level + usrUnit.LimitBreak);
            var isTired = this.saveData.PromTiredUnits.Contains(usrUnit.UsrUnitId);
            var isFired = this.saveData.PromFireUnits.Contains(usrUnit.UsrUnitId);

            // Tired takes precedence when a unit is in both sets. Rounding is upward: a score of 7
            // becomes 4 when tired and 11 when fired.
            if (isTired)
            {
                score = Mathf.CeilToInt(score * 0.5f);
            }
            else if (isFired)
            {
                score = Mathf.CeilToInt(score * 1.5f);
            }


            UiPromUnitNode node = (UiPromUnitNode)UiUnitListComponent.AddAndGetNode();
            await node.Initialize(new UiPromUnitNode.Params
            {
                MstUnitId        = usrUnit.MstUnitId,
                UsrUnitId        = usrUnit.UsrUnitId,
                ProcessIconImage = this.PromProcessImages.ContainsKey(processId) ? this.PromProcessImages[processId] : null,
                Score            = score,
                IsFired          = isFired,
                IsTired          = isTired,
                MstUnitEntity    = mstUnitEntity,
            });
            // usrUnit is declared inside the loop body, so each listener captures its own unit.
            node.SelectUnitButton.onClick.AddListener(() =>
                                                          SelectUnit(usrUnit.UsrUnitId).Forget());

            this.AllUnitNodeList.Add(usrUnit.UsrUnitId, node);
        }


        CloseButton.onClick.AddListener(() =>
        {
            CloseLayer();
        });

        return UniRx.Unit.Default;
    }

    public override async UniTask<UniRx.Unit> ActivateLogic()
    {
        return UniRx.Unit.Default;
    }

    public override async UniTask<UniRx.Unit> DeactivateLogic()
    {
        // The button is set back to enabled only in InitializePostLogic, not in ActivateLogic.
        this.CloseButton.enabled = false;

        return UniRx.Unit.Default;
    }

    private async UniTask<UniRx.Unit> SelectUnit(int usrUnitId)
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);

        // An index at or past the end appends instead of assigning. With two units and
        // PartyUnitSeq 3, the new id goes to index 2.
        if (LayerParam.PartyUnitSeq >= this.UsrPromParty.PartyUnitIdList.Count)
        {
            this.UsrPromParty.PartyUnitIdList.Add(usrUnitId);
        }
        else
        {
            this.UsrPromParty.PartyUnitIdList[LayerParam.PartyUnitSeq] = usrUnitId;
        }

        // The save is awaited before closing, so the layer stays open until the write finishes.
        await SingletonMonoBehaviour<SaveDataManager>.Instance.SaveUsrData();
        UiLayerManager.CloseLayer(false).Forget();

        return UniRx.Unit.Default;
    }

    private void CloseLayer()
    {
        UiLayerManager.CloseLayer(true).Forget();
    }
}
