/*
 * Shows the failure panel after a lost stage, with three buttons: retry, exit to home, and open
 * party edit. Retry reloads the same stage on Story floors. On Tour and Challenge floors it
 * restarts from the floor's lowest-Id stage. A hint text picked by the player's level is also
 * filled in.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ULStageFail : UiLayerWithSlide
{
    public class Param : UiLayerParameter
    {
        public MstFloorEntity MstFloorEntity;
        public MstStageEntity MstStageEntity;
    }

    [SerializeField] private Button ExitButton;
    [SerializeField] private Button RetryButton;
    [SerializeField] private Button PartyEditButton;
    [SerializeField] private GameObject ULPartyEditPrefab;
    [SerializeField] private TextMeshProUGUI AchansHint;

    private Param LayerParam;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;

    public int LayerNum { get; private set; }

    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        LayerParam = (Param)layerParam;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;

        MasterDataManager = MasterDataManager.Instance;
        saveData = SaveDataManager.Instance.GetUsrSaveData();

        //---------- button skin + behavior
        switch (LayerParam.MstFloorEntity.FloorType)
        {
            // Other floor types add no retry listener, so that button does nothing on click.
            case Enums.FloorType.Story:
                RetryButton.onClick.AddListener(() => Retry());
                break;
            case Enums.FloorType.Tour:
            case Enums.FloorType.Challenge:
                RetryButton.onClick.AddListener(() => RetryFromFirstStage());
                break;
        }
        ExitButton.onClick.AddListener(() => GoToHome());
        PartyEditButton.onClick.AddListener(() => OpenPartyControlLayer());


        //------------
        ExitButton.enabled = true;
        // Buttons are usable at once; there is no staged event queue as on the clear screen.
        RetryButton.enabled = true;
        PartyEditButton.enabled = true;

        // random hint
        AchansHint.text = MasterDataManager.MstHint.GetRandomHint(saveData.PlayerLevel)?.Hint;

        return UniRx.Unit.Default;
    }

    private void Retry()
    {
        // Reloads the Battle scene for the same floor and stage.
        SceneLoadManager.Instance.LoadScene(Scenes.Name.Battle
                , new BattleSceneParameter(
                    Scenes.Name.Battle,
                    LayerParam.MstFloorEntity.Id,
                    LayerParam.MstStageEntity.Id
                )
                , loadingScreenName: SceneLoadManager.LoadingScreenName.Simple
                , fadeOutPattern: FadeManager.FadePattern.Normal
                , fadeInPattern: FadeManager.FadePattern.Left
                ).Forget();
    }
    private void GoToHome()
    {
        SceneLoadManager.Instance.LoadScene(Scenes.Name.Home
        , loadingScreenName: SceneLoadManager.LoadingScreenName.Simple
        , fadeOutPattern: FadeManager.FadePattern.Normal
        , fadeInPattern: FadeManager.FadePattern.Normal).Forget();
    }

    private void OpenPartyControlLayer()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        // Adds the party edit layer with no parameter; unlike the other buttons, no scene is
        // loaded.
        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(ULPartyEditPrefab, null, false, true, false, true).Forget();
    }

    private void RetryFromFirstStage()
    {
        // The lowest stage Id in the floor is taken as its first stage; First throws on a floor
        // with no stages.
        var firstStageID = MasterDataManager.MstStage
            .GetEntitiesFromFloorId(LayerParam.MstFloorEntity.Id)
            .OrderBy(x => x.Id).First().Id;

        SceneLoadManager.Instance.LoadScene(Scenes.Name.Battle
                , new BattleSceneParameter(
                    Scenes.Name.Battle,
                    LayerParam.MstFloorEntity.Id,
                    firstStageID
                )
                , loadingScreenName: SceneLoadManager.LoadingScreenName.Simple
                , fadeOutPattern: FadeManager.FadePattern.Normal
                , fadeInPattern: FadeManager.FadePattern.Left
                ).Forget();
    }
}
