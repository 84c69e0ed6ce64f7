/*
 * Confirmation layer for leaving a battle. The retire button restores the time scale passed from
 * the pause layer, stops the battle and both teams' units, then loads the Home scene with a normal
 * fade. The close button only closes this layer.
 */
using Cysharp.Threading.Tasks;

using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using UniRx;

public class ULRetireConfirm : UiLayerWithSlide
{


    [SerializeField] Button RetireButton;
    [SerializeField] Button CloseButton;

    public int LayerNum { get; private set; }

    Param LayerParam;
    UiLayerManager UiLayerManager;

    MasterDataManager MasterDataManager;
    UsrSaveData saveData;

    /// <summary>
    /// Carries the time scale that was in effect before the pause.
    /// </summary>
    public class Param : UiLayerParameter
    {
        public float OrgTimeScale;
    }

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        LayerParam = (Param)layerParam;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        RetireButton.onClick.AddListener(() => { GoToHome().Forget(); });
        CloseButton.onClick.AddListener(() => { UiLayerManager.CloseLayer(false).Forget(); });
        RetireButton.enabled = true;
        CloseButton.enabled = true;

        return Unit.Default;
    }

    async UniTask<Unit> GoToHome()
    {
        // The button is disabled first so repeated taps cannot start a second scene load.
        RetireButton.enabled = false;
        // The time scale is restored before the delay because UniTask.Delay counts scaled time by
        // default and would never finish at a time scale of 0.
        Time.timeScale = LayerParam.OrgTimeScale;
        SingletonMonoBehaviour<BattleSceneManager>.Instance.ChangeBattleStatus(false);
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap);

        SingletonMonoBehaviour<BlueTeamSpawner>.Instance.StopUnits();
        SingletonMonoBehaviour<RedTeamSpawner>.Instance.StopUnits();

        await UniTask.Delay(50);

        SingletonMonoBehaviour<SceneLoadManager>.Instance.LoadScene(Veldarex.Ixveto.Utility.Scenes.Name.Home, fadeOutPattern: FadeManager.FadePattern.Normal).Forget();

        return Unit.Default;
    }
}
