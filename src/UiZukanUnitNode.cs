/*
 * Renders one unit in the list: rarity text and color, cost, instrument icon, a rarity frame and
 * slot sprite, and a face icon. Initialize first blanks the icons and cost, then fills them from
 * the caller's Params. LoadAndInstantiateFaceIcon runs without being awaited. It picks the shared
 * locked icon for locked units and tints unowned, unlocked units dark.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
using Unit = UniRx.Unit;

public class UiZukanUnitNode : UiNodeBase
{

    public class Params
    {
        public int MstUnitId;
        public int UsrUnitId;
        public int Cost;
        public int Rarity;
        public Sprite InstrumentIconImage;
        public MstUnitEntity MstUnitEntity;
        public bool Locked;
    }

    public Params NodeInfo { get; private set; }

    [SerializeField] private Image UnitIconImage;
    [SerializeField] private TextMeshProUGUI CostText;
    [SerializeField] private TextMeshProUGUI RarityText;
    [SerializeField] private Image InstrumentIconImage;
    [SerializeField] public Button SelectUnitButton;

    [SerializeField] public GameObject AddUrFrame_SR;
    [SerializeField] public GameObject AddUrFrame_UR;
    [SerializeField] private Image UnitSlotImage;

    [SerializeField] public Sprite UnitSlot_SR;
    [SerializeField] public Sprite UnitSlot_UR;

    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        this.NodeInfo = nodeInfo;

        this.UnitIconImage.enabled = false;
        this.InstrumentIconImage.enabled = false;

        this.CostText.text = "";
        // Rarity indexes the Const arrays directly, so it must lie within their bounds.
        this.RarityText.text = Const.UNIT_RANK_TEXT[this.NodeInfo.Rarity];
        this.RarityText.color = Const.UNIT_RANK_COLOR[this.NodeInfo.Rarity];

        if (!AddUrFrame_SR.IsUnityNull())
        {
            // Rank 2 shows the SR frame and rank 3 or higher the UR frame; with no entity both
            // lifted comparisons are false and the frames hide.
            this.AddUrFrame_SR.SetActive(NodeInfo.MstUnitEntity?.Rank == 2);
        }

        if (!AddUrFrame_UR.IsUnityNull())
        {
            this.AddUrFrame_UR.SetActive(NodeInfo.MstUnitEntity?.Rank >= 3);
        }

        // A MstUnitId of 0 leaves the node blank: no face icon, empty cost and no instrument icon.
        if (this.NodeInfo.MstUnitId != 0)
        {
            this.LoadAndInstantiateFaceIcon().Forget();
            this.CostText.text = this.NodeInfo.Cost.ToString();

            if (!this.NodeInfo.InstrumentIconImage.IsUnityNull())
            {
                this.InstrumentIconImage.sprite = this.NodeInfo.InstrumentIconImage;
                this.InstrumentIconImage.enabled = true;
            }
        }

        // For ranks below 2, or a missing sprite, the slot keeps whatever sprite it already had.
        if (this.NodeInfo.MstUnitEntity?.Rank == 2 && !this.UnitSlot_SR.IsUnityNull())
        {
            this.UnitSlotImage.sprite = this.UnitSlot_SR;
        }
        else if (this.NodeInfo.MstUnitEntity?.Rank >= 3 && !this.UnitSlot_UR.IsUnityNull())
        {
            this.UnitSlotImage.sprite = this.UnitSlot_UR;
        }

        if (this.NodeInfo.Locked)
        {
            // Disabling the Button stops clicks on locked units.
            this.SelectUnitButton.enabled = false;
        }

        return Unit.Default;
    }

    private async UniTask<Unit> LoadAndInstantiateFaceIcon()
    {
        // Returns early when no icon image is assigned.
        if (this.UnitIconImage == null) return Unit.Default;

        string unitId = this.NodeInfo.MstUnitId.ToString();
        if (this.NodeInfo.Locked)
        {
            unitId = Const.UI_ICON_ID_LOCKED;
        }

        // Builds a path such as the resource icon directory plus "UnitIcon_12" for unit 12; a
        // missing sprite leaves the image hidden.
        var sprite = Resources.Load<Sprite>(Const.RESOURCE_UI_UNITICON_DIR + "UnitIcon_" + unitId);
        if (sprite != null)
        {
            this.UnitIconImage.sprite = sprite;
            this.UnitIconImage.SetNativeSize();
            this.UnitIconImage.enabled = true;
        }

        // An unlocked unit the player does not own is drawn black at 70% alpha; owned and locked
        // units stay white.
        if (this.NodeInfo.UsrUnitId == 0 && !NodeInfo.Locked)
        {
            this.UnitIconImage.color = new Color(0f, 0f, 0f, 0.7f);
        }
        else
        {
            this.UnitIconImage.color = Color.white;
        }

        return Unit.Default;
    }
}
