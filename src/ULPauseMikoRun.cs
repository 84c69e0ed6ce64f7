/*
 * Pause layer for the run. On init it stops the battle, records the current time scale and fills
 * four volume sliders from save data. Becoming visible sets the time scale to 0, and hiding
 * restores the recorded scale and resumes the battle. The slider handlers write the mixer and the
 * save data, and deactivation saves to storage. Retire stacks ULMikoRunRetireConfirm on top and
 * hands it the recorded scale so that layer can unpause before leaving.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class ULPauseMikoRun : UiLayerWithSlide
{
    #region Public Fields

    [SerializeField] private Button RetireButton;
    [SerializeField] private Button CloseButton;
    [SerializeField] private GameObject RetireConfirmPrefab;

    [SerializeField] private Slider MasterSlider;
    [SerializeField] private Slider BgmSlider;
    [SerializeField] private Slider SeSlider;
    [SerializeField] private Slider VoiceSlider;

    [SerializeField] private AudioMixer _mixer;

    #endregion

    #region Private Params

    private UiLayerManager UiLayerManager;
    public int LayerNum { get; private set; }
    private MasterDataManager MasterDataManager;
    private SaveDataManager saveDataManager;
    private UsrSaveData savedata;
    
    /// <summary>
    /// Time scale captured at initialization, then restored on hide and passed to the retire
    /// confirmation.
    /// </summary>
    float timescale;

    #endregion

    #region Public Method

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;

        SingletonMonoBehaviour<RunMikotiManager>.Instance.ChangeBattleStatus(false);
        
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveDataManager = SingletonMonoBehaviour<SaveDataManager>.Instance;
        savedata = saveDataManager.GetUsrSaveData();

        RetireButton.onClick.AddListener(() => GoToHome());
        CloseButton.onClick.AddListener(() => UiLayerManager.CloseLayer(true).Forget());

        RetireButton.enabled = true;
        CloseButton.enabled = true;

        // Read here so the value from before this layer pauses the game can be restored; read
        // after ToVisiblePostLogic, it would be 0.
        timescale = Time.timeScale;

        InitializeMasterSlider();
        InitializeBgmSlider();
        InitializeSeSlider();
        InitializeVoiceSlider();
        
        return Unit.Default;
    }

    /// <summary>
    /// Escape closes the layer the same way the Close button does. Update still runs every frame
    /// while the time scale is 0.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            UiLayerManager.CloseLayer(true).Forget();
        }
    }

    private void InitializeMasterSlider()
    {
        MasterSlider.value = savedata.VolMst;
    }

    private void InitializeBgmSlider()
    {
        BgmSlider.value = savedata.VolBgm;
    }

    private void InitializeSeSlider()
    {
        SeSlider.value = savedata.VolSe;
    }

    private void InitializeVoiceSlider()
    {
        VoiceSlider.value = savedata.VolVc;
    }

    /// <summary>
    /// Volume curve is value cubed times 0.08: a slider value of 5 gives 10, and 0 gives 0. The
    /// result is written to the mixer's exposed "Master" parameter.
    /// </summary>
    public void ChangeMasterVol()
    {
        var db = Mathf.Pow(MasterSlider.value, 3) * 0.08f;
        _mixer.SetFloat("Master", db);
        // The raw slider value is saved, not the mixer value, so InitializeMasterSlider can
        // restore it directly.
        savedata.VolMst = MasterSlider.value;
    }
    
    public void ChangeBgmVol()
    {
        // Same curve shifted down by 10, so at equal slider values BGM sits 10 below the other
        // channels: a value of 5 gives 10 - 10 = 0.
        var db = Mathf.Pow(BgmSlider.value, 3) * 0.08f - 10.0f;
        _mixer.SetFloat("Bgm", db);
        savedata.VolBgm = BgmSlider.value;
    }
    
    public void ChangeSeVol()
    {
        var db = Mathf.Pow(SeSlider.value, 3) * 0.08f;
        _mixer.SetFloat("SE", db);
        savedata.VolSe = SeSlider.value;
    }
    
    public void ChangeVoiceVol()
    {
        var db = Mathf.Pow(VoiceSlider.value, 3) * 0.08f;
        _mixer.SetFloat("Voice", db);
        savedata.VolVc = VoiceSlider.value;
    }

    /// <summary>
    /// Starts an asynchronous write of the whole user save and does not await it.
    /// </summary>
    public void SaveVol()
    {
        saveDataManager.SaveUsrData().Forget();
    }

    #endregion

    public override UniTask<Unit> ToVisiblePostLogic()
    {
        // Freezes scaled game time while the pause layer is visible.
        Time.timeScale = 0;

        return base.ToVisiblePostLogic();
    }

    public override UniTask<Unit> ToInvisiblePreLogic()
    {
        // Restores the captured scale and resumes the battle before the hide transition runs.
        Time.timeScale = timescale;
        SingletonMonoBehaviour<RunMikotiManager>.Instance.ChangeBattleStatus(true);
        return base.ToInvisiblePreLogic();
    }

    public override UniTask<Unit> DeactivateLogic()
    {
        SaveVol();
        return base.DeactivateLogic();
    }


    #region Private Method

    /// <summary>
    /// Leaves this layer open and adds the confirmation on top through the UiLayerManager
    /// singleton, with the scale from before the pause.
    /// </summary>
    private void GoToHome()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Question);
        
        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(RetireConfirmPrefab, new ULMikoRunRetireConfirm.Param
        {
            OrgTimeScale = timescale
        }).Forget();
    }

    #endregion
}
