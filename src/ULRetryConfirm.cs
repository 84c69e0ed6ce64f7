/*
 * Confirmation layer that, on retry, restores the saved time scale, unpauses the battle, stops
 * both teams' units and reloads the battle scene for the same floor and stage; the close button
 * just closes the layer.
 */
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using UniRx;


/// <summary>
/// リトライ確認レイヤー
/// </summary>
public class ULRetryConfirm : UiLayerWithSlide
{
    // Button
    [SerializeField]
    private Button RetryButton;
    [SerializeField]
    private Button CloseButton;
    private ULRetryConfirm.Param LayerParam;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;
    public int LayerNum { get; private set; }


    /// <summary>
    /// パラメータ
    /// </summary>
    public class Param : UiLayerParameter
    {
        // 元の倍速
        public float OrgTimeScale;
    }


    /// 後処理つきの初期化処理
    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        // パラメータ取得
        LayerParam = (ULRetryConfirm.Param)layerParam;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;

        // 各インスタンス取得
        this.MasterDataManager = MasterDataManager.Instance;
        this.saveData = SaveDataManager.Instance.GetUsrSaveData();

        // Button
        RetryButton.onClick.AddListener(() => Retry().Forget());
        // Retry does not close this layer; the scene load that follows replaces it.
        CloseButton.onClick.AddListener(() => UiLayerManager.CloseLayer(false).Forget());

        // ボタン有効化
        RetryButton.enabled = true;
        CloseButton.enabled = true;
        // 結果を格納
        return Unit.Default;
    }


    /// もう一回挑戦
    private async UniTask<Unit> Retry()
    {
        // Disabled first so a second tap during the delay cannot start another reload; it is not
        // re-enabled here since the scene is replaced.
        RetryButton.enabled = false;

        Time.timeScale = LayerParam.OrgTimeScale;    // 倍速を戻す
        BattleSceneManager.Instance.ChangeBattleStatus(false);    // ポーズフラグを解除
        BlueTeamSpawner.Instance.StopUnits();
        RedTeamSpawner.Instance.StopUnits();
        // 効果音を鳴らす
        SEManager.Instance.Play(SEManager.RegularSE.Tap);

        // Time scale was restored first, and UniTask.Delay counts scaled time by default, so with
        // an OrgTimeScale of 2 this 50 ms wait passes in about 25 ms of real time.
        await UniTask.Delay(50);    // 一瞬待つ

        // 現ステージを呼ぶ
        SceneLoadManager.Instance.LoadScene(Name.Battle, new BattleSceneParameter(Name.Battle, BattleSceneManager.Instance.FloorId, BattleSceneManager.Instance.StageId), false, SceneLoadManager.LoadingScreenName.Simple, FadeManager.FadePattern.Normal, FadeManager.FadePattern.Left).Forget();

        return Unit.Default;
    }


}
