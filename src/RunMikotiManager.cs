/*
 * Singleton that runs the run minigame. Init starts a slightly delayed async setup covering save
 * data, mixer volumes, BGM, Miko's lane points, full life and scene opening, followed by the
 * tutorial or StartStage. While IsInGame is true, Update raises the speed ratio, moves the camera
 * toward negative x, derives the score from the camera's x and passes the frame distance to Miko.
 * At zero life, ReceiveDamage stops the game and ClearStage writes score, bonuses and coins to the
 * save data before showing the result layer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using TMPro;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using DG.Tweening;
using UnityEngine.Audio;
using UniRx;
using Veldarex.Ixveto.Utility;

using MyConst = Const;
using Scenes = Veldarex.Ixveto.Utility.Scenes;

public class RunMikotiManager : SingletonMonoBehaviour<RunMikotiManager>
{
	public bool IsInGame {get; private set;}

    [SerializeField]
    public Miko Miko;

    [SerializeField]
    public Transform LaneTopPos;
    [SerializeField]
    public Transform LaneMidPos;
    [SerializeField]
    public Transform LaneBotPos;

    [SerializeField]
    public Transform Field;


	[SerializeField]
	public Transform FieldObject;


    [SerializeField]
    public List<GameObject> LifeObjs;
    /// <summary>
    /// Starting life; RefreshHPObj shows one LifeObjs entry per remaining point.
    /// </summary>
    private const int DefaultLife = 5;
    public int Life {get; private set;}

    [SerializeField]
    public GameObject ULStageClearPrefab;

	[SerializeField]
	public GameObject ULPauseBattlePrefab;
	[SerializeField]
	public UnityEngine.UI.Button PauseButton;

	public float RunTime;

    private const float BaseSpeed = 2.5f;
	private float _score = 0.0f;

    public float SpeedRatio {get; private set;}
    private const float SpeedThreshold_1 = 2.5f;
    private const float SpeedAdjust_1 = 0.4f;
    private const float SpeedThreshold_2 = 4.0f;
    private const float SpeedAdjust_2 = 0.25f;
    /// <summary>
    /// Speed gain per second before the slowdown factors: the ratio climbs 0.02/s up to 2.5, then
    /// 0.008/s up to 4, then 0.005/s.
    /// </summary>
    private const float SpeedUpRatio = 0.02f;

    [SerializeField]
    public TextMeshProUGUI ScoreText;

    [SerializeField]
    public TextMeshProUGUI CoinText;

    private int _pickedCoin;

	[SerializeField]
	public AudioClip GetCoinSE;
	[SerializeField]
	public AudioClip GetCoinSE2;

	[SerializeField]
	public GameObject Comment35PPrefab;

	[SerializeField]
	public GameObject Mado35PObj;

	private const float Mado35PTiming = 60.0f;

	private MasterDataManager MasterDataManager;
	private UsrSaveData SaveData;

    private Transform Cam;
    private Transform MikoTransform;

    private bool clearFlag;
    private bool loseFlag;

    protected override void Init()
    {
        InitializeAsync().Forget();
    }

	private async UniTask<Unit> InitializeAsync()
	{
		//NOTE: MasterDataManager.Initialize(); のタイミングがずれてしまう
		//		そのためInitializeごと遅延
		await UniTask.Delay( 10 );

		MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;

		SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();
		
		Mado35PObj.SetActive(false);

        ScoreText.text = "0m";
        CoinText.text = "0";

        Cam = Camera.main.transform;
        MikoTransform = Miko.transform;

        //BGM再生
		await SingletonMonoBehaviour<MixerManager>.Instance.LoadVolToMixer( SaveData );
        SingletonMonoBehaviour<BgmManager>.Instance.ChangeBgm( MyConst.BGM_ID_RUNMIKO, 1.0f, 0.0f ).Forget();
        
        // Lane positions are copied as values, so later moves of these transforms do not reach
        // Miko.
        Miko.Initialize(LaneTopPos.position, LaneMidPos.position, LaneBotPos.position, this);

        Life = DefaultLife;
        RefreshHPObj();

        SpeedRatio = 1.0f;

        SingletonMonoBehaviour<SceneLoadManager>.Instance.OpenScene();
        await SingletonMonoBehaviour<SceneLoadManager>.Instance.OnSceneOpenCompleted.ToUniTask();

        // On the tutorial branch this method does not call StartStage, so IsInGame is still false
        // when it returns.
        if ( ! SaveData.IsTutorialPlayed( Enums.Tutorial.MiniGameRunMikoti ) )
        {
            SingletonMonoBehaviour<BattleTutorial>.Instance.PlayTutorial( Enums.Tutorial.MiniGameRunMikoti ).Forget();
        }
        else
        {
            StartStage().Forget();   
        }

        return Unit.Default;
	}

    private void Update()
    {
        if ( ! IsInGame ) { return; }

        var deltaTime = Time.deltaTime;
        RunTime += deltaTime;

        float ratioAdjust = 1.0f;
        if ( SpeedRatio > SpeedThreshold_2 )
        {
            ratioAdjust = SpeedAdjust_2;
        }
        else if ( SpeedRatio > SpeedThreshold_1 )
        {
            ratioAdjust = SpeedAdjust_1;
        }
        
        SpeedRatio += SpeedUpRatio * deltaTime * ratioAdjust;

        // Example: a ratio of 1 at 60 fps moves 2.5 × 1 × 0.0167 ≈ 0.042 units per frame, or 2.5
        // units per second.
        var forwardDest = BaseSpeed * SpeedRatio * deltaTime;

        var camPos = Cam.position;
        camPos.x -= forwardDest;
        Cam.position = camPos;

        // The score is half the camera's leftward x, read from its absolute position: a camera at
        // x = -100 shows 50m.
        _score = camPos.x * -0.5f;
        ScoreText.text = Mathf.FloorToInt(_score).ToString() + "m";
		
		// Checked every frame after 60 s; activating an object that is already active changes
		// nothing.
		if(RunTime > Mado35PTiming){
			Mado35PObj.SetActive(true);
		}

		if ( Input.GetKeyDown( KeyCode.Escape ) )
		{
			Pause().Forget();
		}

        Miko.UpdateControl(forwardDest);
    }

    public async UniTask<Unit> StartStage()
    {
        SingletonMonoBehaviour<BattleCenterCutIn>.Instance.ShowCutIn("Start!!", 2.0f);
        // The run starts only after the 2-second cut-in.
        await UniTask.Delay(1000 * 2);

        // Each StartStage call adds another pause listener.
        PauseButton.onClick.AddListener(() => { Pause().Forget(); });

        IsInGame = true;
        Miko.Run();

        return Unit.Default;
    }

    public void RefreshHPObj()
    {
        var length = LifeObjs.Count;
        for ( int i = 0; i < length; i++ )
        {
            // Entry i is shown while Life > i: with Life 3, entries 0–2 show and the rest hide,
            // and a negative Life hides all of them.
            LifeObjs[i].SetActive( Life > i );
        }
    }

    public int ReceiveDamage( int amount )
    {
        Life -= amount;
        RefreshHPObj();

        // At zero or less the game stops before ClearStage, so Update and later Miko.Damage calls
        // return early.
        if (Life <= 0)
        {
            ChangeBattleStatus(false);
            ClearStage().Forget();
        }

		// The comment is spawned on every hit, the final one included.
		Appear35P();
        return Life;
    }
	private void Appear35P(){
		var myPos = MikoTransform.position;
		myPos.x = myPos.x + 1.0f;
		myPos.y = 2.0f;
		myPos.z = 0.0f;
		var comment_35P = Instantiate(Comment35PPrefab);
		comment_35P.transform.position = myPos;
		comment_35P.SetActive(true);
	}

    public void GetCoin( int num )
    {
        _pickedCoin += num;
        
        CoinText.text = Utility.IntWithComma( _pickedCoin );
        
		SingletonMonoBehaviour<SEManager>.Instance.Play( GetCoinSE, 0.25f );
		SingletonMonoBehaviour<SEManager>.Instance.Play( GetCoinSE2, 0.9f );
    }

    public void ChangeBattleStatus(bool status)
    {
        IsInGame = status;
    }

    private async UniTask<Unit> ClearStage()
    {
        int score = Mathf.FloorToInt( _score );

        // ハイスコア判定
        bool isHighScore = SaveData.UsrMikoti.MaxScore < score;
        // Only a strictly higher score replaces the stored maximum.
        if ( isHighScore ) { SaveData.UsrMikoti.MaxScore = score; }

        //ボーナス判定（所持コイン 〜　ハイスコア　で受け取ってないボーナス一覧を取得）
        var bonusList = MasterDataManager.MstRunMikoScoreBonus.GetUnReceivedBonus( score, SaveData.UsrMikoti.ReceivedBonus );
        //ボーナス付与
        List<int> GotBnsList = new List<int>();
        // Each unreceived bonus adds its tickets and is recorded as received, so later clears skip
        // it; GotBnsList passes the ids to the result layer.
        foreach ( var bonus in bonusList )
        {
            //スカウトチケット付与
            SaveData.ScoutTicket += bonus.TicketNum;

            //受け取り済みに追加
            SaveData.UsrMikoti.ReceivedBonus.Add( bonus.Id );

            GotBnsList.Add( bonus.Id );
        }

        //コイン付与
        var coin = _pickedCoin;
        float playerLvBonus = SaveData.PlayerLevel * 0.05f;
        // Example: player level 10 gives a 0.5 bonus, so 40 picked coins pay floor(40 × 1.5) = 60.
        int giveCoin = Mathf.FloorToInt( coin * ( 1.0f + playerLvBonus ) );
        SaveData.Coin += giveCoin;

        // Saving is started without waiting, and the result layer is added right after.
        SingletonMonoBehaviour<SaveDataManager>.Instance.SaveUsrData().Forget();

        //クリアリザルト表示
        SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(
            ULStageClearPrefab,
            new ULMikoRunClear.Param()
            {
                Score = score,
                Coin = giveCoin,
                IsHighScore = isHighScore,
                PlayerLvBonus = playerLvBonus,
                GotBnsList = GotBnsList
            },
            false,
            false,
            false,
            true
        ).Forget();

        return Unit.Default;
    }

	/// <summary>
	/// Plays the tap sound and opens the pause layer; IsInGame is not changed here.
	/// </summary>
	public async UniTask<Unit> Pause()
	{
		SingletonMonoBehaviour<SEManager>.Instance.Play( SEManager.RegularSE.Tap, 1.0f );

		SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(
			ULPauseBattlePrefab,
			null,
			false,
			true,
			true,
			true
		).Forget();

		return Unit.Default;
	}

}
