/*
 * Runs the confirmation step of a select scout. It shows the ticket stock before and after one
 * use, and on confirm it grants the chosen unit, spends one ticket, saves, and opens the result
 * layer. InitializePostLogic must run first, because it caches the layer parameter and the save
 * data that Gacha reads, and it wires both buttons. Gacha does one of three things: it adds a new
 * unit record, raises the owned unit's limit break by one, or only flags that the limit break is
 * already at its cap. It then passes the unit and both flags to ULSelectScoutResult.Param.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using System;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Unit = GameModels.Unit;

/// <summary>
/// セレクトスカウトの確定レイヤー
/// </summary>
public class ULSelectScoutConfirm : UiLayerWithSlide
{
    [SerializeField]
    private TextMeshProUGUI CurrentTicketText;

    [SerializeField]
    private TextMeshProUGUI NewTicketText;

    [SerializeField]
    private Button GachaButton;

    [SerializeField]
    private Button CloseButton;

    [SerializeField]
    private GameObject Animation;

    [SerializeField]
    private GameObject UL_GachaResultPrefab;

    [SerializeField]
    private GameObject Mask;

    /// <summary>
    /// Carries the scout whose ticket stock is shown and spent, and the unit that a confirmed draw
    /// grants.
    /// </summary>
    public class Param : UiLayerParameter
    {
        public MstScoutEntity MstScoutEntity;
        public MstUnitEntity MstUnitEntity;
    }

    private Param LayerParam;

    private UiLayerManager UiLayerManager;

    public int LayerNum { get; private set; }

    private MasterDataManager MasterDataManager;

    private UsrSaveData saveData;

    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        LayerParam = (Param)layerParam;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        MasterDataManager = MasterDataManager.Instance;
        saveData = SaveDataManager.Instance.GetUsrSaveData();

        GachaButton.onClick.AddListener(() => Gacha().Forget());
        CloseButton.onClick.AddListener(() => UiLayerManager.CloseLayer().Forget());

        var scoutStatus = Unit.ScoutModel.GetScoutStatus(LayerParam.MstScoutEntity.Id);
        CurrentTicketText.text = scoutStatus.SelectableTicketStock.ToString();
        // Previews the stock after one draw; for example, a stock of 3 shows 3 now and 2 after.
        NewTicketText.text = (scoutStatus.SelectableTicketStock - 1).ToString();

        GachaButton.enabled = true;
        CloseButton.enabled = true;

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// ガチャする
    /// </summary>
    private async UniTask<UniRx.Unit> Gacha()
    {
        // Covers the layer before any save data changes.
        Mask.SetActive(true);

        // 登場ユーのユーを引いたかのフラグ
        var unitGotNow = false;
        // Set when a duplicate draw finds LimitBreak already at Const.UNIT_LIMITBREAK_MAX; the
        // unit record is then left unchanged.
        var unitLBWasMax = false;

        var mstUnit = LayerParam.MstUnitEntity;
        // Matches by master id; null means the player does not own this unit yet.
        var usrUnit = saveData.UsrUnitList.FirstOrDefault(data => data.MstUnitId == mstUnit.Id);
        if (usrUnit == null)
        {
            // 初めて引いたユニットだった場合
            // ユニット情報初期化
            usrUnit = Unit.UnitModel.GetUnitInitialized(mstUnit.Id, true);
            // Added to the save data's list so that the save below writes the new unit.
            saveData.UsrUnitList.Add(usrUnit);

            // ユニットを引いたフラグon
            unitGotNow = true;
        }
        else
        {
            // すでにユニットを持っていた場合
            if (usrUnit.LimitBreak < Const.UNIT_LIMITBREAK_MAX)
            {
                // 突破上限に達していないならレベル+1
                usrUnit.LimitBreak++;
            }
            else
            {
                // 突破上限に達していると
                // フラグを立てておく
                unitLBWasMax = true;
            }
        }

        // ガチャチケット-1
        var scoutStatus = Unit.ScoutModel.GetScoutStatus(LayerParam.MstScoutEntity.Id);
        // The ticket is spent in all three cases, including a duplicate draw at the limit break
        // cap.
        scoutStatus.SelectableTicketStock--;

        // セーブ
        await SaveDataManager.Instance.SaveUsrData();

        // チケット消費したので、ヘッダー更新
        HomeSceneManager.Instance.UpdateCoinAndTicketView().Forget();
        // Both header refreshes start only after the save has finished and are not awaited.
        HomeSceneManager.Instance.UpdateNewTrophyNoticeIcon(saveData).Forget();

        // 結果画面を表示
        UiLayerManager.Instance.AddLayer(UL_GachaResultPrefab, new ULSelectScoutResult.Param()
        {
            MstUnitEntity = mstUnit,
            UsrUnit = usrUnit,
            GotNow = unitGotNow,
            UnitLBWasMax = unitLBWasMax
        }).Forget();

        // AddLayer is not awaited, so this returns as soon as the result layer has been requested.
        return UniRx.Unit.Default;
    }
}
