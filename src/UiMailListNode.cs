/*
 * Fills one mail row from its master entity and opened state: an unopened mail shows the new icon,
 * plus the present icon when it grants coins, tickets or a unit, and an opened mail gets a grey
 * button tint.
 */
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UiMailListNode : UiNodeBase
{
    public Params NodeInfo { get; private set; }

    public class Params
    {
        public bool IsOpened;
        public MstMailEntity MstMailEntity;
    }

    [SerializeField] private GameObject NewMailIcon;
    [SerializeField] private GameObject PresentIcon;
    [SerializeField] private TextMeshProUGUI StartDateText;
    [SerializeField] private TextMeshProUGUI Title;
    [SerializeField] public Button MailButton;

    public async UniTask<UniRx.Unit> Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;
        // A mail counts as a present when any of coin, ticket or unit id is positive; all zero
        // means a plain message.
        var hasPresent = NodeInfo.MstMailEntity.Coin > 0 || NodeInfo.MstMailEntity.Ticket > 0 ||
                         NodeInfo.MstMailEntity.MstUnitId > 0;
        NewMailIcon.SetActive(!NodeInfo.IsOpened);
        PresentIcon.SetActive(!NodeInfo.IsOpened & hasPresent);
        Title.text = NodeInfo.MstMailEntity.Title;
        StartDateText.text = NodeInfo.MstMailEntity.DispDate;
        if (NodeInfo.IsOpened)
        {
            // 0.7 on each colour channel greys the button image; unopened rows keep the prefab's
            // colour.
            MailButton.image.color = new Color(0.7f, 0.7f, 0.7f);
        }

        return UniRx.Unit.Default;
    }
}
