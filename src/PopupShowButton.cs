/*
 * Treats the direct children present at Awake as the popup's contents and hides them at start.
 * ShowPopup and HidePopup then switch that captured set on or off together.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupShowButton : MonoBehaviour
{
    private List<GameObject> _childObjects = new List<GameObject>();

    void Awake()
    {
        // Only children present at Awake are stored, so children added later are not affected by
        // show or hide.
        foreach(Transform child in transform)
        {
            _childObjects.Add(child.gameObject);
            child.gameObject.SetActive(false);
        }
    }

    public void ShowPopup()
    {
        foreach(var child in _childObjects)
        {
            child.SetActive(true);
        }
    }

    public void HidePopup()
    {
        foreach (var child in _childObjects)
        {
            child.SetActive(false);
        }
    }
}
