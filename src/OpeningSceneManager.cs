/*
 * Runs a timed opening sequence. It first makes sure user save data exists and loads the mixer
 * volumes from it. Then it shows a list of texts one at a time with fades while voice clips play
 * on fixed delays, and finally marks the opening stage cleared and loads the home scene.
 * StartOpeningAsync drives the timeline, firing FadeToNextText and PlayVoice without awaiting them
 * so they overlap its own delays. The shared seq field holds the index of the text on screen, and
 * ToNextScene clears inScene so the timeline stops at its next check.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class OpeningSceneManager : SingletonMonoBehaviour<OpeningSceneManager>
{
    [SerializeField] private Button SkipButton;
    [SerializeField] private List<TextMeshProUGUI> TextList;
    [SerializeField] private List<AudioClip> VoiceList;
    [SerializeField] private GameObject ULConfirmSkipOpening;
    [SerializeField] private Volume Volume;
    [SerializeField] private AudioSource _audioSource;
    /// <summary>
    /// Filled from the Volume profile in InitializeAsync; TryGet leaves it null if the profile has
    /// no Bloom override.
    /// </summary>
    private Bloom Bloom;

    private UsrSaveData savedata = null;
    private float time;
    /// <summary>
    /// Cleared by ToNextScene; the timeline and FadeToNextText check it between steps so nothing
    /// new is shown after leaving.
    /// </summary>
    private bool inScene = true;

    protected override void Init()
    {
        InitializeAsync().Forget();
    }

    private async UniTask<Unit> InitializeAsync()
    {
        SaveDataManager saveDataManager = SaveDataManager.Instance;
        // セーブデータが無い場合は新規作成
        savedata = saveDataManager.GetUsrSaveData();
        // Save data is created and written before anything reads it, since LoadVolToMixer and
        // ToNextScene both use savedata.
        if (savedata == null)
        {
            saveDataManager.SaveData = SaveDataModel.GetNewUserData();
            await saveDataManager.SaveUsrData();
            savedata = saveDataManager.GetUsrSaveData();
        }

        foreach (TextMeshProUGUI text in TextList)
        {
            // A zero-duration fade sets alpha to 0 at once, so each later DOFade(1, ...) starts
            // from invisible.
            text.DOFade(0,0);
            text.gameObject.SetActive(false);
        }
        Volume.profile.TryGet(out Bloom);

        await MixerManager.Instance.LoadVolToMixer(savedata);

        SkipButton.onClick.AddListener(ConfirmSkipOpening);
        SkipButton.enabled = true;

        StartOpeningAsync().Forget();

        return Unit.Default;
    }

    /// <summary>
    /// Index of the text currently on screen; only FadeToNextText advances it.
    /// </summary>
    private int seq = 0;
    int GetSeqAndIncrement()
    {
        int ret = seq;
        seq++;
        return ret;
    }

    /// <summary>
    /// Fades the current text out, hides it, waits interval milliseconds if positive, then advances
    /// seq and fades the next text in; each fade lasts duration seconds, so a call with (1f, 330)
    /// takes about 2.33 seconds.
    /// </summary>
    private async UniTask<Unit> FadeToNextText(float duration, int interval = 0)
    {
        if (!inScene) { return Unit.Default; }
        await TextList[seq].DOFade(0, duration);
        TextList[seq].gameObject.SetActive(false);

        if (TextList.Count <= seq) { return Unit.Default; }
        if (interval > 0)
        {
            await UniTask.Delay(interval);
        }

        GetSeqAndIncrement();
        if (!inScene) { return Unit.Default; }
        TextList[seq].gameObject.SetActive(true);
        await TextList[seq].DOFade(1, duration);

        return Unit.Default;
    }

    private async UniTask<Unit> PlayVoice(int seq, int wait)
    {
        // Here seq is the voice index passed by the caller, not the field; a bad index or a
        // missing clip or source only logs an error and plays nothing.
        if (VoiceList.Count <= seq || VoiceList[seq].IsUnityNull() || _audioSource.IsUnityNull())
        {
            Debug.LogError("VoiceList broken. Invalid seq:"+seq);
            return Unit.Default;
        }
        // The wait is in milliseconds, counted from the call.
        await UniTask.Delay(wait);
        _audioSource.PlayOneShot(VoiceList[seq]);
        return Unit.Default;
    }

    private async UniTask<Unit> StartOpeningAsync()
    {
        BgmManager.Instance.ChangeBgm(9,0,0).Forget();
        await UniTask.Delay(2000);

        TextList[seq].gameObject.SetActive(true);
        PlayVoice(0, 600);
        await TextList[seq].DOFade(1, 1);

        await UniTask.Delay(5000);
        if (!inScene) { return Unit.Default; }

        // Neither call is awaited, so both run during the 5000 ms delay: the old text fades out
        // for 1 s, 330 ms pass, the next text starts fading in at 1330 ms, and voice 1 starts at
        // 1400 ms.
        FadeToNextText(1f, 330);
        PlayVoice(1, 1400);
        await UniTask.Delay(5000);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(2, 1200);
        await UniTask.Delay(8000);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(3, 1200);
        await UniTask.Delay(8000);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(4, 1200);
        await UniTask.Delay(7800);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(5, 1200);
        await UniTask.Delay(5200);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(6, 1200);
        await UniTask.Delay(4500);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(7, 1200);
        await UniTask.Delay(4000);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(8, 1200);
        await UniTask.Delay(5000);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(9, 1000);
        await UniTask.Delay(9000);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(10, 1200);
        await UniTask.Delay(2000);

        // Not awaited: bloom intensity rises from 0 to 10 over 0.5 s while the delay runs.
        FadeBloom(0,10,Bloom,0.5f);
        await UniTask.Delay(2500);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(11, 1200);
        await UniTask.Delay(4000);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(12, 1200);
        await UniTask.Delay(8200);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(13, 1200);
        await UniTask.Delay(6000);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f,600);
        PlayVoice(14, 1600);
        await UniTask.Delay(5200);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(15, 1200);
        await UniTask.Delay(4000);
        if (!inScene) { return Unit.Default; }

        FadeToNextText(1f);
        PlayVoice(16, 1200);
        await UniTask.Delay(9300);

        // The last text stays up for 9.3 s before the stage is recorded and the scene changes.
        ToNextScene();

        return Unit.Default;
    }

    public void ConfirmSkipOpening()
    {
        UiLayerManager.Instance.AddLayer(ULConfirmSkipOpening);
    }

    public void ToNextScene()
    {
        // Set first so a still-running timeline returns at its next check instead of advancing
        // texts after the scene load starts.
        inScene = false;

        //ステージクリア処理
        MstStageEntity entity = MasterDataManager.Instance.MstStage.GetEntityFromId(Const.STAGE_ID_OPENING);
        UsrStageStatus stat = StageModel.GetOrCreateStageStatus(savedata, entity);
        // TrophyGot is forced true below, so the gain step runs only when the flag was false
        // before this clear.
        bool gotBefore = stat.TrophyGot;
        stat.ClearedNum++;
        // The id is added once, so repeated clears add no duplicates while ClearedNum still counts
        // each one.
        if (!savedata.UsrStages.UsrStageFirstCleared.Contains(Const.STAGE_ID_OPENING))
        {
            savedata.UsrStages.UsrStageFirstCleared.Add(Const.STAGE_ID_OPENING);
        }
        stat.TrophyGot = true;

        // トロフィー取得演出処理
        if (!gotBefore && stat.TrophyGot)
        {
        TrophyModel.GainTrophy(Enums.TrophyType.Stage);
        }

        // The save and the scene load are both started without awaiting.
        SaveDataManager.Instance.SaveUsrData().Forget();

        SceneLoadManager.Instance.LoadScene(Scenes.Name.Home).Forget();
    }

    public static async UniTask<Unit> FadeBloom(float from,float to,Bloom bloom,float duration = 1f, Ease ease = Ease.Linear)
    {
        // Tweens the captured local from toward to and copies each step into the bloom intensity;
        // with (0, 10, 0.5f) and linear ease, intensity is 5 at 0.25 s.
        await DOTween.To(() => from, n => from = n, to, duration).OnUpdate(() =>
        {
            bloom.intensity.value = from;
        }).SetEase(ease);
        return Unit.Default;
    }
}
