/*
 * Finger graphic for tap hints: Tap and UnTap swap which of two images is shown. FaceRight mirrors
 * the object horizontally by negating its x scale.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class TapFinger : MonoBehaviour
{
    [SerializeField] public RectTransform FingerObj;
    [SerializeField] public GameObject TapImageObj;
    [SerializeField] public GameObject UnTapImageObj;

    public void Tap()
    {
        TapImageObj.SetActive(true);
        UnTapImageObj.SetActive(false);
    }

    public void UnTap()
    {
        TapImageObj.SetActive(false);
        UnTapImageObj.SetActive(true);
    }

    public void FaceRight()
    {
        transform.localScale = new Vector3(-1, 1, 1);
    }

    public void FaceLeft()
    {
        // Resets the whole local scale to one, not only the sign of x.
        transform.localScale = Vector3.one;
    }

}
