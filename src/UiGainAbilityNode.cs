/*
 * One slot row in the ability gain list: it shows a text, toggles a selection outline and switches
 * between enabled and disabled colors. ULGainAbility calls UpdateEnabled, then Initialize with a
 * Params, and hooks SelectAbilityButton itself.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using UniRx;
using Veldarex.Ixveto.Utility;

public class UiGainAbilityNode : UiNodeBase
{

    [SerializeField]
    public Image NodeBgImage;
    [SerializeField]
    public TextMeshProUGUI AbilityText;
    [SerializeField]
    public Button SelectAbilityButton;
    [SerializeField]
    public GameObject SelectedOutline;//選択中の目印

    /// <summary>
    /// Background and text colors that UpdateEnabled applies for the two states.
    /// </summary>
    private Color EnabledBoxColor = new Color32(255,255,255,154);
    private Color DisabledBoxColor = new Color32(113,113,113,112);
    private Color DisabledTextColor = new Color32(104,110,120,225);
    public Params NodeInfo { get; private set; } = null;

    //初期化
    async public UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;
        SelectedOutline.SetActive(false);
        // The color tag is applied only when AbilityTextColor was given; left at its default, the
        // text is shown as is.
        AbilityText.text = NodeInfo.AbilityTextColor != "" ? Utility.SetTMProColorTag(NodeInfo.AbilityText, NodeInfo.AbilityTextColor) : NodeInfo.AbilityText;
        return Unit.Default;
    }

    //更新
    public void UpdateSelectedOutline(bool selected)
    {
        SelectedOutline.SetActive(selected);
    }

    /// <summary>
    /// Only colors change; clickability is set by the caller through SelectAbilityButton.
    /// </summary>
    public void UpdateEnabled(bool enable)
    {
        if (enable)
        {
            NodeBgImage.color = EnabledBoxColor;
            AbilityText.color = Color.white;
        }
        else
        {
            NodeBgImage.color = DisabledBoxColor;
            AbilityText.color = DisabledTextColor;
        }
    }

    /// <summary>ノードパラメータ</summary>
    public class Params
    {
        public string AbilityText;
        /// <summary>
        /// Defaults to empty so nodes without a color skip tagging.
        /// </summary>
        public string AbilityTextColor = "";
    }
}
