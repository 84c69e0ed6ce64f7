/*
 * Shows the trophy bonus screen. Initialization caches the layer manager, master data and user
 * save data, and hooks up the close button. Each activation clears the new-bonus flag, fills three
 * node lists from the Level, Stage and Collect trophy bonus master entries, and prints trophy
 * counts and summed bonuses. InitializePostLogic must run before ActivateLogic, because activation
 * reads the fields it sets.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ULTrophy : UiLayerWithSlide
{
    /// <summary>
    /// Built rows keyed by master entry Id, one map per trophy type. Dictionary.Add throws on a
    /// repeated Id, so each type's master entries need unique Ids.
    /// </summary>
    private Dictionary<int,UiTrophyPlyrLvBnsNode> TrophyPlyrLvBnsNodeList  = new();
    private Dictionary<int,UiTrophyStgBnsNode> TrophyStgBnsNodeList  = new();
    private Dictionary<int,UiTrophyCollectBnsNode> TrophyCollectBnsNodeList  = new();
    
    public int LayerNum { get; private set; }

    [SerializeField] private UiNodeList UiTrophyCollectBnsListComponent;
    [SerializeField] private UiNodeList UiTrophyPlyrLvBnsListComponent;
    [SerializeField] private UiNodeList UiTrophyStgBnsListComponent;
    [SerializeField] private TextMeshProUGUI TrophyPlyrLvNumText;
    [SerializeField] private TextMeshProUGUI HpText;
    [SerializeField] private TextMeshProUGUI PowText;
    [SerializeField] private TextMeshProUGUI TrophyStgNumText;
    [SerializeField] private TextMeshProUGUI BlueText;
    [SerializeField] private TextMeshProUGUI RedText;
    [SerializeField] private TextMeshProUGUI BlackText;
    [SerializeField] private TextMeshProUGUI GoldText;
    [SerializeField] private TextMeshProUGUI TrophyCollectNumText;
    [SerializeField] private TextMeshProUGUI VltSpdText;
    [SerializeField] private TextMeshProUGUI VltInitText;
    [SerializeField] private Button CloseButton;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;

    /// <summary>
    /// Stores the references that activation depends on. The close listener is added only here, so
    /// later activations just toggle the button.
    /// </summary>
    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum,
        UiLayerParameter layerParam)
    {
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();
        
        CloseButton.onClick.AddListener(() => CloseLayer());

        return Unit.Default;
    }

    public override async UniTask<Unit> ActivateLogic()
    {
        // Fresh maps on each activation, so re-adding the same master Ids from an earlier
        // activation cannot collide in Add.
        TrophyPlyrLvBnsNodeList = new Dictionary<int, UiTrophyPlyrLvBnsNode>();
        TrophyStgBnsNodeList = new Dictionary<int, UiTrophyStgBnsNode>();
        TrophyCollectBnsNodeList = new Dictionary<int, UiTrophyCollectBnsNode>();
        
        UiTrophyPlyrLvBnsListComponent.Initialize();
        UiTrophyStgBnsListComponent.Initialize();
        UiTrophyCollectBnsListComponent.Initialize();
        
        // Re-enables the button that DeactivateLogic disabled, so closing works again once the
        // layer is shown.
        CloseButton.enabled = true;


        // Opening this screen counts as seeing the new bonuses. The flag is cleared before the
        // save and before the home notice icon reads the same save data, so both see false.
        // Neither call is awaited.
        saveData.HaveNewTrophyBonus = false;
       SingletonMonoBehaviour<SaveDataManager>.Instance.SaveUsrData().Forget();
       
       SingletonMonoBehaviour<HomeSceneManager>.Instance.UpdateNewTrophyNoticeIcon(saveData).Forget();

        var plyrMstEntityList = MasterDataManager.MstTrophyBonus.GetEntities(Enums.TrophyType.Level);
        var stgMstEntityList = MasterDataManager.MstTrophyBonus.GetEntities(Enums.TrophyType.Stage);
        var collectMstEntityList = MasterDataManager.MstTrophyBonus.GetEntities(Enums.TrophyType.Collect);

        // Per-type trophy counts. Each row below compares its TrophyNumCond only against the count
        // of its own type.
        var plyrLvTrophyNum = saveData.GetTrophyNum(Enums.TrophyType.Level);
        var stgTrophyNum = saveData.GetTrophyNum(Enums.TrophyType.Stage);
        var collectTrophyNum = saveData.GetTrophyNum(Enums.TrophyType.Collect);
        var totalBonus = TrophyModel.GetTotalBonus();
        
        TrophyPlyrLvNumText.text = plyrLvTrophyNum.ToString();
        TrophyStgNumText.text = stgTrophyNum.ToString();
        TrophyCollectNumText.text = collectTrophyNum.ToString();
        
        // Ratios become whole percentages, e.g. 0.25 gives "+25%". Mathf.RoundToInt sends a .5 to
        // the even integer, so 0.125 shows "+12%".
        HpText.text = "+" + Mathf.RoundToInt(totalBonus.HpRatioBonus*100).ToString() + "%";
        PowText.text = "+" + Mathf.RoundToInt(totalBonus.PowerRatioBonus*100).ToString() + "%";
        BlueText.text = "+" + Mathf.RoundToInt(totalBonus.BluePowerRatioBonus*100).ToString() + "%";
        RedText.text = "+" + Mathf.RoundToInt(totalBonus.RedPowerRatioBonus*100).ToString() + "%";
        BlackText.text = "+" + Mathf.RoundToInt(totalBonus.BlackPowerRatioBonus*100).ToString() + "%";
        GoldText.text = "+" + Mathf.RoundToInt(totalBonus.GoldPowerRatioBonus*100).ToString() + "%";
        VltSpdText.text = "+" + Mathf.RoundToInt(totalBonus.VltSpdBonus *100).ToString() + "%";
        // The initial bonus is printed raw, with no scaling or percent sign, e.g. 3 gives "+3".
        VltInitText.text = "+" + totalBonus.VltInitialBonus;

        foreach (MstTrophyBonusEntity mstPlyrEntity in plyrMstEntityList)
        {
            // A row is reached when the count meets or exceeds the condition. With a condition of
            // 10, counts 10 and 12 are reached and 9 is not.
            var enabled = mstPlyrEntity.TrophyNumCond <= plyrLvTrophyNum;
            // The cast throws InvalidCastException if the node returned by the list is not of this
            // type.
            var node = (UiTrophyPlyrLvBnsNode)UiTrophyPlyrLvBnsListComponent.AddAndGetNode();
            var nodeParam = new UiTrophyPlyrLvBnsNode.Params
            {
                MstTrophyBonusEntity = mstPlyrEntity,
                Enabled = enabled
            };
            // Rows are awaited one at a time, so they are set up in master entry order.
            await node.Initialize(nodeParam);
            TrophyPlyrLvBnsNodeList.Add(mstPlyrEntity.Id,node);
        }
        
        foreach (MstTrophyBonusEntity mstEntity in stgMstEntityList)
        {
            var enabled = mstEntity.TrophyNumCond <= stgTrophyNum;
            var node = (UiTrophyStgBnsNode)UiTrophyStgBnsListComponent.AddAndGetNode();
            var nodeParam = new UiTrophyStgBnsNode.Params
            {
                MstTrophyBonusEntity = mstEntity,
                Enabled = enabled
            };
            await node.Initialize(nodeParam);
            TrophyStgBnsNodeList.Add(mstEntity.Id,node);
        }
        
        foreach (MstTrophyBonusEntity mstEntity in collectMstEntityList)
        {
            var enabled = mstEntity.TrophyNumCond <= collectTrophyNum;
            var node = (UiTrophyCollectBnsNode)UiTrophyCollectBnsListComponent.AddAndGetNode();
            var nodeParam = new UiTrophyCollectBnsNode.Params
            {
                MstTrophyBonusEntity = mstEntity,
                Enabled = enabled
            };
            await node.Initialize(nodeParam);
            TrophyCollectBnsNodeList.Add(mstEntity.Id,node);
        }
        

        return Unit.Default;
    }

    /// <summary>
    /// Disabling the button component stops it reacting to clicks while the layer is inactive.
    /// </summary>
    public override async UniTask<Unit> DeactivateLogic()
    {
        CloseButton.enabled = false;
        return Unit.Default;
    }
    
    
    /// <summary>
    /// Hands closing to the layer manager without awaiting the returned task.
    /// </summary>
    private void CloseLayer()
    {
        UiLayerManager.CloseLayer(true).Forget();
    }
}
