/*
 * Asks the player to confirm quitting. The quit button saves user data and then exits the
 * application, and the close button closes the layer without saving.
 */
using Cysharp.Threading.Tasks;
using DarkTonic.MasterAudio;
using Veldarex.Ixveto.Utility;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ゲーム終了確認画面。
/// </summary>
public class ULQuitGameConfirm : UiLayerWithSlide
{
    public class Param : UiLayerParameter
    {
    }

    [SerializeField] private Button QuitButton;
    [SerializeField] private Button CloseButton;

    private Param           LayerParam;
    private UiLayerManager  UiLayerManager;
    private UsrSaveData     saveData;
    private ULScoutResult.Param _resultParam;

    public  int  LayerNum { get; private set; }

    // 初期化
    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum,
                                                                  UiLayerParameter layerParam)
    {
        this.UiLayerManager = uiLayerManager;
        this.saveData       = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        QuitButton.onClick.AddListener(() =>
        {
            QuitGame().Forget();
        });

        CloseButton.onClick.AddListener(() =>
        {
            UiLayerManager.CloseLayer(false).Forget();
        });

        return UniRx.Unit.Default;
    }

    private async UniTask<UniRx.Unit> QuitGame()
    {
        // Awaiting the save first means Application.Quit runs only after the write completes; in
        // the Unity editor, Application.Quit has no effect.
        await SingletonMonoBehaviour<SaveDataManager>.Instance.SaveUsrData();
        Application.Quit();

        return UniRx.Unit.Default;
    }
}
