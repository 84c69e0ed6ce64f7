/*
 * Displays one Collect trophy bonus row. Initialize keeps its parameters, covers the row with a
 * mask when it is not reached, and prints the trophy count condition, the speed bonus as a
 * percentage and the initial bonus raw.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class UiTrophyCollectBnsNode : UiNodeBase
{
    public Params NodeInfo { get; private set; }

    [SerializeField] private TextMeshProUGUI TrophyNumText;
    [SerializeField] private TextMeshProUGUI VltSpdText;
    [SerializeField] private TextMeshProUGUI VltInitText;
    [SerializeField] private Image MaskImage;
    
    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;

        // The mask is shown exactly when Enabled is false.
        MaskImage.gameObject.SetActive(!NodeInfo.Enabled);
        
        TrophyNumText.text = NodeInfo.MstTrophyBonusEntity.TrophyNumCond.ToString();
        // A VltSpdBonus of 0.5 becomes 50 after scaling and shows "+50%".
        VltSpdText.text = "+" + Mathf.RoundToInt(NodeInfo.MstTrophyBonusEntity.VltSpdBonus *100).ToString() + "%";
        VltInitText.text = "+" + NodeInfo.MstTrophyBonusEntity.VltInitialBonus;
        
        return Unit.Default;
    }
    
    public async UniTask<Unit> UpdateColor(bool enable)
    {
        return Unit.Default;
    }
    
    /// <summary>
    /// Per-row input: the master entry to display and whether the player has reached its condition.
    /// </summary>
    public class Params
    {
        public MstTrophyBonusEntity MstTrophyBonusEntity;
        public bool Enabled;
    }
}
