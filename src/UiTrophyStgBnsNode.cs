/*
 * Displays one Stage trophy bonus row. Initialize stores its parameters, masks the row when its
 * condition is not reached, and prints the required trophy count and the blue, red, black and gold
 * power bonuses as whole percentages.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class UiTrophyStgBnsNode : UiNodeBase
{
    public Params NodeInfo { get; private set; }

    [SerializeField] private TextMeshProUGUI TrophyNumText;
    [SerializeField] private TextMeshProUGUI BlueText;
    [SerializeField] private TextMeshProUGUI RedText;
    [SerializeField] private TextMeshProUGUI BlackText;
    [SerializeField] private TextMeshProUGUI GoldText;
    [SerializeField] private Image MaskImage;
    
    public async UniTask<Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;

        // Reached rows hide the mask, and unreached rows stay covered.
        MaskImage.gameObject.SetActive(!NodeInfo.Enabled);
        
        TrophyNumText.text = NodeInfo.MstTrophyBonusEntity.TrophyNumCond.ToString();
        // Each ratio is scaled by 100 and rounded to an int before the plus sign and percent are
        // added, e.g. 0.2 shows "+20%".
        BlueText.text = "+" + Mathf.RoundToInt(NodeInfo.MstTrophyBonusEntity.BluePowerRatioBonus *100).ToString() + "%";
        RedText.text = "+" + Mathf.RoundToInt(NodeInfo.MstTrophyBonusEntity.RedPowerRatioBonus *100).ToString() + "%";
        BlackText.text = "+" + Mathf.RoundToInt(NodeInfo.MstTrophyBonusEntity.BlackPowerRatioBonus *100).ToString() + "%";
        GoldText.text = "+" + Mathf.RoundToInt(NodeInfo.MstTrophyBonusEntity.GoldPowerRatioBonus *100).ToString() + "%";
        
        return Unit.Default;
    }
    
    public async UniTask<Unit> UpdateColor(bool enable)
    {
        return Unit.Default;
    }
    
    /// <summary>
    /// Input for one row, built by the trophy screen from a Stage master entry and a comparison of
    /// its condition with the player's Stage trophy count.
    /// </summary>
    public class Params
    {
        public MstTrophyBonusEntity MstTrophyBonusEntity;
        public bool Enabled;
    }
}
