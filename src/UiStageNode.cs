/*
 * Fills a stage button from the Params the caller supplies, showing its name, a cleared label and
 * a trophy icon, and switches the tint when it is selected. A Params with MstStageId zero only
 * stores the info and resets the tint, without touching the other elements.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class UiStageNode : UiNodeBase
{
    [SerializeField]
    private Image BtnImage;

    [SerializeField]
    private TextMeshProUGUI StageNameText;
    [SerializeField]
    private TextMeshProUGUI ClearedText;
    [SerializeField]
    private Image TrophyImage;


    [SerializeField]
    public Button Button;
    [SerializeField]
    public Color ColorDefault;
    [SerializeField]
    public Color ColorSelected;


    public Params NodeInfo
    {
        get;
        private set;
    }


    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;
        BtnImage.color = ColorDefault;

        //レイアウト生成のためだけなら初期化をスキップ
        if (NodeInfo.MstStageId != default)
        {
            StageNameText.text = NodeInfo.MstStageEntity.StageName;
            // The cleared label and the trophy icon are switched on and off as whole objects
            // rather than having their content changed.
            ClearedText.gameObject.SetActive(NodeInfo.IsCleared);
            TrophyImage.gameObject.SetActive(NodeInfo.TrophyGot);
        }

        return Unit.Default;
    }

    /// <summary>
    /// Runs synchronously, because there is nothing to await.
    /// </summary>
    public async UniTask<Unit> UpdateSelectedColor(bool selected)
    {
        BtnImage.color = (selected) ? ColorSelected : ColorDefault;
        return Unit.Default;
    }


    #region Data Class ------------------------------

    /// <summary>
    /// Data the caller fills in. MstStageEntity is read only when MstStageId is non-zero.
    /// </summary>
    public class Params
    {
        public MstStageEntity MstStageEntity;
        public int MstStageId;
        public bool IsCleared;
        public bool TrophyGot;
    }

    #endregion Data Class ------------------------------
}
