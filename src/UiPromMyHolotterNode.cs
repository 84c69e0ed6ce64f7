/*
 * Shows the player's own post. Initialize writes the good, repost and comment counts, ToYellow and
 * ToWhite tint the Box background, and ToZeroScale followed by Tweet makes the node grow from
 * nothing to full size. Both tints use alpha 0.5, so the Box stays half transparent in either
 * state.
 */
#nullable enable

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using UniRx;

public class UiPromMyHolotterNode : UiNodeBase
{
    // UIパーツの指定
    [SerializeField] public RectTransform RectTransform = default!;  // スクロール用
    [SerializeField] public Image Thumbnail = default!;              // スクロール用
    [SerializeField] public TextMeshProUGUI GoodText = default!;
    [SerializeField] public TextMeshProUGUI RepostText = default!;
    [SerializeField] public TextMeshProUGUI CommentText = default!;
    [SerializeField] public Image Box = default!;

    private Color Yellow = new Color(1.0f, 0.9f, 0.6f, 0.5f);
    private Color White = new Color(1.0f, 1.0f, 1.0f, 0.5f);

    public Params NodeInfo { get; private set; } = default!;

    public class Params
    {
        public int GoodNum = default!;
        public int RepostNum = default!;
        public int CommentNum = default!;
    }

    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;
        
        GoodText.text = Utility.IntWithComma(NodeInfo.GoodNum);
        RepostText.text = Utility.IntWithComma(NodeInfo.RepostNum);
        CommentText.text = Utility.IntWithComma(NodeInfo.CommentNum);
        return Unit.Default;
    }

    // 黄色にする
    public void ToYellow()
    {
        Box.color = Yellow;
    }
    // 白にする
    public void ToWhite()
    {
        Box.color = White;
    }

    // スケールをゼロにする
    public async UniTask<Unit> ToZeroScale()
    {
        // Collapses the node at once, so a later Tweet call grows it from zero instead of from its
        // current size.
        gameObject.transform.localScale = Vector3.zero;
        return Unit.Default;
    }

    // Tweetアニメーション
    public async UniTask<Unit> Tweet()
    {
        // DOScale tweens from whatever the current scale is to one over 0.3 seconds, and awaiting
        // it waits until the tween ends.
        await gameObject.transform.DOScale(Vector3.one, 0.3f);
        return Unit.Default;
    }
}
