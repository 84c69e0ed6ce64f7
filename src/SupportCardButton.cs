using UnityEngine;
using UnityEngine.UI;
using TMPro;


/// <summary>
/// Support card button that stays disabled while any cooldown remains.
/// </summary>
public class SupportCardButton : MonoBehaviour
{
    /// <summary>
    /// ボタン
    /// </summary>
    [SerializeField] public Button Button;


    /// <summary>
    /// クールタイム
    /// </summary>
    [SerializeField] public TextMeshProUGUI CooltimeText;


    /// <summary>
    /// 無効化マスク
    /// </summary>
    [SerializeField] public GameObject DisableMask;


    /// <summary>
    /// サポートカード画像
    /// </summary>
    [SerializeField] public Image SupportCardImage;


    public void Initialize()
    {
        this.gameObject.SetActive(true);
    }


    /// <summary>
    /// Any positive cooldown disables the button, while zero or negative enables it. The countdown
    /// shows one decimal, so 2.34 displays as "2.3".
    /// </summary>
    public void RefreshButton(float cooltime)
    {
        // クールタイムが残っている場合
        if (cooltime > 0) {
            // クールタイム表示更新
            CooltimeText.text = cooltime.ToString("F1");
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
        // Disabling the Button component stops clicks; the mask is the visual cue.
        DisableMask.SetActive(true);
    }
}
