/*
 * Starts the home screen's ambient random events and a greeting voice. InitializeAsync caches the
 * save and master data managers, then HomeRandomUInitialEvent launches the event components
 * without awaiting them, gating some on stage clear flags. PlayRandomVoice waits, picks a weighted
 * voice from the initial list when the previous scene was Title or Opening and from the regular
 * list otherwise, and plays it on the shared audio source. LotteryAnim is a separate weighted pick
 * over string keys, and testLottery samples it to log the resulting distribution.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;
using Unit = GameModels.Unit;

public class HomeRandomEventManager : SingletonMonoBehaviour<HomeRandomEventManager> {


    [SerializeField]
    public NodokaRandomEvent _nodokaRandomEvent;

    [SerializeField]
    public PartitionRandomEvent _partitionRandomEvent;

    [SerializeField]
    public AchanRandomEvent _AchanRandomEvent;

    [SerializeField]
    public SofaRandomEvent _sofaRandomEvent;

    [SerializeField]
    public FrontSpaceRandomEvent _frontSpaceRandomEvent;

    [SerializeField]
    public AudioSource _audioSource;

    /// <summary>
    /// Used only when the previous scene was Title or Opening; _regularVoices covers every other
    /// entry into the home scene.
    /// </summary>
    [SerializeField]
    public List<Unit.UnitVoice> _initialVoices = new List<Unit.UnitVoice>();

    [SerializeField]
    public List<Unit.UnitVoice> _regularVoices = new List<Unit.UnitVoice>();

    //SaveDataManger
    private SaveDataManager _saveDataManager;
    //MasterDataManger
    private MasterDataManager _masterDataManager;

    //システム有効化フラグ
    private bool _isCenterNoticeActive;

    //初期化完了フラグ
    private bool _initialized;

    #region ライフサイクル

    /// <summary>
    /// Must run before HomeRandomUInitialEvent, which reads the save data through the manager
    /// cached here.
    /// </summary>
    public async UniTask<UniRx.Unit> InitializeAsync() {
        //各マネージャー取得
        _saveDataManager = SaveDataManager.Instance;
        _masterDataManager = MasterDataManager.Instance;
        //初回だけ行うランダムイベントがあるかチェック
        await HomeRandomUInitialEvent();


        return UniRx.Unit.Default;
    }

    private void Update() {
    }
    #endregion

    /// <summary>
    /// 初回だけおこすイベント
    /// </summary>
    /// <returns></returns>
    public async UniTask<UniRx.Unit> HomeRandomUInitialEvent() {
        var usrSaveData = _saveDataManager.GetUsrSaveData();

        //どの状況でも起こすイベント
        _nodokaRandomEvent.Play().Forget();
        _AchanRandomEvent.Play().Forget();

        //ソファシーンは「ユニットサウンドテスト」を遊べるようになるまで出現しない
        if (StageModel.CheckStageClearedFlag( usrSaveData , 30)) {
            _sofaRandomEvent.Play().Forget();
            _partitionRandomEvent.Play().Forget();
            _frontSpaceRandomEvent.Play().Forget();
        }

        //チュートリアルを終えたらボイス再生
        if (StageModel.CheckStageClearedFlag( usrSaveData , 10)) {
            PlayRandomVoice(800).Forget();
        }

        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> PlayRandomVoice(int delayMsec) {


        await UniTask.Delay(delayMsec);
        // If SceneParameter is null the pattern fails and the regular voice list is used.
        if(SceneLoadManager.Instance.SceneParameter?.PreviousScene is Name.Title or Name.Opening) {
            var _initialVoice = LotteryVoice(_initialVoices);

            if( !Unity.VisualScripting.UnityObjectUtility.IsUnityNull(_initialVoice) && !Unity.VisualScripting.UnityObjectUtility.IsUnityNull(_audioSource) ) {
                // Initial voices get an extra 400 ms on top of delayMsec, so the first greeting
                // plays later than a regular one.
                await UniTask.Delay(400);
                _audioSource.PlayOneShot(_initialVoice.AudioClip);
            }
        } else {
            var _regularVoice = LotteryVoice(_regularVoices);

            if( !Unity.VisualScripting.UnityObjectUtility.IsUnityNull(_regularVoice) && !Unity.VisualScripting.UnityObjectUtility.IsUnityNull(_audioSource) ) {
                _audioSource.PlayOneShot(_regularVoice.AudioClip);
            }
        }

        return UniRx.Unit.Default;
    }


    /// <summary>
    /// Weighted pick: for {a:1, b:3}, chanceMax is 4; a roll of 2.5 fails 2.5&lt;1, drops to 1.5,
    /// then 1.5&lt;3 returns b.
    /// </summary>
    public string LotteryAnim(Dictionary<string, int> anims) {
        //全体の抽選確率をつくる
        float chanceMax = 0;
        foreach (var n in anims) {
            chanceMax += n.Value;
        }

        float newValue = Random.value * chanceMax;

        foreach (var n in anims) {
            if (newValue < n.Value) {
                return n.Key;
            } else {
                newValue -= n.Value;
            }
        }

        // Reached only if no key was chosen in the loop; for an empty dictionary this returns the
        // default pair's null key.
        return anims.LastOrDefault().Key;
    }

    /// <summary>
    /// Draws 100000 times and logs each key's count and its percentage to one decimal, to check
    /// weights against actual frequencies.
    /// </summary>
    public async UniTask<UniRx.Unit> testLottery(Dictionary<string, int> anims) {
        int testNum = 100000;
        Dictionary<string, int> testResult = new Dictionary<string, int>();

        for (int cnt = 0; cnt < testNum; cnt++) {
            string result = LotteryAnim(anims);

            if (testResult.ContainsKey(result) == true) {
                testResult[result] += 1;
            } else {
                testResult.Add(result, 1);
            }

        }

        var total = 0;
        foreach (var res in testResult) {
            total += res.Value;
        }

        foreach (var res in testResult) {
            UnityEngine.Debug.Log(res.Key + " : " + res.Value + " " + (100f * res.Value / total).ToString("F1"));
        }

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// Returns null for a null or empty list, which PlayRandomVoice treats as nothing to play.
    /// </summary>
    private Unit.UnitVoice LotteryVoice(List<Unit.UnitVoice> unitVoices) {
        if (unitVoices is null || unitVoices.Count == 0) {
            return null;
        }
        //リストアドレスを使って抽選
        var reactionIndexCollection = new List<int>();

        for (int index = 0, count = unitVoices.Count; index < count; index++) {
            var reactionData = unitVoices[index];
            // Each index is added PercentWeight times, so weights {2,1} build [0,0,1] and index 0
            // is chosen two times in three.
            for (int indexCount = 0; indexCount < reactionData.PercentWeight; indexCount++) {
                reactionIndexCollection.Add(index);
            }
        }
        // The int overload of Random.Range excludes its upper bound, so the chosen position is
        // always inside the expanded list.
        var resultIndex = reactionIndexCollection[Random.Range(0, reactionIndexCollection.Count)];
        return unitVoices[resultIndex];
    }
}
