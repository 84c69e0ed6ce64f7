/*
 * Plays a timed animation of a post and its counters climbing. Play loads up to four saved history
 * entries into list nodes, makes the first node the new post, and slides the panel in. For each
 * response phase it may show an event line, then calls growResponse to step the counters from the
 * previous phase's values to this one's. Each counter step also sets the notification badges and
 * calls PunchText. The skip button sets a flag that both loops check, after which the panel slides
 * out.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Veldarex.Ixveto;
using Veldarex.Ixveto.Utility;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.GraphicsBuffer;

public class PromMyTweetMonitor : SerializedMonoBehaviour
{
    [SerializeField] private GameObject BellNotification;
    [SerializeField] private GameObject MailNotification;
    [SerializeField] private GameObject FollowerNotification;
    [SerializeField] private TextMeshProUGUI BellNotifNumText;
    [SerializeField] private TextMeshProUGUI MailNotifNumText;
    [SerializeField] private TextMeshProUGUI FollowerNotifNumText;
    
    [SerializeField] private GameObject InPos;
    [SerializeField] private GameObject OutPos;
    [SerializeField] private GameObject SerifBox;
    [SerializeField] private TextMeshProUGUI SerifText;
    [SerializeField] private AudioClip PostTweet;
    [SerializeField] private AudioClip CountUpSE;
    [SerializeField] private AudioClip EventSE_Positive;
    [SerializeField] private AudioClip EventSE_Negative;
    [SerializeField] private AudioSource LoopSESource;

    //スキップ機能
    [SerializeField] private Button SkipRequestButton;
    /// <summary>
    /// Both loops check this flag; nothing in this class sets it back to false.
    /// </summary>
    private bool skipRequested = false;
    #region ツイートステータス

    [SerializeField] private UiNodeList UiHolotterListComponent;

    #endregion

    private List<UiPromMyHolotterNode> UiPromMyTweetList;
    private LocalizationManager localize;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;

    /// <summary>
    /// One phase of growth: its landing values are the targets that the counters reach at the end
    /// of that phase.
    /// </summary>
    public class TweetResponseInfo
    {
        public int PhaseNum;
        public MstPromEventEntity EventEntity;
        public float LandingVoteNum;
        public float LandingFollower;
        public float LandingRepost;
        public float LandingComment;
        public float LandingIncome;
    }

    /// <summary>
    /// Needs at least one saved history entry and at least one response info, since First() throws
    /// on an empty sequence.
    /// </summary>
    public async UniTask<Unit> Play(List<TweetResponseInfo> tweetResponseInfos)
    {
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();
        localize = SingletonMonoBehaviour<LocalizationManager>.Instance;
        SkipRequestButton.onClick.AddListener(SkipRequest);

        List<UsrTweetHistory> tweetHistories = new List<UsrTweetHistory>();
        #region 初期化
        BellNotification.SetActive(false);
        MailNotification.SetActive(false);
        FollowerNotification.SetActive(false);
        BellNotifNumText.text = "1";
        MailNotifNumText.text = "1";
        FollowerNotifNumText.text = "1";

        //ツイート履歴を長さ4の履歴に制限
        for (int i = 0; i < 4; i ++)
        {
            // Stops early when fewer than four entries are saved, so the list holds between zero
            // and four entries.
            if (i >= saveData.PromTweetHistories.Count) { break; }
            tweetHistories.Add(saveData.PromTweetHistories[i]);
        }
        
        UiHolotterListComponent.Initialize();
        UiPromMyTweetList = new List<UiPromMyHolotterNode>();

        #endregion

        #region ツイート履歴用ノードの追加

        foreach (UsrTweetHistory tweetHistory in tweetHistories)
        {
            UiPromMyHolotterNode holotterNode = (UiHolotterListComponent.AddAndGetNode()) as UiPromMyHolotterNode;
            UiPromMyHolotterNode.Params tweetParams = new UiPromMyHolotterNode.Params();
            tweetParams.GoodNum = tweetHistory.GoodNum;
            tweetParams.RepostNum = tweetHistory.RepostNum;
            tweetParams.CommentNum = tweetHistory.CommentNum;

            await holotterNode.Initialize(tweetParams);
            holotterNode.ToWhite();
            UiPromMyTweetList.Add(holotterNode);
        }
        #endregion

        // The first history node is reused as the post being animated; it is reset to zero and
        // highlighted.
        UiPromMyHolotterNode thisTweetNode = UiPromMyTweetList.First();
        Vector2 orgTweetNodeSize = thisTweetNode.RectTransform.sizeDelta;
        // Zero height and zero scale let the tweens further down grow the node into place.
        thisTweetNode.RectTransform.sizeDelta = new Vector2(orgTweetNodeSize.x, 0);
        thisTweetNode.gameObject.transform.localScale = Vector3.zero;
        thisTweetNode.ToYellow();
        thisTweetNode.GoodText.text = "0";
        thisTweetNode.RepostText.text = "0";
        thisTweetNode.CommentText.text = "0";

        await UniTask.Delay(500);

        #region ツイート投稿動作

        //投稿ノード表示
        transform.localPosition = InPos.transform.localPosition;
        gameObject.SetActive(true);
        // The slide is not awaited; the one-second delay after it covers its 0.4 seconds.
        transform.DOLocalMoveX(0, 0.4f);
        await UniTask.Delay(1000);

        //吹き出し表示
        SerifBox.SetActive(true);
        SerifText.text = "";
        // Typing is not awaited, so the text types out over one second while the node grows.
        SerifText.DOText(tweetResponseInfos.First().EventEntity.News, 1f);

        //投稿ノードを表示
        DOTween.To(() => thisTweetNode.RectTransform.sizeDelta, (vec2) => thisTweetNode.RectTransform.sizeDelta = vec2, orgTweetNodeSize, 0.3f);
        thisTweetNode.gameObject.transform.DOScale(Vector3.one, 0.3f);

        //ツイート音を再生
        SingletonMonoBehaviour<SEManager>.Instance.Play(PostTweet);
        await UniTask.Delay(500);

        //ループ音再生
        LoopSESource.Play();

        await UniTask.Delay(1500);

        #endregion
        
        // All landing fields start at zero, so the first phase counts up from 0.
        TweetResponseInfo prevResponseInfo = new TweetResponseInfo();

        //ステータス推移UIを作成
        foreach (TweetResponseInfo tweetInfo in tweetResponseInfos)
        {
            if (skipRequested) break;

            //イベント発生のぼやっき
            if (!Unity.VisualScripting.UnityObjectUtility.IsUnityNull(tweetInfo.EventEntity) && tweetInfo.EventEntity.Id != 1)
            {
                // A BonusImpress of zero or less plays the negative sound.
                if (tweetInfo.EventEntity.BonusImpress > 0)
                {
                    SingletonMonoBehaviour<SEManager>.Instance.Play(EventSE_Positive);
                }
                else
                {
                    SingletonMonoBehaviour<SEManager>.Instance.Play(EventSE_Negative);
                }
                SerifText.text = "";
                // Awaited so that the counters start only after the text has finished typing.
                await SerifText.DOText(tweetInfo.EventEntity.News, 1);
            }
            
            // Eight steps of at least 500 ms each, plus the punch tweens, make each phase last
            // over four seconds.
            await growResponse(8, tweetInfo, thisTweetNode, prevResponseInfo);

            // The next phase interpolates from this phase's landing values.
            prevResponseInfo = tweetInfo;
        }

        // Runs after a skip as well, since skipping only breaks out of the loop.
        LoopSESource.Stop();

        #region 画面外に吹き飛ばしてフェードアウトする
        SerifBox.SetActive(false);
        // The slide is not awaited, so Play returns while the panel is still moving out.
        transform.DOLocalMoveX(OutPos.transform.localPosition.x, 0.4f);

        #endregion

        return Unit.Default;
    }

    private async UniTask<Unit> growResponse(int growTime, TweetResponseInfo tweetInfo, UiPromMyHolotterNode node, TweetResponseInfo prevResponseInfo)
    {
        for (int i = 0; i < growTime; i++)
        {
            if (skipRequested) break;

            await UniTask.Delay(500);
            SingletonMonoBehaviour<SEManager>.Instance.Play(CountUpSE);
            // Linear interpolation: with a previous value of 100, a target of 500 and growTime 8,
            // step 0 gives 150 and step 7 gives exactly 500.
            float newGoodNum = prevResponseInfo.LandingVoteNum + (tweetInfo.LandingVoteNum - prevResponseInfo.LandingVoteNum) / growTime * (i + 1);
            float newRepostNum = prevResponseInfo.LandingRepost + (tweetInfo.LandingRepost - prevResponseInfo.LandingRepost) / growTime * (i + 1);
            float newCommetNum = prevResponseInfo.LandingComment + (tweetInfo.LandingComment - prevResponseInfo.LandingComment) / growTime * (i + 1);


            // Badges show about 2% of likes, 1% of reposts and 2% of followers, scaled by a random
            // 0.9 to 1.0; for example, 500 likes gives 9 or 10.
            float notifBell = newGoodNum * 0.02f * UnityEngine.Random.Range(0.9f,1.0f);
            float notifMail = newRepostNum * 0.01f * UnityEngine.Random.Range(0.9f, 1.0f);
            float notifFollower = (prevResponseInfo.LandingFollower + (tweetInfo.LandingFollower - prevResponseInfo.LandingFollower) / growTime * (i + 1)) * 0.02f * UnityEngine.Random.Range(0.9f, 1.0f);

            // CeilToInt rounds up, so 150.1 is shown as 151.
            node.GoodText.text = Utility.IntWithComma(Mathf.CeilToInt(newGoodNum));
            node.RepostText.text = Utility.IntWithComma(Mathf.CeilToInt(newRepostNum));
            node.CommentText.text = Utility.IntWithComma(Mathf.CeilToInt(newCommetNum));

            BellNotification.SetActive(true);
            MailNotification.SetActive(true);
            FollowerNotification.SetActive(true);
            BellNotifNumText.text = Utility.IntWithComma(Mathf.CeilToInt(notifBell));
            MailNotifNumText.text = Utility.IntWithComma(Mathf.CeilToInt(notifMail));
            FollowerNotifNumText.text = Utility.IntWithComma(Mathf.CeilToInt(notifFollower));

            List<UniTask> punchTasks = new List<UniTask>
            {
                PunchText(1.2f, 0.3f, node.GoodText), // 「いいね」テキストのPunch
                PunchText(1.2f, 0.3f, node.RepostText), // 「リツイート」テキストのPunch
                PunchText(1.2f, 0.3f, node.CommentText)  // 「返信」テキストのPunch
            };

            // Awaiting the list waits for all three punches together, so they run at the same
            // time.
            await punchTasks;
        }

        return Unit.Default;
    }

    public async UniTask<Unit> PunchText(float scaleTo, float duration, TextMeshProUGUI text)
    {
        // Only the x scale is read, and DOScale(float) sets all axes to the same value; with
        // duration 0.3 the text grows for 0.09 seconds and shrinks back for 0.21 seconds.
        float orgScale = text.transform.localScale.x;
        await DOTween.Sequence()
            .Append(text.DOScale(orgScale * scaleTo, duration * 0.3f).SetEase(Ease.OutSine))
            .Append(text.DOScale(orgScale, duration * 0.7f).SetEase(Ease.InOutSine));
        return Unit.Default;
    }

    public void SkipRequest()
    {
        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap);
        // Loops see the flag only at their next iteration, so a delay or awaited tween that is
        // already running still finishes.
        skipRequested = true;
        // Disabling the Button component stops it from responding, so the tap sound plays only
        // once.
        SkipRequestButton.enabled = false;
    }

    private float orgTotalScoreBoxScale = 1f;
}
