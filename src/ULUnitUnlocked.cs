/*
 * Layer listing newly available units. It plays an optional sound, then builds one list node per
 * unit entity, each with the icon loaded for its instrument type. Closing it plays a tap sound,
 * closes the layer and calls DequeueEvent on the stage-clear layer passed in the parameters.
 */
using System.Collections.Generic;

using Cysharp.Threading.Tasks;

using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using UniRx;

public class ULUnitUnlocked : UiLayerWithSlide
{

    [SerializeField] Button OkButton;

    public int LayerNum { get; private set; }
    [SerializeField] UiNodeList UiUnitListComponent;
    [SerializeField] GameModels.Unit.AudioClass SE;

    Param LayerParam;
    UiLayerManager UiLayerManager;

    MasterDataManager MasterDataManager;
    UsrSaveData saveData;

    public class Param : UiLayerParameter
    {
        public List<MstUnitEntity> MstUnitEntities = null!;
        public ULStageClear UlStageClear = null!;
    }

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        LayerParam = (Param)layerParam;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        OkButton.onClick.AddListener(Close);
        OkButton.enabled = true;

        // Nothing plays unless both the entry and its clip are set.
        if (SE != null && SE.AudioClip != null)
        {
            SingletonMonoBehaviour<SEManager>.Instance.Play(SE.AudioClip, SE.Volume);
        }

        UiUnitListComponent.Initialize();

        // Each load and each node setup is awaited in turn, so nodes appear in list order; an
        // empty list leaves the list with no nodes.
        foreach (var mstUnit in LayerParam.MstUnitEntities)
        {
            // The icon path is the directory constant plus the enum name of the instrument type.
            var sprite = (Sprite)await Resources.LoadAsync<Sprite>(Const.RESOURCE_INSTRUMENT_ICON_DIR + mstUnit.InstrumentType.ToString());

            var nodeComponent = (UiUnitNode)UiUnitListComponent.AddAndGetNode();
            var uiUnitParam = new UiUnitNode.Params()
                                    {
                                        MstUnitId = mstUnit.Id,
                                        UsrUnitId = 9999,
                                        Cost = mstUnit.Cost,
                                        InstrumentIconImage = sprite,
                                    };

            await nodeComponent.Initialize(uiUnitParam);
        }

        return Unit.Default;
    }
    /// <summary>
    /// This returns without calling the base ActivateLogic, so the base activation behavior does
    /// not run for this layer.
    /// </summary>
    public async override UniTask<Unit> ActivateLogic()
    {
        return Unit.Default;
    }

    void Close()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap);
        UiLayerManager.CloseLayer(false).Forget();
        LayerParam.UlStageClear.DequeueEvent();
    }

}
