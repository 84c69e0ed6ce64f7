/*
 * Shows one unit slot in a selectable list. Initialize sets the shortcut label and rank frames.
 * Only when a user unit id is set does it load the face icon and show the cost and instrument
 * sprite. The slot sprite follows rank, with the R art as fallback. A locked node disables its
 * select button and loads the locked icon in place of the unit's own. UpdateSelectedOutline
 * toggles the selection frame later.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using UniRx;
using Unity.VisualScripting;

public class UiUnitNode : UiNodeBase
{
    [SerializeField] private Image UnitIconImage;
    [SerializeField] private TextMeshProUGUI CostText;
    [SerializeField] private TextMeshProUGUI ShortcutKeyText;
    [SerializeField] private Image InstrumentIconImage;
    [SerializeField] public Button SelectUnitButton;
    [SerializeField] public GameObject SelectedOutline;
    [SerializeField] public GameObject AddUrFrame_SR;
    [SerializeField] public GameObject AddUrFrame_UR;
    [SerializeField] private Image UnitSlotImage;
    [SerializeField] public Sprite UnitSlot_R;
    [SerializeField] public Sprite UnitSlot_SR;
    [SerializeField] public Sprite UnitSlot_UR;

    public Params NodeInfo { get; private set; }

    private RectTransform _rectTransform;
   
    /// <summary>
    /// Nodeの初期化
    /// </summary>
    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;

        SelectedOutline.SetActive(false);

        _rectTransform = GetComponent<RectTransform>();

        UnitIconImage.enabled = false;
        InstrumentIconImage.enabled = false;
        CostText.text = "";
        ShortcutKeyText.text = NodeInfo.ShortcutKey;
        if (!AddUrFrame_SR.IsUnityNull())
        {
            AddUrFrame_SR.SetActive(NodeInfo.MstUnitEntity?.Rank == 2);
        }
        if (!AddUrFrame_UR.IsUnityNull())
        {
            AddUrFrame_UR.SetActive(NodeInfo.MstUnitEntity?.Rank >= 3);
        }

        // A UsrUnitId of 0 marks an empty slot. Icon, cost and instrument then stay as reset
        // above: hidden and blank.
        if (NodeInfo.UsrUnitId != 0)
        {
            // ユニット顔アイコンをロード
            LoadAndInstantiateFaceIcon().Forget();
            CostText.text = NodeInfo.Cost.ToString();
            if (!NodeInfo.InstrumentIconImage.IsUnityNull())
            {
                InstrumentIconImage.sprite = NodeInfo.InstrumentIconImage;
                InstrumentIconImage.enabled = true;
            }
        }

        // Rank 2 picks SR and rank 3 or more picks UR. A null entity, rank 1, or an unassigned
        // SR/UR sprite falls through to the R sprite when that is assigned.
        if (NodeInfo.MstUnitEntity?.Rank == 2 && !UnitSlot_SR.IsUnityNull())
        {
            UnitSlotImage.sprite = UnitSlot_SR;
        }
        else if (NodeInfo.MstUnitEntity?.Rank >= 3 && !UnitSlot_UR.IsUnityNull())
        {
            UnitSlotImage.sprite = UnitSlot_UR;
        }
        else if (!UnitSlot_R.IsUnityNull())
        {
            UnitSlotImage.sprite = UnitSlot_R;
        }

        if (NodeInfo.Locked)
        {
            // Disabling the Button component stops it reacting to clicks. Nothing in this class
            // turns it back on.
            SelectUnitButton.enabled = false;
        }

        return Unit.Default;
    }

    /// <summary>
    /// ユニット顔アイコンをロード
    /// </summary>
    private async UniTask<Unit> LoadAndInstantiateFaceIcon()
    {
        if (UnitIconImage == null)
        {
            return Unit.Default;
        }

        // The icon name comes from MstUnitId, not UsrUnitId. For a locked node it is replaced by
        // Const.UI_ICON_ID_LOCKED, so the unit's own face is not loaded.
        var unitIconNumberToString = NodeInfo.MstUnitId.ToString();

        if (NodeInfo.Locked)
        {
            unitIconNumberToString = Const.UI_ICON_ID_LOCKED;
        }

        // 画像をロードしてユニットNodeに設定
        Sprite iconSprite =
            Resources.Load<Sprite>(Const.RESOURCE_UI_UNITICON_DIR + "UnitIcon_" + unitIconNumberToString);
        // A missing sprite leaves the image disabled, as set in Initialize.
        if (iconSprite != null)
        {
            UnitIconImage.sprite = iconSprite;
            UnitIconImage.SetNativeSize();
            UnitIconImage.enabled = true;
        }

        return Unit.Default;
    }

    /// <summary>
    /// 選択時の枠の更新
    /// </summary>
    public async UniTask<Unit> UpdateSelectedOutline(bool selected)
    {
        SelectedOutline.SetActive(selected);

        return Unit.Default;
    }

    public class Params
    {
        public int MstUnitId;
        public int UsrUnitId;
        public int Cost;
        public string ShortcutKey;
        public Sprite InstrumentIconImage;
        public MstUnitEntity MstUnitEntity;
        public bool Locked;
    }
}
