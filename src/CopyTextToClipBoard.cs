/*
 * On click, copies the assigned input field's text to the system clipboard and plays the OK sound.
 * Nothing happens when no field is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.VisualScripting;
using Veldarex.Ixveto.Utility;

public class CopyTextToClipBoard : MonoBehaviour
{
    [SerializeField] public TMP_InputField InputField;

    public void OnClick()
    {
        var seManager = SEManager.Instance;

        if (!InputField.IsUnityNull())
        {
            // コピーボタンが押されたらコピーに変換
            GUIUtility.systemCopyBuffer = InputField.text;
            
            // The sound is skipped when no sound manager instance exists, but the copy has already
            // been made.
            if (!seManager.IsUnityNull())
            {
                seManager.Play(SEManager.RegularSE.OK, 1f);
            }
        }
    }
}
