/*
 * Runs a scene that pages through a set of message panels while random fireworks play in the
 * background. InitializeAsync loads or creates the save data, prepares the object pools, audio and
 * buttons, and records this stage as cleared. It then starts the endless firework chain and
 * StartAsync, which fades out the mask and shows the first page. Page navigation shares the seq
 * index: ToNextText and ToPrevText move it, ChangeText shows the matching panel, and the two
 * Refresh methods keep the page label and button states in step with it.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using static Enums;
using Pooler;
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class FromVeldarexManager : SingletonMonoBehaviour<FromVeldarexManager>
{
    [SerializeField]
    private Image InitialMaskImage;

    [SerializeField]
    private GameObject MessageBox;
    [SerializeField]
    private List<GameObject> MessageTextList;
    [SerializeField]
    private TextMeshProUGUI PageNumText;
    [SerializeField]
    private Button HomeButton;
    [SerializeField]
    private Button NextButton;
    [SerializeField]
    private Button PrevButton;

    [SerializeField]
    private List<GameObject> HanabiPrefabList;
    [SerializeField]
    private List<GameObject> HanabiPosList;
    [SerializeField]
    private List<AudioClip> HanabiSeList;

    private ElasticObjectPooler ElasticObjectPooler;
    private UsrSaveData savedata;
    /// <summary>
    /// Zero-based index of the page now shown in MessageTextList; only ToNextText and ToPrevText
    /// change it.
    /// </summary>
    private int seq = 0;


    protected override void Init()
    {
        // Fire-and-forget, so Init returns before loading, saving and the intro animations finish.
        InitializeAsync().Forget();
    }


    private async UniTask<Unit> InitializeAsync()
    {
        // Shown first so that pooling, hiding the panels and resetting the buttons all happen out
        // of sight until StartAsync fades it.
        InitialMaskImage.gameObject.SetActive(true);




        //データ初期化
        SaveDataManager _saveDataManager = SaveDataManager.Instance;

        savedata = _saveDataManager.GetUsrSaveData();
        // On a first launch there is no save yet: a fresh model is stored and saved, then read
        // back so savedata points at what the manager now holds.
        if (savedata == null)
        {
            _saveDataManager.SaveData = SaveDataModel.GetNewUserData();
            await _saveDataManager.SaveUsrData();

            savedata = _saveDataManager.GetUsrSaveData();
        }



        //表示準備
        ElasticObjectPooler = ElasticObjectPooler.Instance;

        //プールの最大サイズ上限データをセット
        foreach (GameObject obj in HanabiPrefabList)
        {
            ElasticObjectPooler.Pool(obj, 10, true);
        }

        await MixerManager.Instance.LoadVolToMixer(savedata);

        BgmManager.Instance.ChangeBgm(9, 0).Forget();




        //表示非表示初期化
        MessageBox.transform.localScale = Vector3.zero;
        foreach (GameObject obj in MessageTextList)
        {
            obj.SetActive(false);
        }

        // Home works from the start, while Next and Prev stay off until StartAsync has shown the
        // first page and set their real state.
        HomeButton.onClick.AddListener(GameStart);
        HomeButton.enabled = true;
        NextButton.enabled = false;
        PrevButton.enabled = false;


        //演出開始
        FireWorksRecursive().Forget();


        //トロフィー
        MstStageEntity _mstStageEntity = MasterDataManager.Instance.MstStage.GetEntityFromId(Const.STAGE_ID_DEV_MESSAGE);
        UsrStageStatus _usrStageStatus = StageModel.GetOrCreateStageStatus(savedata, _mstStageEntity);

        // Both flags are read before ClearedNum is incremented and TrophyGot is set, so they
        // describe the state before this visit.
        bool _isCleared = _usrStageStatus.ClearedNum >= 1;
        bool _isTrophy = _usrStageStatus.TrophyGot;


        // Each visit counts as one more clear. For example, ClearedNum 0 gives _isCleared false,
        // so the first bonus tickets are added and the count becomes 1; on the next visit
        // _isCleared is true and no tickets are added.
        _usrStageStatus.ClearedNum++;
        if (savedata.UsrStages.UsrStageFirstCleared.Contains(Const.STAGE_ID_DEV_MESSAGE) == false)
        {
            savedata.UsrStages.UsrStageFirstCleared.Add(Const.STAGE_ID_DEV_MESSAGE);
        }

        //勝利報酬付与
        if (!_isCleared)
        {
            savedata.ScoutTicket += _mstStageEntity.FirstBonusTicket;
        }



        // The trophy is always granted. GainTrophy fires only when it was missing before, so it
        // runs once across all visits.
        _usrStageStatus.TrophyGot = true;

        if (!_isTrophy && _usrStageStatus.TrophyGot)
        {
            TrophyModel.GainTrophy(TrophyType.Stage);
        }

        // The save is not awaited, so the page display starts without waiting for disk I/O.
        SaveDataManager.Instance.SaveUsrData().Forget();



        StartAsync().Forget();



        return Unit.Default;
    }


    private async UniTask<Unit> StartAsync()
    {
        MaskFadeAsync();

        // Holds the first page back for one second while the 0.4 s mask fade plays out.
        await UniTask.Delay(1000);

        NextButton.onClick.AddListener(() => ToNextText());
        PrevButton.onClick.AddListener(() => ToPrevText());

        RefreshPageNumberText();

        ShowObj(MessageBox);
        await ChangeText(0);

        RefreshTextControllButtonEnable();



        return Unit.Default;
    }



    private async UniTask<Unit> ChangeText(int textSeq)
    {
        // Out-of-range indices are ignored and leave the current panel visible.
        if (MessageTextList.Count <= textSeq)
        {
            return Unit.Default;
        }
        // Every panel is hidden first, so only the chosen page is ever visible.
        foreach (GameObject obj in MessageTextList)
        {
            obj.SetActive(false);
        }

        MessageTextList[textSeq].SetActive(true);

        await ShowObj(MessageTextList[textSeq]);

        return Unit.Default;
    }
    private async UniTask<Unit> ToNextText()
    {
        // Stops on the last page. With 3 pages and seq 2, 2 + 1 = 3 is not below 3, so nothing
        // happens.
        if (MessageTextList.Count <= seq + 1)
        {
            return Unit.Default;
        }

        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        // Both buttons are turned off during the transition so a quick second tap cannot start
        // another page change. RefreshTextControllButtonEnable turns them back on afterwards.
        NextButton.enabled = false;
        PrevButton.enabled = false;

        seq += 1;

        RefreshPageNumberText();

        await ChangeText(seq);

        RefreshTextControllButtonEnable();

        return Unit.Default;
    }
    private async UniTask<Unit> ToPrevText()
    {
        Debug.Log("aa");
        if (seq <= 0)
        {
            return Unit.Default;
        }
        Debug.Log("aa");

        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        NextButton.enabled = false;
        PrevButton.enabled = false;

        seq -= 1;

        RefreshPageNumberText();


        await ChangeText(seq);

        RefreshTextControllButtonEnable();

        return Unit.Default;
    }





    private void RefreshTextControllButtonEnable()
    {
        // DOFade with zero duration sets the alpha at once. For example, with 3 pages, seq 0 gives
        // a full-alpha Next and a Prev dimmed to 0.4; seq 2 reverses that.
        if (seq < MessageTextList.Count - 1)
        {
            NextButton.image.DOFade(1, 0);
            NextButton.enabled = true;
        }
        else
        {
            NextButton.image.DOFade(0.4f, 0);
            NextButton.enabled = false;
        }

        if (0 < seq)
        {
            PrevButton.image.DOFade(1, 0);
            PrevButton.enabled = true;
        }
        else
        {
            PrevButton.image.DOFade(0.4f, 0);
            PrevButton.enabled = false;
        }
    }
    private void RefreshPageNumberText()
    {
        // Shows the page one-based, so seq 0 of 3 panels reads "1/3".
        PageNumText.text = (seq + 1).ToString() + "/" + MessageTextList.Count.ToString();
    }



    //内容をアニメ付きで表示非表示する演出
    private async UniTask<Unit> ShowObj(GameObject obj, float scale = 1.0f)
    {
        obj.SetActive(true);

        // Gives a pop-in effect. The panel grows from zero to 5% past its target in 0.3 s, then
        // settles back in 0.1 s (for scale 1: 0 → 1.05 → 1).
        obj.transform.localScale = Vector3.zero;
        await obj.transform.DOScale(scale * 1.05f, 0.3f).SetEase(Ease.OutCubic);
        await obj.transform.DOScale(scale, 0.1f).SetEase(Ease.InSine);

        return Unit.Default;
    }
    private async UniTask<Unit> HideObj(GameObject obj)
    {
        // The reverse of ShowObj. The panel is reset to unit scale, swells to 1.05, shrinks to
        // zero, and only then is deactivated.
        obj.transform.localScale = Vector3.one;
        await obj.transform.DOScale(obj.transform.localScale.x * 1.05f, 0.3f).SetEase(Ease.OutCubic);
        await obj.transform.DOScale(0, 0.1f).SetEase(Ease.InSine);
        obj.SetActive(false);

        return Unit.Default;
    }

    //シーン始動時のマスクトランジション
    private async UniTask<Unit> MaskFadeAsync()
    {
        await InitialMaskImage.DOFade(0, 0.4f);
        // Disabling the Image once it is transparent stops it from drawing and from catching
        // raycasts over the buttons.
        InitialMaskImage.enabled = false;

        return Unit.Default;
    }



    /// <summary>
    /// The default of 100 means there is no previous position, since it matches no index in any
    /// list shorter than 101.
    /// </summary>
    public async UniTask<Unit> FireWorksRecursive(int prevSeq = 100)
    {
        if (HanabiPosList.Count <= 0 || HanabiPrefabList.Count <= 0)
        {
            return Unit.Default;
        }

        if (ElasticObjectPooler == null)
        {
            return Unit.Default;
        }

        GameObject prefab = HanabiPrefabList[Random.Range(0, HanabiPrefabList.Count)];
        int posSeq = Random.Range(0, HanabiPosList.Count);
        // Only one re-roll is made, so the same spot can still come up twice in a row; the re-roll
        // just makes that less likely.
        if (posSeq == prevSeq)
        {
            posSeq = Random.Range(0, HanabiPosList.Count);
        }
        GameObject pos = HanabiPosList[posSeq];

        GameObject _obj = ElasticObjectPooler.GetByObj(prefab, true);
        _obj.transform.position = pos.transform.position;
        _obj.SetActive(true);

        if (HanabiSeList.Count > 0)
        {
            SEManager.Instance.Play(HanabiSeList[Random.Range(0, HanabiSeList.Count)]);
        }

        // Random.Range with ints excludes its upper bound, so the wait is 500–999 ms.
        await UniTask.Delay(Random.Range(500, 1000));

        // The next call is started without being awaited, so each call ends at once and the chain
        // keeps going. It stops only when one of the guards above fails at the start of a call.
        FireWorksRecursive(posSeq).Forget();

        return Unit.Default;
    }



    public void GameStart()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        // Plays the tap sound and starts the load without awaiting it. The loading screen and the
        // two fade patterns are passed through unchanged to SceneLoadManager.
        SceneLoadManager.Instance.LoadScene(
                Name.Home,
                null,
                false,
                SceneLoadManager.LoadingScreenName.Simple,
                FadeManager.FadePattern.Normal,
                FadeManager.FadePattern.Left
            ).Forget();
    }

    public void OpenVeldarexTwitter()
    {
        Application.OpenURL("https://twitter.com/veldarex");
    }

}
