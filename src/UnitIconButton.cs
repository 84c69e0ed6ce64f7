/*
 * Unit slot button that shows rank framing, cost and cooldown, switches between usable and
 * disabled looks, and republishes pointer enter, exit, down and up as public UnityEvents for other
 * code to subscribe to.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Events;


public class UnitIconButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Rank(1:Default, 2:SR, 3:UR)
    /// </summary>
    public int rank = 1;

    /// <summary>
    /// ボタン
    /// </summary>
    [SerializeField] public Button Button;


    /// <summary>
    /// コスト
    /// </summary>
    [SerializeField] public TextMeshProUGUI CostText;


    /// <summary>
    /// クールタイム
    /// </summary>
    [SerializeField] public TextMeshProUGUI CooltimeText;


    /// <summary>
    /// 無効化マスク
    /// </summary>
    [SerializeField] public GameObject DisableMask;


    /// <summary>
    /// 表情アイコン
    /// </summary>
    [SerializeField] public Image FaceIconImage;
    [SerializeField] public Image InstrumentIconImage;

    [SerializeField] public GameObject AddUrFrame_SR;
    [SerializeField] public GameObject AddUrFrame_UR;
    [SerializeField] public Image UnitSlotImage;
    [SerializeField] public Sprite UnitSlot_SR;
    [SerializeField] public Sprite UnitSlot_UR;
    
    // スロットのマウスイベント
    public UnityEvent onMouseEnter = new UnityEvent();
    public UnityEvent onMouseExit = new UnityEvent();
    public UnityEvent onMouseUp = new UnityEvent();
    public UnityEvent onMouseDown = new UnityEvent();




    /// <summary>
    /// Rank drives the frame: 2 shows the SR frame and SR slot sprite, 3 the UR frame and UR
    /// sprite, 4 or more the UR frame with the prefab's sprite, and 1 neither frame nor any sprite
    /// change. Missing frame objects are skipped.
    /// </summary>
    public void Initialize()
    {
        // 表情アイコン表示
        FaceIconImage.gameObject.SetActive(true);
        CostText.gameObject.SetActive(true);

        if(AddUrFrame_SR != null)
        {
            AddUrFrame_SR.SetActive(rank == 2);    // URカードはSRカードよりも大きいので、SRカードの時のみ専用フレームを
        }

        if(AddUrFrame_UR != null)
        {
            AddUrFrame_UR.SetActive(rank >= 3);    // URカードのフレームを
        }

        if(rank == 2){
            UnitSlotImage.sprite = UnitSlot_SR;
        }else if(rank == 3){
            UnitSlotImage.sprite = UnitSlot_UR;
        }
        
    }


    /// <summary>
    /// Cooldown wins over cost: cooltime 3 with enough cost still shows "3.0" and disables;
    /// cooltime 0 without enough cost clears the text and disables; only cooltime 0 or less with
    /// enough cost enables.
    /// </summary>
    public void RefreshButton(float cooltime, bool enoughCost)
    {
        // クールタイムが残っている、もしくは所持コストが足りない場合
        if (cooltime > 0)
        {
            // クールタイム表示更新
            CooltimeText.text = cooltime.ToString("F1");
            SetDisable();
            return;
        }
        else if(!enoughCost)
        {
            // クールタイムがリセットされているが所持コスト不足の場合
            CooltimeText.text = "";
            SetDisable();
            return;
        }
        
        // 使用可能な場合
        SetActive();
    }


    /// <summary>
    /// アクティブ化
    /// </summary>
    public void SetActive()
    {
        // 使用可能
        Button.enabled = true;
        DisableMask.SetActive(false);
    }


    /// <summary>
    /// 無効化
    /// </summary>
    public void SetDisable()
    {
        // 使用不可
        Button.enabled = false;
        // Turning Button.enabled off stops click handling while the mask covers the icon; the
        // pointer UnityEvents below belong to this component and stay wired either way.
        DisableMask.SetActive(true);
    }



    /// <summary>
    /// Each handler forwards the EventSystem callback without its PointerEventData, so listeners
    /// cannot tell which pointer or button fired.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        onMouseEnter.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onMouseExit.Invoke();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        onMouseDown.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        onMouseUp.Invoke();
    }
}
