/*
 * Shows the outcome of a promo post: likes, reposts and comments from the parameter, plus follower
 * and coin totals read from save data. The save data already holds the new totals, so the screen
 * starts from total minus gain and then counts up to the total. InitializePostLogic fills every
 * text, wires the OK button and plays the result sound. It then starts Play without awaiting it,
 * so the layer opens while the animation runs.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Veldarex.Ixveto.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// プロモ投稿結果画面。
/// </summary>
public class ULPromResult : UiLayerWithSlide
{
    /// <summary>
    /// Values for one result. PlusFollowerNum and PlusCoinNum must match what was already added to
    /// the saved Followers and Coin, or the shown starting values and the count-up will be off.
    /// </summary>
    public class Param : UiLayerParameter
    {
        public int GoodNum;
        public int RepostNum;
        public int CommentNum;
        public int PlusFollowerNum;
        public int PlusCoinNum;
        public int PromPoint;
    }

    [SerializeField] private UiPromMyHolotterNode MyHolotterNode;
    [SerializeField] private TextMeshProUGUI       CurrFollowerText;
    [SerializeField] private TextMeshProUGUI       CurrCoinText;
    [SerializeField] private TextMeshProUGUI       PlusFollowerText;
    [SerializeField] private TextMeshProUGUI       PlusCoinText;
    [SerializeField] private TextMeshProUGUI       PromPointText1;
    [SerializeField] private TextMeshProUGUI       PromPointText2;
    [SerializeField] private Button                OkButton;
    [SerializeField] private AudioClip             ResultSE;

    private Param             LayerParam;
    private UiLayerManager    UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData       saveData;

    public  int  LayerNum { get; private set; }

    // 初期化
    public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum,
                                                                  UiLayerParameter layerParam)
    {
        // 引数から設定
        LayerParam     = (Param)layerParam;
        UiLayerManager = uiLayerManager;
        LayerNum       = layerNum;

        this.MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        this.saveData          = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();


        // Allツイート描画
        this.MyHolotterNode.GoodText.text   = Utility.IntWithComma(LayerParam.GoodNum);
        this.MyHolotterNode.RepostText.text = Utility.IntWithComma(LayerParam.RepostNum);
        this.MyHolotterNode.CommentText.text = Utility.IntWithComma(LayerParam.CommentNum);


        // フォロワー描画
        this.CurrFollowerText.text =
            Utility.IntWithComma(this.saveData.Followers - LayerParam.PlusFollowerNum);
        this.PlusFollowerText.text = "+" + Utility.IntWithComma(LayerParam.PlusFollowerNum);

        // プロモコイン
        this.CurrCoinText.text = Utility.IntWithComma(this.saveData.Coin - LayerParam.PlusCoinNum);
        this.PlusCoinText.text = "+" + Utility.IntWithComma(LayerParam.PlusCoinNum);

        // プロモスコア
        this.PromPointText1.text = LayerParam.PromPoint.ToString();
        this.PromPointText2.text = LayerParam.PromPoint.ToString();

        OkButton.onClick.AddListener(() =>
        {
            UiLayerManager.CloseLayer(true).Forget();
        });

        // Plays as soon as the texts are set, before the delayed animation begins.
        SingletonMonoBehaviour<SEManager>.Instance.Play(this.ResultSE);

        // 表示・演出再生
        Play().Forget();

        return UniRx.Unit.Default;
    }


    /// <summary>
    /// Timeline after opening: wait 500 ms, punch both gain texts twice in parallel, wait 200 ms,
    /// then count both totals up from their starting values to the saved values at the same time.
    /// </summary>
    public async UniTask<UniRx.Unit> Play()
    {
        await UniTask.Delay(500);

        List<UniTask> task;
        task = new List<UniTask>()
        {
            Utility.PunchText(1.4f, 0.5f, this.PlusFollowerText),
            Utility.PunchText(1.4f, 0.5f, this.PlusCoinText),
        };
        // Awaiting a list of UniTask waits until every task in it finishes, so the second pair of
        // punches starts only after both first punches end.
        await task;


        task = new List<UniTask>()
        {
            Utility.PunchText(1.4f, 0.5f, this.PlusFollowerText),
            Utility.PunchText(1.4f, 0.5f, this.PlusCoinText),
        };
        await task;


        await UniTask.Delay(200);


        task = new List<UniTask>()
        {
            Utility.CountUpText(this.saveData.Followers - LayerParam.PlusFollowerNum,
                                this.saveData.Followers,
                                this.CurrFollowerText),
            Utility.CountUpText(this.saveData.Coin - LayerParam.PlusCoinNum,
                                this.saveData.Coin,
                                this.CurrCoinText),
        };
        await task;

        return UniRx.Unit.Default;
    }
}
