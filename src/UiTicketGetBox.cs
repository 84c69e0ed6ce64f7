/*
 * Holds the ticket reward box's two title objects and count text; it has no logic.
 */
using UnityEngine;
using TMPro;
using Sirenix.OdinInspector;

public class UiTicketGetBox : SerializedMonoBehaviour
{
    [SerializeField]
    public GameObject TitleFirstCleared;
    [SerializeField]
    public GameObject TitleRandomBonus;
    [SerializeField]
    public TextMeshProUGUI TicketNum;
}
