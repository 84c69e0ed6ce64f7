/*
 * A gacha list button that stores its scout entry, shows the scout name and switches its
 * background between the default and selected colours.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;

public class UiGachaListNode : UiNodeBase
{
    [SerializeField]
    private Image BtnImage;
    [SerializeField]
    private TextMeshProUGUI GachaNameText;
    [SerializeField]
    public Button Button;
    [SerializeField]
    public Color ColorDefault;
    [SerializeField]
    public Color ColorSelected;

    public Params NodeInfo { get; private set; } = null;

    public class Params
    {
        public int ScoutId;
        public MstScoutEntity MstScoutEntity;
    }
    public async UniTask<UniRx.Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;

        BtnImage.color = ColorDefault;

        // When ScoutId is 0, the label keeps its current text and MstScoutEntity is not read.
        if (NodeInfo.ScoutId != 0) {  GachaNameText.text = NodeInfo.MstScoutEntity.Name; }

        return UniRx.Unit.Default;
    }

    public async UniTask<UniRx.Unit> UpdateSelectedColor(bool selected)
    {
        // Only the colour changes. NodeInfo is left as it is.
        BtnImage.color = selected ? ColorSelected : ColorDefault;
        return UniRx.Unit.Default;
    }
}
