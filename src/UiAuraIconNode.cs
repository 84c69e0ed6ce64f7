/*
 * List node that shows an aura type's icon and a percentage. Initialize blanks both, then, for any
 * type other than None, starts loading the icon sprite and writes the ratio as a whole percent.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using TMPro;

public class UiAuraIconNode :
    UiNodeBase
{
    public class Params
    {
        public Enums.VsAuraType vsAuraType;
        public float ratio;
    }

    public Params NodeInfo { get; private set; }

    [SerializeField] private Image AuraIconImage;
    [SerializeField] private TextMeshProUGUI PercentText;

    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;

        this.AuraIconImage.enabled = false;
        this.PercentText.text = "";

        if (NodeInfo.vsAuraType != Enums.VsAuraType.None) {

            LoadAndInstantiateIcon().Forget();

            // Rounds down: a ratio of 0.257 gives 25.7, which is floored to "25%".
            this.PercentText.text = Mathf.FloorToInt(NodeInfo.ratio * 100).ToString() + "%";
        }

        return Unit.Default;
    }

    private async UniTask<Unit> LoadAndInstantiateIcon()
    {
        var icon = Resources.Load<Sprite>(Const.AURA_VS_ICON_PATH[NodeInfo.vsAuraType]);
        // The image stays disabled when no sprite loads from the type's path.
        if (icon != null)
        {
            this.AuraIconImage.sprite = icon;
            this.AuraIconImage.enabled = true;
        }

        return Unit.Default;
    }
}
