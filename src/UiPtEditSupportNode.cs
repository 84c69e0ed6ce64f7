/*
 * Shows one support card slot in party editing. Initialize sets the shortcut key label, hides the
 * selection outline, and shows the card sprite only when both a non-zero card id and a sprite are
 * given. UpdateSelectedOutline toggles the selection frame afterwards.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Unity.VisualScripting;

public class UiPtEditSupportNode : UiNodeBase
{
    [SerializeField] public TextMeshProUGUI ShortcutKeyText;
    [SerializeField] public Image SupportCardImage;
    [SerializeField] public Button SelectSupportButton;
    [SerializeField] public GameObject SelectedOutline;

    public Params NodeInfo { get; private set; }

    /// <summary>
    /// Nodeの初期化
    /// </summary>
    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;

        SelectedOutline.SetActive(false);
        // The image starts disabled, so a slot with id 0 or no sprite shows no card. SetNativeSize
        // resizes the image to the sprite's pixel size.
        SupportCardImage.enabled = false;
        ShortcutKeyText.text = NodeInfo.ShortcutKey;

        if (NodeInfo.SuppCardId != 0 && !NodeInfo.SuppCardIconImage.IsUnityNull())
        {
            SupportCardImage.sprite = NodeInfo.SuppCardIconImage;
            SupportCardImage.SetNativeSize();
            SupportCardImage.enabled = true;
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
        public int SuppCardId;
        public string ShortcutKey;
        public Sprite SuppCardIconImage;
    }
}
