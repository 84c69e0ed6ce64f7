/*
 * Pause panel for a battle. On initialization it remembers Time.timeScale and loads saved volumes
 * into four sliders. Becoming visible sets the time scale to 0, and hiding restores it and resumes
 * the battle. The Change*Vol methods push slider values to the audio mixer and into the save data,
 * which SaveVol writes out when the layer deactivates. Retry and retire open confirmation layers
 * that receive the remembered time scale so they can restore it.
 */
using Cysharp.Threading.Tasks;

using Veldarex.Ixveto.Utility;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using UniRx;
using static Veldarex.Ixveto.Utility.Scenes;
using UnityEngine.Audio;

using TMPro;

public class ULPauseBattle : UiLayerWithSlide
{

    [SerializeField] Button RetireButton;
    [SerializeField] Button RetryButton;
    [SerializeField] Button CloseButton;
    [SerializeField] GameObject RetryConfirmPrefab;
    [SerializeField] GameObject RetireConfirmPrefab;
    [SerializeField] Slider MasterSlider;
    [SerializeField] Slider BgmSlider;
    [SerializeField] Slider SeSlider;
    [SerializeField] Slider VoiceSlider;

    [SerializeField] AudioMixer _mixer = default!;

    public int LayerNum { get; private set; }

    UiLayerManager UiLayerManager;

    MasterDataManager MasterDataManager;

    SaveDataManager saveDataManager;
    UsrSaveData savedata;

    /// <summary>
    /// Time scale in effect when the layer opened; it is restored on hide and handed to the confirm
    /// layers.
    /// </summary>
    float timescale;

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        // The battle is stopped as soon as the layer initializes, and ToInvisiblePreLogic turns it
        // back on.
        SingletonMonoBehaviour<BattleSceneManager>.Instance.ChangeBattleStatus(false);
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveDataManager = SingletonMonoBehaviour<SaveDataManager>.Instance;
        savedata = saveDataManager.GetUsrSaveData();

        RetryButton.onClick.AddListener(() => { Retry(); });
        RetireButton.onClick.AddListener(() => { GoToHome(); });
        CloseButton.onClick.AddListener(() => { UiLayerManager.CloseLayer(true).Forget(); });
        RetireButton.enabled = true;
        RetryButton.enabled = true;
        CloseButton.enabled = true;
        // Retry is offered only on Story floors; elsewhere the button stops taking clicks and is
        // drawn at half opacity.
        if(SingletonMonoBehaviour<BattleSceneManager>.Instance.MstFloorEntity.FloorType != Enums.FloorType.Story)
        {
            RetryButton.enabled = false;
            RetryButton.image.color = new Color(1f, 1f, 1f, 0.5f);
        }

        // This is read here, before ToVisiblePostLogic sets Time.timeScale to 0, so it holds the
        // running value.
        timescale = Time.timeScale;

        InitializeMasterSlider();
        InitializeBgmSlider();
        InitializeSeSlider();
        InitializeVoiceSlider();

        return Unit.Default;
    }

    void Update()
    {
        // Escape makes the same close call as the close button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            UiLayerManager.CloseLayer(true).Forget();
        }
    }
    void InitializeMasterSlider()
    {
        MasterSlider.value = savedata.VolMst;
    }

    void InitializeBgmSlider()
    {
        BgmSlider.value = savedata.VolBgm;
    }

    void InitializeSeSlider()
    {
        SeSlider.value = savedata.VolSe;
    }

    void InitializeVoiceSlider()
    {
        VoiceSlider.value = savedata.VolVc;
    }

    public void ChangeMasterVol()
    {
        // Volume grows with the cube of the slider: a value of 5 gives 125 * 0.08 = 10, and 0
        // gives 0.
        var volume = Mathf.Pow(MasterSlider.value, 3f) * 0.08f;
        _mixer.SetFloat("Master", volume);
        savedata.VolMst = MasterSlider.value;
    }

    public void ChangeBgmVol()
    {
        // This is the same curve shifted down by 10, so a value of 5 gives 0.
        var volume = Mathf.Pow(BgmSlider.value, 3f) * 0.08f - 10;
        _mixer.SetFloat("Bgm", volume);
        savedata.VolBgm = BgmSlider.value;
    }

    public void ChangeSeVol()
    {
        var volume = Mathf.Pow(SeSlider.value, 3f) * 0.08f;
        _mixer.SetFloat("SE", volume);
        savedata.VolSe = SeSlider.value;
    }

    public void ChangeVoiceVol()
    {
        var volume = Mathf.Pow(VoiceSlider.value, 3f) * 0.08f;
        _mixer.SetFloat("Voice", volume);
        savedata.VolVc = VoiceSlider.value;
    }

    public void SaveVol()
    {
        saveDataManager.SaveUsrData().Forget();
    }

    public override UniTask<Unit> ToVisiblePostLogic()
    {
        Time.timeScale = 0;

        return base.ToVisiblePostLogic();
    }

    public override UniTask<Unit> ToInvisiblePreLogic()
    {
        Time.timeScale = timescale;
        SingletonMonoBehaviour<BattleSceneManager>.Instance.ChangeBattleStatus(true);

        return base.ToInvisiblePreLogic();
    }
    public override UniTask<Unit> DeactivateLogic()
    {
        // Volume changes exist only in savedata until this save runs.
        SaveVol();

        return base.DeactivateLogic();
    }

    void Retry()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Question);

        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(
            RetryConfirmPrefab,
            new ULRetryConfirm.Param()
            {
                OrgTimeScale = timescale
            }).Forget();
    }

    void GoToHome()
    {        
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Question);

        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(
            RetireConfirmPrefab,
            new ULRetireConfirm.Param()
            {
                OrgTimeScale = timescale
            }).Forget();
    }

}
