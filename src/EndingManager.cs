/*
 * Plays the end credits. Init starts InitializeAsync, which loads or creates the user save data,
 * pools the firework prefabs, loads one UI unit prefab per user unit, hides every credit object,
 * places the camera, wires the buttons and then starts StartEndRollAsync. That timeline pops
 * credit boxes in and out while SpawnUnit adds units one at a time, using the seq counter to pick
 * both the prefab and the spawn position. It then switches to a night scene with a firework loop,
 * records the stage clear and trophy in the save data, and finally enables NextButton.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using static Enums;
using System;
using UniRx;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using Unity.VisualScripting;


/// <summary>エンドロール管理(UI用・動的Spineパーツ・インスタンス管理)</summary>
public class EndingManager: SingletonMonoBehaviour <EndingManager>
{
    [SerializeField] private Image InitialMaskImage; // 初期表示用マスク
    [SerializeField] private Button ConfigButton;
    [SerializeField] private GameObject ULConfigPrefab;
    /// <summary>
    /// SpawnUnit indexes this list with the same counter it uses for UnitPrefabList, so each prefab
    /// that gets spawned needs an entry at the same index here.
    /// </summary>
    [SerializeField] private List<GameObject> InitialSpawnPosList; // UIユニット1～3生成Posリスト
    [SerializeField] private GameObject ProdStaffBox; // ボックス例
    [SerializeField] private GameObject ProdStaffText1; // ボックス例
    [SerializeField] private GameObject ProdStaffText2; // ボックス例
    [SerializeField] private GameObject ProdStaffText3; // ボックス例
    [SerializeField] private GameObject MaterialProviderBox;
    [SerializeField] private GameObject SpecialThanksBox;
    [SerializeField] private GameObject SpecialThanksText1;
    [SerializeField] private GameObject SpecialThanksText2;
    [SerializeField] private List<UnityEngine.SpriteRenderer> DefaultFieldSpriteList; // フィールド叢スプライトリスト
    [SerializeField] private GameObject GrassObj; // 叢オブジェクト
    [SerializeField] private GameObject GrassNightObj; // 叢オブジェクト
    /// <summary>
    /// ChangeCamera moves the main camera to the position of one of these objects and uses that
    /// object's localScale.x as the orthographic size.
    /// </summary>
    [SerializeField] private GameObject CameraPosDefault; // カメラ位置(default)
    [SerializeField] private GameObject CameraPosSecond; // カメラ位置(second)
    [SerializeField] private GameObject CameraPosLast; // カメラ位置(last)
    [SerializeField] private TextMeshProUGUI ThankYouText; // ThankYouText
    [SerializeField] private UnityEngine.UI.Button NextButton; // タイトル画面への遷移ボタン
    [SerializeField] private GameObject Kamifubuki; // 紙吹雪
    [SerializeField] private List<GameObject> HanabiPrefabList; // 花火プレハブリスト
    [SerializeField] private List<GameObject> HanabiPosList; // 花火生成Posリスト
    [SerializeField] private List<AudioClip> HanabiSeList; // 花火SEリスト
    [SerializeField] private GameObject LastTalentsObj; // 豪華スペシャルゲスト

    private float unitSpawnInterval = 4f; // UIユニット生成間隔(秒)
    private Pooler.ElasticObjectPooler ElasticObjectPooler;
    private UsrSaveData savedata;
    private float time;
    private List<GameObject> UnitPrefabList; // プレハブリスト
    private List<GameObject> UnitObjList; // オブジェクトリスト
    /// <summary>
    /// Only GetSeqAndIncrement advances this counter, and it starts at 0, so the first spawned unit
    /// uses prefab 0 and spawn position 0.
    /// </summary>
    private int seq = 0; // 何番目のオブジェクトを扱うか


    /// <inheritdoc />
    protected override void Init()
    {
        // Init does not wait for the result; InitializeAsync runs on its own and starts the end
        // roll when it finishes.
        InitializeAsync().Forget();
    }
    /// <summary>初期化: クラス</summary>
    private async UniTask<UniRx.Unit> InitializeAsync()
    {
        // The mask covers the scene while it is being set up, and MaskFadeAsync fades it away when
        // the end roll starts.
        InitialMaskImage.gameObject.SetActive(true);
        // 初期データ準備
        UnitPrefabList = new List<GameObject>();
        UnitObjList = new List<GameObject>();
        var saveDataManager = SaveDataManager.Instance;
        savedata = saveDataManager.GetUsrSaveData();
        // With no save data, a new user record is created and saved, then read back, so savedata
        // refers to the object the manager now holds.
        if (savedata == null)
        {
            saveDataManager.SaveData = SaveDataModel.GetNewUserData();
            await saveDataManager.SaveUsrData();
            savedata = saveDataManager.GetUsrSaveData();
        }

        // プールの初期化
        ElasticObjectPooler = Pooler.ElasticObjectPooler.Instance;

        // 花火プレハブリストのプール
        foreach (var obj in HanabiPrefabList)
        {
            // Each firework prefab is pooled with 10 instances before FireWorksRecursive asks the
            // pooler for them.
            ElasticObjectPooler.Pool(obj, 10, true, null, 0.5f);
        }

        // データ反映
        var allUnitInfoList = GameModels.Unit.UnitModel.GetUsrUnitByLevelDesc(); // ロード待ち
        // Prefabs load one after another in the order the model returns, and that order is the
        // order in which units appear on screen.
        foreach (var usrUnit in allUnitInfoList)
        {
            // プレハブ準備
            var handle = Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + usrUnit.MstUnitId.ToString());
            var UnitPrefab = (GameObject)await handle;
            // A unit whose prefab fails to load is logged and skipped, so UnitPrefabList can be
            // shorter than the user's unit list and later units shift down one index.
            if (UnitPrefab.IsUnityNull()){
                UnityEngine.Debug.LogError("Invalid MstUnitId found in UsrUnitList: " + usrUnit.MstUnitId.ToString());
                continue;
            }
            UnitPrefabList.Add(UnitPrefab);
        }

        // BGM再生
        await MixerManager.Instance.LoadVolToMixer(savedata);
        BgmManager.Instance.ChangeBgm(10, 0f, 0f).Forget();

        // オブジェクトのセットアップ
        ProdStaffBox.SetActive(false); // 非表示
        ProdStaffText1.SetActive(false); // 非表示
        ProdStaffText2.SetActive(false); // 非表示
        ProdStaffText3.SetActive(false); // 非表示
        MaterialProviderBox.SetActive(false); // 非表示
        SpecialThanksBox.SetActive(false); // 非表示
        SpecialThanksText1.SetActive(false); // 非表示
        SpecialThanksText2.SetActive(false); // 非表示
        ThankYouText.gameObject.SetActive(false); // 非表示
        Kamifubuki.SetActive(false);
        LastTalentsObj.SetActive(false);
        GrassNightObj.SetActive(false);
        GrassObj.SetActive(true);
        // カメラ位置
        await ChangeCamera(CameraPosDefault, 0f);
        ConfigButton.onClick.AddListener(OpenConfig);
        NextButton.onClick.AddListener(ToNextScene);
        // Only the Button component is disabled, and StartEndRollAsync turns it back on at its
        // very end.
        NextButton.enabled = false;

        StartEndRollAsync().Forget();
        return UniRx.Unit.Default;
    }

    /// <summary>生成位置順のSeqを取得して、内部のインクリメントを行う</summary>
    private int GetSeqAndIncrement()
    {
        // Returns the value from before the increment: if seq is 3, this returns 3 and leaves seq
        // at 4.
        var currentSeq = seq;
        seq++;
        return currentSeq;
    }
    
    /// <summary>ユニットオブジェクト生成：キャラを上から流していき、位置順に下から表示する</summary>
    private async UniTask<UniRx.Unit> SpawnUnit(int num = 1){
        for (int i = 0; i < num; i++){
            // 生成番号 プレハブが尽きたら終了
            var index = GetSeqAndIncrement();
            // Once the counter passes the prefab count, the loop stops; seq still keeps rising, so
            // every later call stops here as well.
            if (UnitPrefabList.Count <= index){
                break;
            }
            // UIUnit生成
            var unit = GameObject.Instantiate(UnitPrefabList[index], InitialSpawnPosList[index].transform);
            unit.GetComponent<Spine.Unity.SkeletonGraphic>().AnimationState.SetAnimation(trackIndex: 0, animationName: Enums.Animation.Walk.ToString(), loop: true); // 歩行状態で演出
            UnitObjList.Add(unit);
            // The pop-in is not awaited, so units inside one call appear back to back.
            ShowObj(unit, 1f).Forget();
        }
        return UniRx.Unit.Default;
    }
    
    /// <summary>
    /// Runs the whole credit timeline. It makes 19 SpawnUnit calls with the default count of one,
    /// so at most 19 units appear and any further prefabs are never shown.
    /// </summary>
    private async UniTask<UniRx.Unit> StartEndRollAsync(){
        // The 0.4 s mask fade runs alongside the first spawns.
        MaskFadeAsync().Forget();
        await UniTask.Delay(TimeSpan.FromMilliseconds(400)); // 少しの遅延後出現
        SpawnUnit().Forget();
        await UniTask.Delay(TimeSpan.FromMilliseconds(400)); // 少しの遅延後出現
        SpawnUnit().Forget();
        await UniTask.Delay(TimeSpan.FromMilliseconds(400)); // 少しの遅延後出現
        SpawnUnit().Forget();
        await UniTask.Delay(TimeSpan.FromMilliseconds(400)); // 少しの遅延後出現
        
// プロデューススタッフ
        {
            // Text1 is switched on directly rather than through ShowObj, so it appears as the box
            // pops in.
            ProdStaffText1.SetActive(true);
            await ShowObj(ProdStaffBox, 1f); // フェードイン待ち
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            // Awaiting HideObj holds the timeline for its 0.6 s of tweens before the next text is
            // shown.
            await HideObj(ProdStaffText1); // フェードアウト待ち

            await ShowObj(ProdStaffText2, 1f); // フェードイン待ち
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            await HideObj(ProdStaffText2); // フェードアウト待ち

            await ShowObj(ProdStaffText3, 1f); // フェードイン待ち
            await UniTask.Delay(TimeSpan.FromMilliseconds(900));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));

            // 夕焼けへ
            FadeToYuuyake().Forget();

            await HideObj(ProdStaffBox); // フェードアウト待ち
        }
// 法人スタッフ
        {
            await ShowObj(MaterialProviderBox, 1f); // フェードイン待ち
            await UniTask.Delay(TimeSpan.FromMilliseconds(900));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
            await HideObj(MaterialProviderBox); // フェードアウト待ち
        }
// スペシャルサンクスゲスト
        {
            SpecialThanksText1.SetActive(true);
            await ShowObj(SpecialThanksBox, 1f); // フェードイン待ち
            await UniTask.Delay(TimeSpan.FromMilliseconds(900));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(1000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(1000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(1000));
            SpawnUnit().Forget();
            await UniTask.Delay(TimeSpan.FromMilliseconds(1000));
            await HideObj(SpecialThanksBox); // フェードアウト待ち
        }
        // 画面フェードアウト
        var fadeManager = FadeManager.Instance;
        // The wait matches the 2 s fade-out, so the camera, grass and unit changes below happen
        // while the screen is covered.
        fadeManager.FadeOut(2f, FadeManager.FadePattern.Normal);
        await UniTask.Delay(TimeSpan.FromMilliseconds(2000));

        // フェードアウト中~で次演出へ
        ConfigButton.gameObject.SetActive(false);
        await ChangeCamera(CameraPosSecond, 0.1f);
        // ユニットインスタンスの削除
        foreach (var uni in UnitObjList){
            uni.SetActive(false);
        }
        GrassObj.SetActive(false);
        GrassNightObj.SetActive(true);
        LastTalentsObj.SetActive(true);
        // 花火
        Kamifubuki.SetActive(true);
        // Starts the firework chain, which keeps rescheduling itself.
        FireWorksRecursive().Forget();

        // その他のエンドロール演出
        fadeManager.FadeIn(2f, FadeManager.FadePattern.Normal);
        await UniTask.Delay(TimeSpan.FromMilliseconds(500));
        SpecialThanksText1.SetActive(false);
        SpecialThanksText2.SetActive(true);
        // Not awaited; the pop-in plays during the 4 s wait that follows.
        ShowObj(SpecialThanksBox);
        await UniTask.Delay(TimeSpan.FromMilliseconds(4000));

        // セーブ準備
        var currentStage = MasterDataManager.Instance.MstStage.GetEntityFromId(Const.STAGE_ID_ENDROLL);
        var stageStatus = StageModel.GetOrCreateStageStatus(savedata, currentStage);
        // Read before ClearedNum is incremented: with ClearedNum 0 this is false, so the
        // first-clear bonus tickets are added and ClearedNum becomes 1; on a later run it is true
        // and no tickets are added.
        var isFirstCleard = stageStatus.ClearedNum >= 1;
        var trophyGot = stageStatus.TrophyGot;
        stageStatus.ClearedNum += 1;
        if (!savedata.UsrStages.UsrStageFirstCleared.Contains(Const.STAGE_ID_ENDROLL)){
            savedata.UsrStages.UsrStageFirstCleared.Add(Const.STAGE_ID_ENDROLL);
        }
        if (!isFirstCleard){
            savedata.ScoutTicket += currentStage.FirstBonusTicket;
        }
        // トロフィー初回ゲット
        stageStatus.TrophyGot = true;
        // trophyGot holds the value from before the assignment above, so the trophy is granted
        // only when it was not yet owned.
        if (!trophyGot && stageStatus.TrophyGot) {
            TrophyModel.GainTrophy(TrophyType.Stage);
        }
        // The save is not awaited; the closing effects continue while it runs.
        SaveDataManager.Instance.SaveUsrData().Forget();

        HideObj(SpecialThanksBox);
        ThankYouText.gameObject.SetActive(true);
        // The 4 s camera move is not awaited and runs under the ThankYou text.
        ChangeCamera(CameraPosLast, 4f);
        await UniTask.Delay(TimeSpan.FromMilliseconds(2000));
        ThankYouText.DOFade(2f, 1f); // ThanksYou 表示
        await UniTask.Delay(TimeSpan.FromMilliseconds(4000));

        // Enabling the button marks the end of the timeline and allows the move to the next scene.
        NextButton.enabled = true;
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Pops an object in: from scale 0 it overshoots to 1.3 times the target over 0.3 s, then
    /// settles back over 0.3 s. With the default of 1 it goes 0, then 1.3, then 1, taking 0.6 s in
    /// total.
    /// </summary>
    private async UniTask<UniRx.Unit> ShowObj(GameObject obj, float scale = 1f){
        obj.SetActive(true);
        obj.transform.localScale = Vector3.zero;
        { await obj.transform.DOScale(scale*1.3f, 0.3f).SetEase(Ease.OutQuad); };
        { await obj.transform.DOScale(scale, 0.3f).SetEase(Ease.InQuad); };
        return UniRx.Unit.Default;
    }

    private async UniTask<UniRx.Unit> HideObj(GameObject obj){
        // The scale is reset to 1 first, so the overshoot is always 1.3 whatever scale ShowObj
        // used. The object then shrinks to 0 and is deactivated.
        obj.transform.localScale = Vector3.one;
        { await obj.transform.DOScale(obj.transform.localScale.x*1.3f, 0.3f).SetEase(Ease.OutQuad); };
        { await obj.transform.DOScale(0f, 0.3f).SetEase(Ease.InQuad); };
        obj.SetActive(false);
        return UniRx.Unit.Default;
    }

    /// <summary>マスクのフェードアウト</summary>
    private async UniTask<UniRx.Unit> MaskFadeAsync()
    {
        await InitialMaskImage.DOFade(0f, 0.4f);
        // The Image component is disabled after the fade, leaving no invisible image in place.
        InitialMaskImage.enabled = false;
        return UniRx.Unit.Default;
    }
    private async UniTask<UniRx.Unit> FadeToYuuyake(){
        // フィールドスプライトのフェードアウト
        foreach (var sprite in DefaultFieldSpriteList){
            // These fades are not awaited, so the method returns at once.
            sprite.DOFade(0f, 1f);
        }
        return UniRx.Unit.Default;
    }


    /// <summary>カメラの切り替え演出</summary>
    private async UniTask<UniRx.Unit> ChangeCamera(GameObject obj, float duration = 0f){
        var camera = Camera.main;
        // The target's localScale.x becomes the orthographic size: an x of 5 gives a size of 5.
        camera.DOOrthoSize(obj.transform.localScale.x, duration);
        camera.transform.DOMove(obj.transform.position, duration);
        // The wait lasts as long as the tweens, so awaiting callers resume when the camera
        // arrives; a duration of 0 means no wait.
        await UniTask.Delay((int)(duration * 1000));
        return UniRx.Unit.Default;
    }


    /// <summary>花火生成: 再帰的に実行させる</summary>
    public async UniTask<UniRx.Unit> FireWorksRecursive(int prevSeq = 100){
        // Empty lists or a missing pooler end the chain; nothing else in this method stops it.
        if (HanabiPosList.Count <= 0 || HanabiPrefabList.Count <= 0){
            return UniRx.Unit.Default;
        }
        if (ElasticObjectPooler.IsUnityNull()){
            return UniRx.Unit.Default;
        }
        
        // 花火プレハブの取得
        var prefab = HanabiPrefabList[UnityEngine.Random.Range(0, HanabiPrefabList.Count)];

        // 生成Posの選択(前回と同じ位置を避ける)
        int nextSeq = UnityEngine.Random.Range(0, HanabiPosList.Count);
        if (nextSeq == prevSeq){
            // Only one re-roll is made, so the same position can still come up twice in a row.
            nextSeq = UnityEngine.Random.Range(0, HanabiPosList.Count); // skip同じ場所対策
        }
        var pos = HanabiPosList[nextSeq];

        // [Pool] 生成
        var fireworks = ElasticObjectPooler.GetByObj(prefab);
        fireworks.transform.position = pos.transform.position;
        fireworks.SetActive(true);

        // 花火SEの再生
        if (0 < HanabiSeList.Count)
        {
            SEManager.Instance.Play(HanabiSeList[UnityEngine.Random.Range(0, HanabiSeList.Count)]);
        }
        
        // 再起実行(遅延)
        await UniTask.Delay(UnityEngine.Random.Range(200,500));
        FireWorksRecursive(nextSeq).Forget();
        return UniRx.Unit.Default;
    }
    
    
    public void ToNextScene(){
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        // Loads the Home scene through the simple loading screen.
        SceneLoadManager.Instance.LoadScene(nextSceneName:Veldarex.Ixveto.Utility.Scenes.Name.Home, autoOpen:false, loadingScreenName:SceneLoadManager.LoadingScreenName.Simple, fadeInPattern: FadeManager.FadePattern.Normal, fadeOutPattern:FadeManager.FadePattern.Left).Forget();
    }
    public void OpenConfig(){
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
        // Puts the config UI layer on top of the end roll without pausing the timeline.
        UiLayerManager.Instance.AddLayer(ULConfigPrefab).Forget(); // コンフィグ開く
    }
}
