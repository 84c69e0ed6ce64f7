/*
 * Plays the score-tally sequence: Play fills the seat widgets from the grow infos, slides the
 * panel in, then runs GrowUnitByProcess for process ids 7, 8, 9 and 10 in that order. Each run
 * animates the units assigned to that process through their growth steps and keeps the running
 * total for the process in TotalScores. Each run returns a ratio built from the units' average
 * final score and average base score. Play then picks talk-box comments from those ratios and from
 * the best total, fills the feed list and the two direction nodes, and swaps to the direction
 * panel for a last comment. Play must run before any growth step, because it builds the box, text
 * and sound dictionaries and the manager references those steps read.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;
using Cysharp.Threading.Tasks;
using UnityEngine.UI;
using System.Linq;
using Veldarex.Ixveto.Utility;
using System.Collections.Generic;
using UniRx;
using System;
using Sirenix.OdinInspector;

public partial class PromScoreCalc : SerializedMonoBehaviour
{
    #region 内部インスタンス
    /// <summary>
    /// Per-seat input to the tally. While a unit grows, its shown score rises by a fifth of Score
    /// per step until GrowNum steps and ends at FinalScore. With AfterFire set, it stays on the
    /// stepped value and only jumps to FinalScore in a separate fire reveal.
    /// </summary>
    public class GrowInfo
    {
		/// <summary>
		/// 番組ユニットのシーケンス        
		/// 1が主人公
		/// 2以下がNPCです
		/// </summary>
		public int PromPartyUnitSeq;

        /// <summary>
        /// 座席に着いているか
        /// </summary>
        public bool IsSeatActive;

		/// <summary>
		/// マスタのユニットデータ
		/// 座席が空いている場合はnullとなります
		/// </summary>
		public MstUnitEntity MstUnitEntity; 

		/// <summary>
        /// 番組開発のプロセスのID        
        /// </summary>
        public int ProcessId;
        
        /// <summary>
        /// 番組開発のスコア   
        /// </summary>
        public float Score;  //プロデューサー / 企画担当, 制作演出 / 音響監督, 音響 / 音響監督, サムネ / サムネ
        
        /// <summary>
        /// 最終スコア   
        /// </summary>
        public float FinalScore;

		/// <summary>
        /// 炎上フラグ (炎上起こった)
        /// </summary>
        public bool Fire;

		/// <summary>
        /// 炎上フラグ (ブラックきた)
        /// </summary>
        public bool Tired;

		/// <summary>
		/// 番組開発へのプロセスの適用回数
		/// </summary>
		public int GrowNum;  //成長速度

        /// <summary>
        /// 炎上が発生した後か？
        /// </summary>
        public bool AfterFire;
    }
    #endregion
        #region フィールド
        [SerializeField] private GameObject ScoreCalcBox;
        [SerializeField] private GameObject DirectionEvalBox;
        [SerializeField] private GameObject InPos;
        [SerializeField] public GameObject OutPos;
        [SerializeField] private TextMeshProUGUI CurrentProcessText; //現在の番組開発プロセステキスト
        
        [SerializeField] private GameObject TotalProduceScoreBox;
        [SerializeField] private GameObject TotalMovieScoreBox;
        [SerializeField] private GameObject TotalSoundScoreBox;
        [SerializeField] private GameObject TotalThumbnailScoreBox;

        [SerializeField] private TextMeshProUGUI TotalProduceScoreText;
        [SerializeField] private TextMeshProUGUI TotalMovieScoreText;
        [SerializeField] private TextMeshProUGUI TotalSoundScoreText;
        [SerializeField] private TextMeshProUGUI TotalThumbnailScoreText;
        [SerializeField] private TextMeshProUGUI TotalSummaryScoreText;

        [SerializeField] private Image FocusProcessIcon;

        [SerializeField] private List<UiPromUnit> UiPromUnitList;

        [SerializeField] private TalkScenarioModule TalkScenarioModule;

        [SerializeField] private AudioClip CountUpSE_Normal;
        [SerializeField] private AudioClip CountUpSE_Mid;
        [SerializeField] private AudioClip CountUpSE_High;
        [SerializeField] private AudioClip CountUpSE_Fire;
        [SerializeField] private UiNodeList UiHolotterListComponent;

        [SerializeField] private UiPromProcessNode UiPromProcessNode;

        [SerializeField] private UiPromStrategyNode UiPromStrategyNode;


		/// <summary>
		/// Process id to icon; Play replaces it with the dictionary it is given.
		/// </summary>
		private Dictionary<int, Sprite> PromProcessImages = new Dictionary<int, Sprite>();

		private MstPromRoomLevelEntity NextRoomLevelEntity;

        private float ProduceScore;  //プロデューサー / 企画担当
        private float MovieScore ;  //制作演出 / 音響監督
        private float SoundScore ;  //音響 / 音響監督
        private float ThumbnailScore;  //サムネ / サムネ
        private LocalizationManager localize;
        private UiLayerManager UiLayerManager;
		private MasterDataManager MasterDataManager;
        private UsrSaveData saveData;

        /// <summary>
        /// ユニットの成長情報のリスト
        /// </summary>
        private List<GrowInfo> GrowInfos;

        /// <summary>
        /// Process ids 7 to 10 map to the total box and its text; Play rebuilds both dictionaries
        /// from the serialized fields on each call.
        /// </summary>
        private Dictionary<int, GameObject> TotalScoreBoxes;  //トータルスコアボックス
        private Dictionary<int, TextMeshProUGUI> TotalScoreTexts;  //トータルスコアテキスト

        protected List<MstPromScoreEvalCommentEntity> mstPromScoreEvalCommentEntities;
        protected int _currentCommentSeq = 0;

        /// <summary>
        /// Step number, counted from 1, to the count-up sound, built in Play; steps past the
        /// highest key reuse that key's sound.
        /// </summary>
        private Dictionary<int, AudioClip> GrowPunchSounds;  //成長Punch音  
        /// <summary>
        /// Step number to the punch and jump scale; steps past 8 fall back to the largest key's
        /// 2.0, which is also the scale of the fire reveal.
        /// </summary>
        private Dictionary<int, float> GrowPunchSizes = new Dictionary<int, float>{
			{1, 1.2f},
			{2, 1.2f},  
			{3, 1.2f},  
			{4, 1.3f},
			{5, 1.3f},
			{6, 1.5f},
			{7, 1.7f},
			{8, 2.0f} 
        };  //成長Punchサイズ

        /// <summary>
        /// Running total per process, starting from 5. GrowUnitByProcess resets its own entry to 5
        /// on every step before adding unit scores, and the summary is the sum of all four entries.
        /// </summary>
        private Dictionary<int, float> TotalScores = new Dictionary<int, float>{
            {7, 5},  
            {8, 5}, 
            {9, 5}, 
            {10, 5}, 
        };  //基礎取得数値

        private float orgTotalScoreBoxScale = 1f;  //トータルスコアボックスの元の拡大率

        /// <summary>
        /// Comment used when at least one process ratio reaches 1, chosen by the process with the
        /// highest total.
        /// </summary>
        private Dictionary<int, string> ScoreEvalCommentKeys = new Dictionary<int, string>{
            {7, "GoodProduce"},  
            {8, "GoodMovie"}, 
            {9, "GoodSound"}, 
            {10, "GoodThumbnail"}, 
        };  //スコア評価コメントのキー
        #endregion
        #region メソッド
        #region Play
        /// <summary>
        /// 演出と計算を再生
        /// </summary>
        public async UniTask<Unit> Play(List<GrowInfo> growInfos, Dictionary<int, Sprite> processImages, int selectedStrategyId, int selectedProcessId, float matchedDemandRatio, Dictionary<int, UiPromHolotterNode> holotterNodeList)
        {
            PromProcessImages = processImages;
            GrowInfos = growInfos;


            ScoreCalcBox.SetActive(true);
            DirectionEvalBox.SetActive(false);
            // Both panels start at the in-position; the calc box is slid to x 0 below, and the
            // direction box waits there until the swap at the end.
            var pos = InPos.transform.localPosition;
            ScoreCalcBox.transform.localPosition = pos;
            DirectionEvalBox.transform.localPosition = pos;
            TotalScoreBoxes = new Dictionary<int, GameObject>(){
                {7, TotalProduceScoreBox},
                {8, TotalMovieScoreBox},
                {9, TotalSoundScoreBox},
                {10, TotalThumbnailScoreBox},
            };

            TotalScoreTexts = new Dictionary<int, TextMeshProUGUI>(){
                {7, TotalProduceScoreText},
                {8, TotalMovieScoreText},
                {9, TotalSoundScoreText},
                {10, TotalThumbnailScoreText},
            };

            GrowPunchSounds = new Dictionary<int, AudioClip>{
                {1, CountUpSE_Normal},
                {2, CountUpSE_Normal},
                {3, CountUpSE_Normal},
                {4, CountUpSE_Mid},
                {5, CountUpSE_Mid},
                {6, CountUpSE_Mid},
                {7, CountUpSE_High},
                {8, CountUpSE_High},
            };

			// localize is read by GrowUnitByProcess, and MasterDataManager by the direction node
			// setup below.
			MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
            saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();
            localize = SingletonMonoBehaviour<LocalizationManager>.Instance;

            // スコア表示リセット
            TotalProduceScoreText.text = TotalScores[7].ToString();
            TotalMovieScoreText.text = TotalScores[8].ToString();
            TotalSoundScoreText.text = TotalScores[9].ToString();
            TotalThumbnailScoreText.text = TotalScores[10].ToString();
            // The summary starts as the sum of the four entries, 20 while each still holds 5.
            TotalSummaryScoreText.text = (TotalScores[7] + TotalScores[8] + TotalScores[9] + TotalScores[10]).ToString();

            // selectedProcessId must be a key of processImages, unlike the per-unit icon below,
            // which falls back to null.
            FocusProcessIcon.sprite = processImages[selectedProcessId];

			// seatSeq is the position in GrowInfos and picks the widget in UiPromUnitList, so the
			// list needs at least as many widgets as there are grow infos.
			int seatSeq = 0;
            foreach (var data in GrowInfos)
			{
				if (data.IsSeatActive)
				{
					var prm = new UiPromUnit.Params();
					prm.IsDeskActive = true;

					// An occupied desk with no unit entity gets only the desk; seatSeq is advanced
					// here because continue skips the increment at the end of the loop.
					if (Unity.VisualScripting.UnityObjectUtility.IsUnityNull(data.MstUnitEntity))
					{
						UiPromUnitList[seatSeq].Initialize(prm).Forget();
						seatSeq++;
						continue;
					}

					prm.MstUnitEntity = data.MstUnitEntity;
					prm.ProcessIconImage = PromProcessImages.ContainsKey(data.ProcessId) ? PromProcessImages[data.ProcessId] : null;
					// Units start at 0; GrowUnitByProcess later writes the stepped scores into
					// their text.
					prm.Score = 0;
					prm.IsFired = data.Fire;
					prm.IsTired = data.Tired;

					// Widget setup is started without awaiting, so the slide-in below does not
					// wait for it.
					UiPromUnitList[seatSeq].Initialize(prm).Forget();
				}
				else
				{
					var prm = new UiPromUnit.Params();
					prm.IsDeskActive = false;

					UiPromUnitList[seatSeq].Initialize(prm).Forget();
				}

				seatSeq++;
            }

			gameObject.SetActive(true);
			// Awaited so the tally starts only after the panel reaches x 0 in 0.3 s.
			await ScoreCalcBox.transform.DOLocalMoveX(0, 0.3f);

            var demandRatios = new Dictionary<int, float>();
            // Processes grow one after another in fixed order, each returning the ratio for its
            // own units.
            var projectDemandRatio = await GrowUnitByProcess(7);
            demandRatios.Add(7, projectDemandRatio);
            var filmDemandRatio = await GrowUnitByProcess(8);
            demandRatios.Add(8, filmDemandRatio);
            var sound = await GrowUnitByProcess(9);
            demandRatios.Add(9, sound);
            var thumbnail = await GrowUnitByProcess(10);
            demandRatios.Add(10, thumbnail);

            // Only ratios above 0 enter the average, so a process whose ratio is 0 or below is
            // left out rather than counted.
            var average = demandRatios.Where(x => x.Value > 0 ).Average(x => x.Value);
            // Highest total wins; on a tie the comparison keeps the later entry of the
            // enumeration.
            var bestStat = TotalScores.Aggregate((x, y) => x.Value > y.Value ? x : y);
            var bestProcess = bestStat.Key;
            // The best-process comment appears only when some ratio reaches 1, yet it is chosen by
            // total score, not by ratio.
            if (demandRatios.Max(x => x.Value) >= 1)
            {
                await ShowSerif(ScoreEvalCommentKeys[bestProcess]);
                await UniTask.Delay(2000);
            }
            // Average ratio to comment: 1.30 and up is Best, 1.15 and up Good, above 0.80 Normal,
            // otherwise Bad. For example, 1.20 gives GoodTotal, and exactly 0.80 gives BadTotal.
            string totalKey = "BadTotal";
            if (average >= 1.30f)
            {
                totalKey = "BestTotal";
            }
            else if (average >= 1.15f)
            {
                totalKey = "GoodTotal";
            }
            else if (average > 0.80f)
            {
                totalKey = "NormalTotal";
            }
            await ShowSerif(totalKey);
            await UniTask.Delay(2000);

            UiHolotterListComponent.Initialize();

            // Feed nodes are added and initialized one at a time in dictionary order, copying each
            // source node's info.
            foreach (var node in holotterNodeList)
            {
                var uiPromTweetNode = (UiPromHolotterNode)UiHolotterListComponent.AddAndGetNode();
                var prm = new UiPromHolotterNode.Params();
                prm.MstPromTweetEntity = node.Value.NodeInfo.MstPromTweetEntity;
                prm.Name = node.Value.NodeInfo.Name;
                prm.GoodNum = node.Value.NodeInfo.GoodNum;
                prm.RepostNum = node.Value.NodeInfo.RepostNum;
                prm.IsTrend = node.Value.NodeInfo.IsTrend;
                prm.IconImage = node.Value.NodeInfo.IconImage;
                await uiPromTweetNode.Initialize(prm);
            }
            // Buttons are disabled so the two direction nodes only display here.
            UiPromProcessNode.Button.enabled = false;
            var processTask = UiPromProcessNode.Initialize(new UiPromProcessNode.Params
            {
                MstPromDirectionEntity = MasterDataManager.MstPromDirection.GetEntityFromId(selectedProcessId),
                IconImage = PromProcessImages[selectedProcessId],
            });

            UiPromStrategyNode.Button.enabled = false;
            var strategyTask = UiPromStrategyNode.Initialize(new UiPromStrategyNode.Params
            {
                MstPromDirectionEntity = MasterDataManager.MstPromDirection.GetEntityFromId(selectedStrategyId),
            });

            // Both node setups run together, and the awaited tuple waits for both.
            await (processTask, strategyTask);

            // matchedDemandRatio of 2 and up gives Best, 1.30 and up Good, anything lower Normal;
            // 1.5 gives GoodDirection.
            string matchedDemandKey = "NormalDirection";
            if (matchedDemandRatio >= 2)
            {
                matchedDemandKey = "BestDirection";
            }
            else if (matchedDemandRatio >= 1.30f)
            {
                matchedDemandKey = "GoodDirection";
            }

            DirectionEvalBox.SetActive(true);
            // The calc box leaves and the direction box enters at once over 0.4 s; the 800 ms wait
            // covers that tween before the comment.
            ScoreCalcBox.transform.DOLocalMoveX(OutPos.transform.localPosition.x, 0.4f);
            DirectionEvalBox.transform.DOLocalMoveX(0, 0.4f);
            await UniTask.Delay(800);
            await ShowSerif(matchedDemandKey);
            await UniTask.Delay(2500);

            HideTalkBox();
            // This exit tween is not awaited, so Play returns while the direction box is still
            // sliding out.
            DirectionEvalBox.transform.DOLocalMoveX(OutPos.transform.localPosition.x, 0.4f);
            return Unit.Default;
        }
        #endregion

		#region GrowUinitByProcess
		/// <summary>
		/// プロセスに基づいてユニットを成長させる
		/// </summary>
		private async UniTask<float> GrowUnitByProcess(int processId)
        {
            // Units whose ProcessId matches. The widgets are addressed here by PromPartyUnitSeq,
            // while Play initialized them by position in GrowInfos.
            var growUnitInfos = GrowInfos.Where(data => data.ProcessId == processId).ToList();

            // Const.PR_PROCESS_LOCALIZE_KEYS must be indexable by this process id.
            CurrentProcessText.text = localize.Localize(Const.PR_PROCESS_LOCALIZE_KEYS[processId]);

            var asyncList = new List<UniTask>();
            // The total box grows to 1.4 over 0.5 s together with every matching unit box, and the
            // steps wait until all have finished.
            asyncList.Add(ToBitBiggerTotalScoreBox(processId));

			foreach (var growUnitInfo in growUnitInfos)
            {
                asyncList.Add(UiPromUnitList[growUnitInfo.PromPartyUnitSeq].ToBitBiggerDetailBox());
            }

            await asyncList;

            if (growUnitInfos.Count > 0)
            {
                // The step count is the largest GrowNum, so units with fewer steps sit at their
                // end value while others keep growing.
                var repeatCount = growUnitInfos.Select(x => x.GrowNum).Max();

                for (var i = 0; i < repeatCount; i++)
                {
                    var growPunchSizeKey = GrowPunchSizes.ContainsKey(i+1) ? i+1 : GrowPunchSizes.Keys.Max();
                    var task = new List<UniTask>();
                    // The total is rebuilt from 5 on every step, so each unit's calcScore is its
                    // current displayed value, not an increment.
                    TotalScores[processId] = 5;
                    foreach (var item in growUnitInfos)
                    {
                        var calcScore = 0f;
                        // A finished unit with Score 100 and GrowNum 3 contributes its FinalScore
                        // from step 4 on, or 100 × 0.2 × 3 = 60 if AfterFire.
                        if (item.GrowNum <= i)
                        {
                            calcScore = item.AfterFire ? item.Score*0.2f * item.GrowNum : item.FinalScore;
                        }
                        else
                        {
                            // Growing units show a fifth of Score per step, except on their last
                            // step without AfterFire, which shows FinalScore. With Score 100,
                            // GrowNum 3 and FinalScore 65, the steps show 20, 40 and 65.
                            calcScore = item.GrowNum <= i+1 && !item.AfterFire 
                                ? item.FinalScore
                                : item.Score*0.2f * (i+1)
                                ;
                            UiPromUnitList[item.PromPartyUnitSeq].ScoreText.text = Mathf.RoundToInt(calcScore).ToString(); 
                            // Only units still growing punch and jump, using this step's scale.
                            task.Add(UiPromUnitList[item.PromPartyUnitSeq].PunchScoreNumText(GrowPunchSizes[growPunchSizeKey], 0.6f));
                            task.Add(UiPromUnitList[item.PromPartyUnitSeq].JumpUnit(GrowPunchSizes[growPunchSizeKey], 0.5f));
                        }

                        TotalScores[processId] += (calcScore);  
                    }

                    // The summary includes the other processes' entries, which hold 5 if not yet
                    // grown, or the total left by their own run.
                    TotalSummaryScoreText.text = Mathf.RoundToInt(TotalScores.Sum(x => x.Value)).ToString();
                    TotalScoreTexts[processId].text = Mathf.RoundToInt(TotalScores[processId]).ToString();

                    // Steps 1 to 3 use the normal sound, 4 to 6 the mid, 7 and 8 the high, and
                    // later steps reuse the high one.
                    var sequenceKey = GrowPunchSounds.ContainsKey(i+1) ? i+1 : GrowPunchSounds.Keys.Max();
                    SingletonMonoBehaviour<SEManager>.Instance.Play(GrowPunchSounds[sequenceKey], 1f);

                    // Each step waits for the growing units' 0.6 s punch and 0.5 s jump, which
                    // paces the count-up.
                    await task;
                }
                
                await UniTask.Delay(300);

                var tasks = new List<UniTask>();

                var existFired = false;
                // Tween発火
                foreach (var data in growUnitInfos)
                {
                    // Fire reveal: AfterFire units jump from their stepped value to FinalScore,
                    // formatted by Utility.IntWithComma, using the largest punch scale.
                    if (data.AfterFire)
                    {
                        existFired = true;
                        UiPromUnitList[data.PromPartyUnitSeq].ScoreText.text = Utility.IntWithComma(Mathf.RoundToInt(data.FinalScore));
                        tasks.Add(UiPromUnitList[data.PromPartyUnitSeq].PunchFireIcon(GrowPunchSizes[GrowPunchSizes.Keys.Max()], 0.8f));
                        tasks.Add(UiPromUnitList[data.PromPartyUnitSeq].PunchScoreNumText(GrowPunchSizes[GrowPunchSizes.Keys.Max()], 0.8f));
                        tasks.Add(UiPromUnitList[data.PromPartyUnitSeq].JumpUnit(GrowPunchSizes[GrowPunchSizes.Keys.Max()], 0.5f));

                    }
                }

                if (existFired)
                {
                    // After a reveal, the total becomes 5 plus every FinalScore, the value the
                    // step loop would give if no unit had AfterFire.
                    TotalScores[processId] = 5 + growUnitInfos.Sum(x => x.FinalScore);
                    TotalSummaryScoreText.text = Mathf.RoundToInt(TotalScores.Sum(x => x.Value)).ToString();
                    TotalScoreTexts[processId].text = Mathf.RoundToInt(TotalScores[processId]).ToString();

                    SingletonMonoBehaviour<SEManager>.Instance.Play(CountUpSE_Fire, 1f);

                    // The fire tweens are awaited only here; with no AfterFire unit, the list
                    // stays empty.
                    await tasks;
                }
            }
            
            await UniTask.Delay(100);

            var asyncList2 = new List<UniTask>();

            if (growUnitInfos.Count > 0)
            {
                // Unit boxes and the total box shrink back together, the total box to
                // orgTotalScoreBoxScale.
                foreach (var item in growUnitInfos)
                {
                    asyncList2.Add(UiPromUnitList[item.PromPartyUnitSeq].ToOrgSizeDitailBox());
                }
            }

            asyncList2.Add(ToOrgSizeDitailBox(processId));

            await asyncList2;


            // With no units, both averages are 0, and the result is whatever Utility.Devide
            // returns for them.
            var avarageScore = growUnitInfos.Count > 0 ? growUnitInfos.Average(x => x.Score) : 0;
            var avarageFinalScore = growUnitInfos.Count > 0 ? growUnitInfos.Average(x => x.FinalScore) : 0;

            // The final-score average is passed first and the base-score average second.
            return Utility.Devide(avarageFinalScore, avarageScore);
        }

        public async UniTask<Unit> ToBitBiggerTotalScoreBox(int processId)
        {
			return await ChangeDetailBoxScale(processId, 1.4f, 0.5f);
        }

        public async UniTask<Unit> ToOrgSizeDitailBox(int processId)
        {
            return await ChangeDetailBoxScale(processId, orgTotalScoreBoxScale, 0.5f);
        }

        public async UniTask<Unit> ChangeDetailBoxScale(int processId, float scaleTo, float duration)
        {
            // Awaiting the tween completes when it does, which the grow and shrink phases rely on
            // before moving on.
            await TotalScoreBoxes[processId].transform.DOScale(scaleTo, duration);
            return Unit.Default;
        }

        public async UniTask<Unit> PunchScoreNumText(int processId, float scaleTo, float duration)
        {
            // Only the x scale is recorded and then restored uniformly on all axes.
            var firstScale = TotalScoreTexts[processId].transform.localScale.x;

            // The text rises to scaleTo in 20% of duration, then returns in 50%, so a 1 s duration
            // takes 0.7 s.
            await DOTween.Sequence().Append(TotalScoreTexts[processId].DOScale(scaleTo, duration*0.2f).SetEase(Ease.OutSine))
                        .Append(TotalScoreTexts[processId].DOScale(firstScale, duration*0.5f).SetEase(Ease.InOutSine));
            return Unit.Default;
        }
        #endregion
        #endregion
}
