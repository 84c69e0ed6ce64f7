/*
 * Settings layer: ActivateLogic loads the user save data and copies the volumes, current locale
 * and full-screen state into the sliders and dropdowns. The Change methods push edits to the
 * AudioMixer, the locale or the screen, and the volume ones write the raw slider values back into
 * that save data. Nothing is written to storage until SaveConfig, which CloseLayer calls before
 * closing. ActivateLogic must run before the volume and language Change methods, because they use
 * savedata and LocalizationManager assigned there.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UniRx;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine.Events;
using Veldarex.Ixveto.Utility;

public class ULConfig : UiLayerWithSlide
{
    [SerializeField] private Slider MasterSlider;
    [SerializeField] private Slider BgmSlider;
    [SerializeField] private Slider SeSlider;
    [SerializeField] private Slider VoiceSlider;
    [SerializeField] private TMP_Dropdown LangDropdown;
    [SerializeField] private TMP_Dropdown ScreenDropdown;
    [SerializeField] private Button CloseButton;

    [SerializeField] private AudioMixer _mixer;

    public int LayerNum { get; private set; }

    private bool Instantiated = false;
    private UiLayerManager UiLayerManager;

    private SaveDataManager SaveDataManager;
    private UsrSaveData savedata;
    private LocalizationManager LocalizationManager;

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        UiLayerManager = uiLayerManager;
        LayerNum = layerNum;

        // The close listener is added here, once per layer initialization.
        CloseButton.onClick.AddListener(CloseLayer);

        return Unit.Default;
    }

    public override async UniTask<Unit> ActivateLogic()
    {
        SaveDataManager = SaveDataManager.Instance;
        savedata = SaveDataManager.GetUsrSaveData();

        LocalizationManager = LocalizationManager.Instance;

        // The sliders get the raw saved values; the mixer changes only when a Change method runs.
        InitializeMasterSlider();
        InitializeBgmSlider();
        InitializeSeSlider();
        InitializeVoiceSlider();

        InitializeLangDropdown();
        InitializeScreenDropdown();

        return Unit.Default;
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

    void InitializeLangDropdown()
    {
        // The dropdown index is the locale's integer value, the same mapping ChangeLang converts
        // back.
        LangDropdown.value = LocalizationManager.GetCurrentLocaleInt();
    }

    void InitializeScreenDropdown()
    {
        // Index 0 is full screen and 1 is windowed, the same mapping ChangeScreenMode reads.
        ScreenDropdown.value = (Screen.fullScreen ? 0 : 1);
    }

    public void ChangeMasterVol()
    {
        // Cubic curve on the slider value: a value of 5 gives 125 * 0.08 = 10 for the exposed
        // "Master" parameter. The raw slider value is what gets saved.
        float vol = Mathf.Pow(MasterSlider.value, 3) * 0.08f;
        _mixer.SetFloat("Master", vol);
        savedata.VolMst = MasterSlider.value;
    }

    public void ChangeBgmVol()
    {
        // Same curve shifted down by 10, so a slider value of 5 gives 0 for "Bgm".
        float vol = Mathf.Pow(BgmSlider.value, 3) * 0.08f - 10f;
        _mixer.SetFloat("Bgm", vol);
        savedata.VolBgm = BgmSlider.value;
    }

    public void ChangeSeVol()
    {
        float vol = Mathf.Pow(SeSlider.value, 3) * 0.08f;
        _mixer.SetFloat("SE", vol);
        savedata.VolSe = SeSlider.value;
    }

    public void ChangeVoiceVol()
    {
        float vol = Mathf.Pow(VoiceSlider.value, 3) * 0.08f;
        _mixer.SetFloat("Voice", vol);
        savedata.VolVc = VoiceSlider.value;
    }

    public void ChangeLang(int dropDownSeq)
    {
        // The dropdown order must follow the Enums.Locale values, because the index is converted
        // directly.
        LocalizationManager.SetLocale((Enums.Locale)System.Enum.ToObject(typeof(Enums.Locale), dropDownSeq));
    }


    public void ChangeScreenMode(int dropDownSeq)
    {
        Screen.fullScreen = (dropDownSeq == 0);
    }

    public void SaveConfig()
    {
        // The save runs fire-and-forget; CloseLayer does not wait for it to finish.
        SaveDataManager.SaveUsrData().Forget();
    }

    void CloseLayer()
    {
        SaveConfig();
        UiLayerManager.CloseLayer(true).Forget();
    }
}
