/*
 * Fills one entry of a unit selection list from Params. Rank 2 gets the SR frame and slot sprite,
 * and rank 3 or above gets the UR ones. A nonzero UsrUnitId marks the entry as occupied, which
 * shows the score, process icon, face icon and tired or fire state. Colours for tired or fired
 * scores come from TMP colour tags inside the text instead of ScoreText.color.
 */
using UnityEngine;
using TMPro;
using UniRx;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine.UI;
using static Unity.VisualScripting.UnityObjectUtility;

public class UiPromUnitNode : UiNodeBase
{
	/// <summary>
	/// ユニットを選択するためのボタン
	/// </summary>
	[SerializeField] public Button SelectUnitButton;

	/// <summary>
    /// 顔アイコン
    /// </summary>
    [SerializeField] private Image UnitIconImage;

    /// <summary>
    /// ユニットのスコア
    /// </summary>
    [SerializeField] private TextMeshProUGUI ScoreText;
    
    /// <summary>
    /// 制作状況によるモニターに表示されるアイコン
    /// </summary>
    [SerializeField] private Image ProcessIconImage;

    /// <summary>
    /// 炎上を示すアイコン
    /// </summary>
    [SerializeField] private GameObject FireObj;

    /// <summary>
    /// 疲労を示すアイコン
    /// </summary>
    [SerializeField] private GameObject TiredObj;

    /// <summary>
    /// SR枠追加オブジェクト
    /// </summary>
    [SerializeField] public GameObject AddUrFrame_SR;

    /// <summary>
    /// UR枠追加オブジェクト
    /// </summary>
    [SerializeField] public GameObject AddUrFrame_UR;

    /// <summary>
    /// ユニットスロット画像
    /// </summary>
    [SerializeField] private Image UnitSlotImage;

    /// <summary>
    /// ユニットスロット画像 : SR
    /// </summary>
    [SerializeField] public Sprite UnitSlot_SR;

    /// <summary>
    /// ユニットスロット画像 : UR
    /// </summary>
    [SerializeField] public Sprite UnitSlot_UR;

    public Params NodeInfo { get; private set; }

	public async UniTask<Unit> Initialize(Params nodeInfo)
	{
		NodeInfo = nodeInfo;

        ScoreText.gameObject.SetActive(false);
        FireObj.SetActive(false);
        TiredObj.SetActive(false);

        ProcessIconImage.enabled = false;
        UnitIconImage.enabled = false;

        // With a null MstUnitEntity, the lifted comparisons are false, so both frames stay hidden.
        if (!AddUrFrame_SR.IsUnityNull())
            AddUrFrame_SR.SetActive(NodeInfo.MstUnitEntity?.Rank == 2);

        if (!AddUrFrame_UR.IsUnityNull())
            AddUrFrame_UR.SetActive(NodeInfo.MstUnitEntity?.Rank >= 3);

        // UsrUnitId 0 is treated as an empty entry, so the score and icons remain hidden.
        if (NodeInfo.UsrUnitId != 0) {
            // The called method contains no await, so it finishes before the next line runs.
            LoadAndInstantiateFaceIcon().Forget();

		    ScoreText.gameObject.SetActive(true);
			ProcessIconImage.enabled = true;
			ProcessIconImage.sprite = NodeInfo.ProcessIconImage;

            //疲労後
            if(NodeInfo.IsTired) {
                TiredObj.SetActive(true);
                // Tired is checked before fired, so a unit with both flags gets only the tired
                // colour.
                ScoreText.text = Utility.SetTMProColorTag(Utility.IntWithComma(NodeInfo.Score), textColorCodeTired);
            }
            //炎上後
            else if(NodeInfo.IsFired) {
			    FireObj.SetActive(true);
			    ScoreText.text = Utility.SetTMProColorTag(Utility.IntWithComma(NodeInfo.Score), textColorCodeFired);
            }
            else
			    ScoreText.text = Utility.IntWithComma(NodeInfo.Score);
            
        }

        // For rank 1 or a null entity, the slot sprite is not touched and keeps whatever it
        // already had.
        if (NodeInfo.MstUnitEntity?.Rank == 2 && !UnitSlot_SR.IsUnityNull()) {
            UnitSlotImage.sprite = UnitSlot_SR;
        } else if (NodeInfo.MstUnitEntity?.Rank >= 3 && !UnitSlot_UR.IsUnityNull()) {
            UnitSlotImage.sprite = UnitSlot_UR;
        }

        return Unit.Default;
	}

    private async UniTask<Unit> LoadAndInstantiateFaceIcon()
    {
        if (UnitIconImage == null)
            return Unit.Default;
            
        // The icon path uses MstUnitId from Params, not the id on MstUnitEntity.
        var mstUnitId = NodeInfo.MstUnitId.ToString();
        var faceIcon = UnityEngine.Resources.Load<Sprite>(Const.RESOURCE_UI_UNITICON_DIR + "UnitIcon_" + mstUnitId);
        
        // When the sprite is missing, the icon simply stays disabled.
        if(faceIcon != null) {
            UnitIconImage.sprite = faceIcon;
            // SetNativeSize resizes the image rect to the sprite's pixel size.
            UnitIconImage.SetNativeSize();
            UnitIconImage.enabled = true;
        }

        return Unit.Default;
    }

    string textColorCodeNormal = "#28426A";
    string textColorCodeFired = "#8E5B00";
    string textColorCodeTired = "#638EAE";

    /// <summary>
    /// UsrUnitId decides whether the entry is filled. MstUnitEntity's Rank decides the frame and
    /// slot art.
    /// </summary>
    public class Params
    {
        public int MstUnitId;
        public int UsrUnitId;
        public int Score;
        public Sprite ProcessIconImage;
        public bool IsFired;
        public bool IsTired;
        public MstUnitEntity MstUnitEntity;
    }
}
