/*
 * Confirmation layer shown during the opening. The skip button moves on to the next scene, and the
 * close button closes the layer through the UiLayerManager passed in at setup. InitializePostLogic
 * must run before the buttons do anything, since it stores the manager and adds the listeners.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ULSkipOpeningConfirm : UiLayerWithSlide
{
    [SerializeField]
    private Button SkipButton;

    [SerializeField]
    private Button CloseButton;

    public int LayerNum { get; private set; }

    private UiLayerManager UiLayerManager;

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;

        SkipButton.onClick.AddListener(() => GoToHome().Forget());
        CloseButton.onClick.AddListener(() => UiLayerManager.CloseLayer().Forget());

        SkipButton.enabled = true;
        CloseButton.enabled = true;

        return Unit.Default;
    }

    private async UniTask<Unit> GoToHome()
    {
        // Both buttons are disabled first, so repeated taps can't start the scene change twice or
        // close the layer during it.
        SkipButton.enabled = false;
        CloseButton.enabled = false;

        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        
        SingletonMonoBehaviour<OpeningSceneManager>.Instance.ToNextScene();

        return Unit.Default;
    }
}
