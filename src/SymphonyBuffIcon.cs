using UnityEngine;
using UnityEngine.UI;
using TMPro;


/// <summary>
/// One instrument icon: the button opens its description and the text shows its level.
/// </summary>
public class SymphonyBuffIcon : MonoBehaviour
{
    /// <summary>
    /// ボタン
    /// </summary>
    [SerializeField] public Button button;


    /// <summary>
    /// レベル数値表示
    /// </summary>
    [SerializeField] public TextMeshProUGUI text;
}
