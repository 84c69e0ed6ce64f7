/*
 * Shows one direction entity as a button with its Name, and toggles the background between
 * ColorDefault and ColorSelected through UpdateSelectedColor.
 */
#nullable enable

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cysharp.Threading.Tasks;
using UniRx;

public class UiPromStrategyNode : UiNodeBase
{
    // UIパーツの指定
    [SerializeField] private Image BtnImage = default!;
    [SerializeField] private TextMeshProUGUI StrategyText = default!;
    [SerializeField] public Button Button = default!;
    [SerializeField] private Color ColorDefault = default!;
    [SerializeField] private Color ColorSelected = default!;

    public Params NodeInfo { get; private set; } = default!;

    public class Params
    {
        public MstPromDirectionEntity MstPromDirectionEntity = default!;
    }

    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;

        // Initialize always starts unselected, so calling it again clears any earlier highlight.
        BtnImage.color = ColorDefault;        
        // MstPromDirectionEntity must be set, because a null entity throws here.
        StrategyText.text = NodeInfo.MstPromDirectionEntity.Name;
        return Unit.Default;
    }

    // 色の変更
    public async UniTask<Unit> UpdateSelectedColor(bool selected)
    {
        BtnImage.color = selected ? ColorSelected : ColorDefault;        
        return Unit.Default;
    }
}
