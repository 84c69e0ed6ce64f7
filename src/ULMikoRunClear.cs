/*
 * Result layer shown after a run. It displays the score, high score, coins and bonus ratio, lists
 * each score bonus with its state, and offers retry or return home. InitializePostLogic takes a
 * Param from the layer manager, reads the master data and user save singletons, and fills the
 * texts. It then builds one node per MstRunMikoScoreBonus row in sorted order and wires both
 * buttons, each of which starts a scene load through SceneLoadManager.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ULMikoRunClear : UiLayerWithSlide
{
    /// <summary>
    /// Set by the layer manager during initialization and read-only from outside.
    /// </summary>
    public int LayerNum { get; private set; }

    /// <summary>
    /// Supplied by whoever opens the layer: the run's Score, whether it is a new high score, the
    /// Coin earned, the player-level bonus as a fraction, and the bonus ids obtained in this run.
    /// </summary>
    public class Param : UiLayerParameter
    {
        public int Score;
        public bool IsHighScore;
        public int Coin;
        public float PlayerLvBonus;
        public List<int> GotBnsList = new List<int>();
    }

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        // The cast throws if the caller passed a different UiLayerParameter type.
        LayerParam = (Param) layerParam;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;

        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        ScoreText.text = Utility.IntWithComma(LayerParam.Score);
        ScoreText.color = (LayerParam.IsHighScore) ? _colorGreen : Color.white;
        HighScoreText.text = Utility.IntWithComma(saveData.UsrMikoti.MaxScore);
        CoinText.text = Utility.IntWithComma(LayerParam.Coin);
        // Turns the fraction into a rounded percent: 0.25 shows 25%, and 0.126 gives 12.6, shown
        // as 13%.
        CoinBonusRatioText.text = Mathf.RoundToInt(LayerParam.PlayerLvBonus * 100).ToString() + "%";

        NodeList.Initialize();
        
        var scoreBonusEntities = MasterDataManager.MstRunMikoScoreBonus.GetSortedAll();

        foreach (MstRunMikoScoreBonusEntity entity in scoreBonusEntities)
        {
            var node = (UiMikoRunHighScoreBnsNode) NodeList.AddAndGetNode();
            var nodeParam = new UiMikoRunHighScoreBnsNode.Params();
            // The row's Id is passed on as the node's Score value.
            nodeParam.Score = entity.Id;
            nodeParam.TicketNum = entity.TicketNum;
            // There are three states. An id missing from ReceivedBonus sets neither flag. An id
            // received earlier sets only Received. An id received and also listed in GotBnsList
            // sets both. An id that is in GotBnsList but not in ReceivedBonus still shows as not
            // received.
            if (saveData.UsrMikoti.ReceivedBonus.Contains(entity.Id))
            {
                nodeParam.GotNow = LayerParam.GotBnsList.Contains(entity.Id);
                nodeParam.Received = true;
            }
            else
            {
                nodeParam.GotNow = false;
                nodeParam.Received = false;
            }
            // Nodes are initialized one after another, so this method returns only once every node
            // has finished.
            await node.Initialize(nodeParam);
        }
        
        RetryButton.gameObject.SetActive(true);
        HomeButton.gameObject.SetActive(true);
                
        RetryButton.onClick.AddListener(() => Retry());

        HomeButton.onClick.AddListener(() => GoToHome());
        
        return Unit.Default;
    }

    /// <summary>
    /// Activation does nothing further and completes at once.
    /// </summary>
    public override async UniTask<Unit> ActivateLogic()
    {
        
        return Unit.Default;
    }

    /// <summary>
    /// Reloads the run scene and passes FadePattern.Left as the second fade pattern, while GoToHome
    /// passes Normal twice and also plays a tap sound. The load task is not awaited.
    /// </summary>
    private void Retry()
    {
        SingletonMonoBehaviour<SceneLoadManager>.Instance.LoadScene(Scenes.Name.IsogeMikochi, null, false, SceneLoadManager.LoadingScreenName.Simple, FadeManager.FadePattern.Normal, FadeManager.FadePattern.Left).Forget();
    }
    
    #region Private Params

    private Param LayerParam;
    private UiLayerManager UiLayerManager;
    /// <summary>
    /// Tint for a new high score; every other score stays white.
    /// </summary>
    private Color _colorGreen = new Color(0.5810793f, 1, 0.4009434f);
    
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;
    
    #endregion

    #region InspectorParams

    [SerializeField] private TMPro.TextMeshProUGUI ScoreText;
    [SerializeField] private TMPro.TextMeshProUGUI HighScoreText;
    [SerializeField] private TMPro.TextMeshProUGUI CoinText;
    [SerializeField] private TMPro.TextMeshProUGUI CoinBonusRatioText;
    [SerializeField] private UiNodeList NodeList;
    [SerializeField] private Button RetryButton;
    [SerializeField] private Button HomeButton;

    #endregion
    
    private void GoToHome()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap);
        SingletonMonoBehaviour<SceneLoadManager>.Instance.LoadScene(Scenes.Name.Home, null, false, SceneLoadManager.LoadingScreenName.Simple, FadeManager.FadePattern.Normal, FadeManager.FadePattern.Normal).Forget();
    }
}
