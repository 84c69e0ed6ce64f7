/*
 * Deactivates its own GameObject when SetDisable is called.
 */
using UnityEngine;

public class SelfDisableByManual : MonoBehaviour
{
    public void SetDisable()
    {
        gameObject.SetActive(false);
    }
}
