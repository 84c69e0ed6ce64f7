/*
 * Lists the currently active mails and opens a detail layer for the one tapped. ActivateLogic
 * rebuilds the whole list on every activation. It resets the dictionary and the UiNodeList,
 * queries the active mails, and marks each node opened or unopened from the save data's
 * OpenedEmails. It also wires each node's button to OpenMailDetail, which plays a tap sound and
 * pushes a ULMailDetail layer carrying that mail.
 */
using System;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Veldarex.Ixveto.Utility;
using SEManager = Veldarex.Ixveto.Utility.SEManager;


public class ULMailList : UiLayerWithSlide
{
    public int LayerNum { get; private set; }

    [SerializeField] private UiNodeList UiUnitListComponent;
    [SerializeField] private GameObject ULMailDetailPrefab;
    [SerializeField] private Button CloseButton;

    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;

    private Dictionary<int, UiMailListNode> MailNodeList = new Dictionary<int, UiMailListNode>();
    private List<MstMailEntity> MstMailEntityList = new List<MstMailEntity>();
    private MstUnitEntity PrevMstUnitEntity = null;

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum,
        UiLayerParameter layerParam)
    {
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        CloseButton.onClick.AddListener(() => { CloseLayer(); });

        return Unit.Default;
    }

    public override async UniTask<Unit> ActivateLogic()
    {
        CloseButton.enabled = true;

        // Fresh dictionary and node list on each activation, so nodes built by an earlier
        // activation are not kept.
        MailNodeList = new Dictionary<int, UiMailListNode>();
        UiUnitListComponent.Initialize();
        MstMailEntityList = MasterDataManager.MstMail.GetActiveMails();

        // 有効なメールを描画
        int maxCount = MstMailEntityList.Count;
        for (int i = 0; i < maxCount; i++)
        {
            // Declared inside the loop, so each button's lambda captures its own mail rather than
            // the last one.
            var mstMailEntity = MstMailEntityList[i];
            var isOpened = saveData.OpenedEmails.Any(id => id == mstMailEntity.Id);
            var node = (UiMailListNode)UiUnitListComponent.AddAndGetNode();
            var nodeInfo = new UiMailListNode.Params
            {
                IsOpened = isOpened,
                MstMailEntity = mstMailEntity
            };

            // Each node is awaited before the next is built, so nodes are initialized in list
            // order.
            await node.Initialize(nodeInfo);

            node.MailButton.onClick.AddListener(() => { OpenMailDetail(mstMailEntity).Forget(); });
            // Dictionary.Add throws on a repeated key, so two active mails sharing an Id would
            // stop this loop.
            MailNodeList.Add(mstMailEntity.Id, node);
        }

        return Unit.Default;
    }

    public override async UniTask<Unit> DeactivateLogic()
    {
        // Blocks the close button while the layer is inactive. ActivateLogic turns it back on.
        CloseButton.enabled = false;

        return Unit.Default;
    }

    private async UniTask<Unit> OpenMailDetail(MstMailEntity mstMailEntity)
    {
        // タップ音
        SEManager.Instance.Play(SEManager.RegularSE.Tap);

        // The opened flags shown in this list are computed only in ActivateLogic. A mail opened
        // here appears as opened only after the list is activated again.
        UiLayerManager.AddLayer(ULMailDetailPrefab,
            new ULMailDetail.Param { MstMailEntity = mstMailEntity }).Forget();

        return Unit.Default;
    }

    private void CloseLayer()
    {
        UiLayerManager.CloseLayer(true).Forget();
    }
}
