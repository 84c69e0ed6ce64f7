/*
 * Fills one post entry from a Params bundle. Initialize stores the bundle in NodeInfo, then copies
 * the name, body, good and repost counts, trend flag and icon into the serialized UI parts.
 * Nothing is awaited, so the returned task is already complete when Initialize returns.
 */
#nullable enable

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cysharp.Threading.Tasks;
using UniRx;

public class UiPromHolotterNode : UiNodeBase
{
    // UIパーツの指定
    [SerializeField] Image IconImage = default!;
    [SerializeField] TextMeshProUGUI NameText = default!;
    [SerializeField] TextMeshProUGUI BodyText = default!;
    [SerializeField] TextMeshProUGUI GoodText = default!;
    [SerializeField] TextMeshProUGUI RepostText = default!;
    [SerializeField] GameObject TrendNoticeObj = default!;

    public Params NodeInfo { get; private set; } = default!;

    public class Params
    {
        public string Name = default!;
        public MstPromTweetEntity MstPromTweetEntity = default!;
        public Sprite IconImage = default!;
        public int GoodNum = default!;
        public int RepostNum = default!;
        public bool IsTrend = default!;
    }

    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;
        
        NameText.text = NodeInfo.Name;
        // MstPromTweetEntity must be set before Initialize is called, because a null entity throws
        // here.
        BodyText.text = NodeInfo.MstPromTweetEntity.Body;
        GoodText.text = Utility.IntWithComma(NodeInfo.GoodNum);
        RepostText.text = Utility.IntWithComma(NodeInfo.RepostNum);

        // The trend notice is shown only when IsTrend is true and is hidden otherwise.
        TrendNoticeObj.SetActive(NodeInfo.IsTrend);

        // A missing sprite disables the image so no blank icon is drawn, and this branch does not
        // re-enable the image when a sprite is given.
        if (NodeInfo.IconImage == null){
            IconImage.enabled = false;
        }else{
            IconImage.sprite = NodeInfo.IconImage;
        }     

        return Unit.Default;
    }
}
