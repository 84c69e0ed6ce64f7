/*
 * Confirmation layer for giving up a run. Close only shuts the layer. Retire restores the time
 * scale saved by the opener, stops the battle through RunMikotiManager, plays a tap sound, waits
 * 50 ms and loads the Home scene. The opener must pass a Param with the time scale to restore,
 * because the pause layer that opens it has set the time scale to 0.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;


public class ULMikoRunRetireConfirm : UiLayerWithSlide
{
    #region Public Fields

    [SerializeField] private Button RetireButton;
    [SerializeField] private Button CloseButton;

    #endregion

    #region Private Params

    private Param LayerParam;
    private UiLayerManager UiLayerManager;
    public int LayerNum { get; private set; }
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;

    /// <summary>
    /// Time scale from before the pause. Time.timeScale persists across scene loads, so it is
    /// restored before Home is loaded.
    /// </summary>
    public class Param : UiLayerParameter
    {
        public float OrgTimeScale;
    }

    #endregion

    #region Public Method

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        LayerParam = (Param) layerParam;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;

        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        RetireButton.onClick.AddListener(() => GoToHome().Forget());
        CloseButton.onClick.AddListener(() => UiLayerManager.CloseLayer(false).Forget());

        RetireButton.enabled = true;
        CloseButton.enabled = true;
        return Unit.Default;
    }

    #endregion

    #region Private Method

    private async UniTask<Unit> GoToHome()
    {
        // Disabling the button first blocks repeated taps while the delay below runs.
        RetireButton.enabled = false;
        Time.timeScale = LayerParam.OrgTimeScale;
        SingletonMonoBehaviour<RunMikotiManager>.Instance.ChangeBattleStatus(false);
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap);
        // The delay counts scaled time, since ignoreTimeScale is false, so it only finishes
        // because the time scale was restored just above; with it still at 0, the wait would not
        // end.
        await UniTask.Delay(50, false);
        SingletonMonoBehaviour<SceneLoadManager>.Instance.LoadScene(Scenes.Name.Home, null, false, SceneLoadManager.LoadingScreenName.Simple, FadeManager.FadePattern.Normal, FadeManager.FadePattern.Normal).Forget();
        return Unit.Default;
    }

    #endregion
}
