/*
 * Exposes one Inspector-assigned TextMeshProUGUI label for other components to write to.
 */
using TMPro;
using UnityEngine;

public class MiniHealthBarText : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI HealthText;
}
