/*
 * Shows a pair of arrow buttons for one party slot. Initialize stores the slot's Params, hides the
 * node, and shows each arrow only when that side has a neighbouring slot. UpdateView then reveals
 * the node only when its slot holds a unit and is the selected one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangePartyUnitOrder : UiNodeBase
{
    public Params NodeInfo { get; private set; }

    [SerializeField] public Button RightButton;
    [SerializeField] public Button LeftButton;

    public void Initialize(Params nodeInfo)
    {
        NodeInfo = nodeInfo;

        gameObject.SetActive(false);
        // The right arrow follows HavePrevSlot and the left arrow follows HaveNextSlot.
        RightButton.gameObject.SetActive(NodeInfo.HavePrevSlot);
        LeftButton.gameObject.SetActive(NodeInfo.HaveNextSlot);
    }

    public void UpdateView(int selectedSeq)
    {
        gameObject.SetActive(NodeInfo.UnitSet && selectedSeq == NodeInfo.PartySeq);
    }

    public class Params
    {
        public int PartySeq;
        public bool UnitSet;
        public bool HavePrevSlot;
        public bool HaveNextSlot;
    }
}
