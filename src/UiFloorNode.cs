/*
 * Fills a floor button in a list from the Params the caller supplies and switches its tint between
 * the default and selected colors. A Params whose FloorId is zero sets only the stored info and
 * the tint, leaving the labels and the cleared marker as they are.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class UiFloorNode : UiNodeBase
{
    [SerializeField]
    private Image BtnImage;

    [SerializeField]
    private TextMeshProUGUI FloorNameText;
    [SerializeField]
    private TextMeshProUGUI StageStateText;

    [SerializeField]
    public Button Button;
    [SerializeField]
    public Color ColorDefault;
    [SerializeField]
    public Color ColorSelected;

    [SerializeField]
    public GameObject ClearedObj;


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
        if (NodeInfo.FloorId != default)
        {
            FloorNameText.text = NodeInfo.MstFloorEntity.FloorName;
            StageStateText.text = NodeInfo.StageCleared + "/" + NodeInfo.StageAll;
            ClearedObj.SetActive(NodeInfo.FloorCleared);
        }

        return Unit.Default;
    }

    /// <summary>
    /// Contains no await, so it finishes synchronously when called.
    /// </summary>
    public async UniTask<Unit> UpdateSelectedColor(bool selected)
    {
        BtnImage.color = (selected) ? ColorSelected : ColorDefault;
        return Unit.Default;
    }

    #region Data Class ------------------------------

    /// <summary>
    /// Data the caller fills in. This class reads only MstFloorEntity.FloorName, FloorId,
    /// FloorCleared, StageCleared and StageAll.
    /// </summary>
    public class Params
    {
        public MstFloorEntity MstFloorEntity;
        public int FloorId;
        public bool FloorCleared;
        public string StageCleared;
        public string StageAll;

        public int BonusCoin;
        public int BonusTicket;

        public MstSupportCardEntity BonusSuppEntity;
        public MstUnitEntity BonusUnitEntity;
        public bool BonusGetStatus;

        public string TrophyCurrent;
        public string TrophyAll;
    }

    #endregion Data Class ------------------------------
}
