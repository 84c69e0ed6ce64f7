/*
 * Public in-use flag that resets to false whenever this component is disabled.
 */
using UnityEngine;

public class ObjectUsingFlag : MonoBehaviour
{
    public bool IsUsing;
    private void OnDisable()
    {
        IsUsing = false;
    }
}
