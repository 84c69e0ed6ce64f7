/*
 * Confirms a level reset for one unit, spending one level reset point to refund the coins the
 * unit's levels cost. InitializePostLogic stores the parameter and wires the buttons.
 * ActivateLogic fills the coin and point texts and enables the reset button only while points
 * remain. LevelReset updates the save data and the unit, refreshes the home view if present,
 * awaits the save and closes the layer.
 */
using System.Collections.Generic;
using TMPro;
using UniRx;
using Veldarex.Ixveto.Utility;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class ULLevelResetConfirm : UiLayerWithSlide
{
    [SerializeField]
    private Sprite DisabledButtonImage;
    [SerializeField]
    private Sprite EnabledButtonImage;
    [SerializeField]
    private TextMeshProUGUI LevelResetButtonLabel;
    [SerializeField]
    private Button LevelResetButton;
    [SerializeField]
    private Button CloseButton;
    [SerializeField]
    private TextMeshProUGUI CurrentCoinText;
    [SerializeField]
    private TextMeshProUGUI CurrLevResetPtText;
    [SerializeField]
    private TextMeshProUGUI GainCoinText;

    public int LayerNum { get; private set; }

    private Param LayerParam = null;
    private UiLayerManager UiLayerManager = null;
    private UsrUnit _usrUnit = null;
    private MstUnitEntity _mstUnitEntity = null;
    private MasterDataManager MasterDataManager = null;
    private UsrSaveData saveData = null;
    /// <summary>
    /// Set on the first reset and never cleared here, so repeated taps, during the await or after
    /// it, run at most one reset.
    /// </summary>
    private bool proccessing = false;

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        LayerParam = (Param)layerParam;
        _usrUnit = LayerParam.UsrUnit;
        _mstUnitEntity = LayerParam.MstUnitEntity;
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        LevelResetButton.onClick.AddListener(() =>
        {
            LevelReset().Forget();
        });

        CloseButton.onClick.AddListener(() =>
        {
            CloseLayer();
        });

        return Unit.Default;
    }

    public override async UniTask<Unit> ActivateLogic()
    {
        CloseButton.enabled = true;


        CurrentCoinText.text = Utility.IntWithComma(saveData.Coin);
        CurrLevResetPtText.text = Utility.IntWithComma(saveData.LevResetPt);
        // Shows the same refund that LevelReset later adds to the coin total.
        GainCoinText.text = Utility.IntWithComma(MasterDataManager.MstUnitLevel.GetTotalCoinCost(_usrUnit.Level));

        // Zero or negative points give the disabled sprite, a half-transparent label and a
        // disabled button.
        if (saveData.LevResetPt <= 0)
        {
            LevelResetButton.image.sprite = DisabledButtonImage;
            LevelResetButtonLabel.color = new Color(LevelResetButtonLabel.color.r, LevelResetButtonLabel.color.g, LevelResetButtonLabel.color.b, 0.5f);
            LevelResetButton.enabled = false;
        }
        else
        {
            LevelResetButton.image.sprite = EnabledButtonImage;
            LevelResetButtonLabel.color = new Color(LevelResetButtonLabel.color.r, LevelResetButtonLabel.color.g, LevelResetButtonLabel.color.b, 1f);
            LevelResetButton.enabled = true;
        }

        return Unit.Default;
    }

    private async UniTask<Unit> LevelReset()
    {
        if (proccessing)
        {
            return Unit.Default;
        }

        proccessing = true;

        saveData.LevResetPt--;
        // Must be computed before Level is set to 1; a unit at level 30 is refunded
        // GetTotalCoinCost(30), not the cost for level 1.
        int total = MasterDataManager.MstUnitLevel.GetTotalCoinCost(_usrUnit.Level);
        saveData.Coin += total;
        _usrUnit.Level = 1;
        // All stored abilities are dropped along with the level.
        _usrUnit.MstAbilityIdList = new List<int>();

        HomeSceneManager homeSceneManager = SingletonMonoBehaviour<HomeSceneManager>.Instance;
        // The home scene manager may be absent, in which case the coin view is not refreshed.
        if (homeSceneManager != null)
        {
            homeSceneManager.UpdateCoinAndTicketView().Forget();
        }

        SEManager.Instance.Play(SEManager.RegularSE.OK2, 1f);

        // Unlike GainAbility, the save is awaited before the layer closes.
        await SaveDataManager.Instance.SaveUsrData();

        UiLayerManager.CloseLayer(false).Forget();
        return Unit.Default;
    }
    private void CloseLayer()
    {
        UiLayerManager.CloseLayer(true).Forget();
    }

    public class Param : UiLayerParameter
    {
        public UsrUnit UsrUnit;
        public MstUnitEntity MstUnitEntity;
    }
}
