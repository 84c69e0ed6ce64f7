/*
 * Displays one player-level trophy bonus row. Initialize stores its parameters, masks the row when
 * its condition is not reached, and prints the required trophy count with the HP and power bonuses
 * as whole percentages.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class UiTrophyPlyrLvBnsNode : UiNodeBase
{
    public Params NodeInfo { get; private set; }

    [SerializeField] private TextMeshProUGUI TrophyNumText;
    [SerializeField] private TextMeshProUGUI HpText;
    [SerializeField] private TextMeshProUGUI PowText;
    [SerializeField] private Image MaskImage;
    
    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;

        // Enabled true hides the mask, so reached rows appear uncovered.
        MaskImage.gameObject.SetActive(!NodeInfo.Enabled);
        
        TrophyNumText.text = NodeInfo.MstTrophyBonusEntity.TrophyNumCond.ToString();
        // An HpRatioBonus of 0.1 rounds to 10 after scaling and shows "+10%".
        HpText.text = "+" + Mathf.RoundToInt(NodeInfo.MstTrophyBonusEntity.HpRatioBonus*100).ToString() + "%";
        PowText.text = "+" + Mathf.RoundToInt(NodeInfo.MstTrophyBonusEntity.PowerRatioBonus*100).ToString() + "%";

        return Unit.Default;
    }
    
    public async UniTask<Unit> UpdateColor(bool enable)
    {
        return Unit.Default;
    }
    
    /// <summary>
    /// Built by the trophy screen from a Level master entry and its reached check.
    /// </summary>
    public class Params
    {
        public MstTrophyBonusEntity MstTrophyBonusEntity;
        public bool Enabled;
    }
}
