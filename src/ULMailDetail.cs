/*
 * Shows one mail's detail layer and, the first time that mail is opened, grants its coins, tickets
 * and unit to the player's save data. InitializePostLogic does all the granting and saving. It
 * records whether the mail was opened before and adds rewards only for an unopened mail that has a
 * present. It then appends the mail id to OpenedEmails, saves, and asks the home scene to refresh
 * its counters and notice icons. ActivateLogic fills the texts from the entity and flags stored
 * there, so it depends on InitializePostLogic having run first.
 */
using Cysharp.Threading.Tasks;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Veldarex.Ixveto.Utility;

public class ULMailDetail : UiLayerWithSlide
{
    public int LayerNum { get; private set; }

    [SerializeField] private Button CloseButton;
    [SerializeField] private TextMeshProUGUI TitleText;
    [SerializeField] private TextMeshProUGUI DateText;
    [SerializeField] private TextMeshProUGUI BodyText;
    [SerializeField] private GameObject PresentBox;
    [SerializeField] private GameObject AlreadyReceivedObj;
    [SerializeField] private TextMeshProUGUI PresentCoinText;
    [SerializeField] private TextMeshProUGUI PresentTicketText;
    [SerializeField] private TextMeshProUGUI PresentUnitText;

    private MstMailEntity _mstMailEntity;

    private bool _hasPresent;

    /// <summary>
    /// Captured before the id is appended below, so it stays false for the whole first viewing. The
    /// already-received marker therefore appears only on later openings.
    /// </summary>
    private bool _isOpened;

    // 獲得するユニットのEntity
    private MstUnitEntity _presentUnitEntity;

    private ULMailDetail.Param LayerParam;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private SaveDataManager SaveDataManager;
    private UsrSaveData saveData;

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        LayerParam = (Param)layerParam;

        _mstMailEntity = LayerParam.MstMailEntity;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        SaveDataManager = SingletonMonoBehaviour<SaveDataManager>.Instance;
        saveData = SaveDataManager.GetUsrSaveData();

        // プレゼントがユニットがあればそのエンティティを取得しとく
        if (_mstMailEntity.MstUnitId > 0)
        {
            _presentUnitEntity =
                MasterDataManager.MstUnit.GetEntityFromId(_mstMailEntity.MstUnitId);
        }

        // プレゼントがあるか
        _hasPresent = _mstMailEntity.Coin > 0 ||
                      _mstMailEntity.Ticket > 0 ||
                      _mstMailEntity.MstUnitId > 0;

        // この開封済みメールか確認
        _isOpened = saveData.OpenedEmails.Any(id => id == _mstMailEntity.Id);

        // 未受け取りならプレゼントを付与
        if (!_isOpened && _hasPresent)
        {
            // コイン付与
            if (_mstMailEntity.Coin > 0)
            {
                saveData.Coin += _mstMailEntity.Coin;
            }
            // ガチャチケット付与
            if (_mstMailEntity.Ticket > 0)
            {
                saveData.ScoutTicket += _mstMailEntity.Ticket;
            }
            // ユニット付与
            if (_mstMailEntity.MstUnitId > 0)
            {
                // 所持ユニットから同じIDのデータを取得
                var usrUnitData =
                    saveData.UsrUnitList.FirstOrDefault(data => data.MstUnitId == _mstMailEntity.MstUnitId);
                // データが無ければ作る
                if (usrUnitData == null)
                {
                    var newUsrUnit =
                        GameModels.Unit.UnitModel.GetUnitInitialized(_mstMailEntity.MstUnitId, true);
                    saveData.UsrUnitList.Add(newUsrUnit);
                }
                // ユニットがもういればリミットブレイクを進める
                else if (usrUnitData.LimitBreak < Const.UNIT_LIMITBREAK_MAX)
                {
                    usrUnitData.LimitBreak++;
                }
            }

            // コイン・チケットのホーム画面表示を更新
            SingletonMonoBehaviour<HomeSceneManager>.Instance.UpdateCoinAndTicketView().Forget();
            // お知らせアイコン更新
            SingletonMonoBehaviour<HomeSceneManager>.Instance.UpdateNewTrophyNoticeIcon(saveData).Forget();
        }

        // 初めて開いたメールなら開封済みリストに追加してお知らせアイコン更新
        if (!_isOpened)
        {
            saveData.OpenedEmails.Add(_mstMailEntity.Id);
            await SaveDataManager.SaveUsrData();

            // お知らせアイコン更新
            SingletonMonoBehaviour<HomeSceneManager>.Instance.UpdateNewMailNoticeIcon(saveData).Forget();
        }

        // The listener is added during initialization, so each layer instance registers it once.
        CloseButton.onClick.AddListener(() => { CloseLayer(); });

        return Unit.Default;
    }

    public override async UniTask<Unit> ActivateLogic()
    {
        CloseButton.enabled = true;

        TitleText.text = _mstMailEntity.Title;
        DateText.text = _mstMailEntity.DispDate;
        BodyText.text = _mstMailEntity.Message;

        AlreadyReceivedObj.SetActive(_isOpened);

        if (_hasPresent)
        {
            PresentBox.SetActive(true);
            // Coin and ticket texts are set even when zero. A mail that only carries a unit shows
            // "0" for both.
            PresentCoinText.text = _mstMailEntity.Coin.ToString();
            PresentTicketText.text = _mstMailEntity.Ticket.ToString();
            PresentUnitText.text = _presentUnitEntity?.Name;
        }
        else
        {
            PresentBox.SetActive(false);
        }

        return Unit.Default;
    }

    private async UniTask<Unit> GainPresent()
    {
        return Unit.Default;
    }

    private void CloseLayer()
    {
        // Closing goes through the layer manager rather than deactivating this object directly.
        UiLayerManager.CloseLayer(true).Forget();
    }


    public class Param : UiLayerParameter
    {
        public MstMailEntity MstMailEntity;
    }
}
