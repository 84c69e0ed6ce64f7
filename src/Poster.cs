/*
 * Shows the pop-up while the mouse pointer's 2D raycast first hits the poster, the pop-up or its
 * link, but only while the UI layer count is zero; otherwise it hides the pop-up every frame.
 */
using Veldarex.Ixveto.Utility;
using UnityEngine;

public class Poster : MonoBehaviour
{
    [SerializeField] private GameObject PopUpObj;
    [SerializeField] private GameObject PopUpLink;
    private Camera _camera;
    private UiLayerManager _uiLayerManager;
    void Awake()
    {
        _camera = Camera.main;
        _uiLayerManager = SingletonMonoBehaviour<UiLayerManager>.Instance;
        // Starts hidden so it appears only once the pointer is over one of the three objects.
        PopUpObj.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction);
        if (hit) 
        {
            // Counting the pop-up and its link keeps the pop-up open when the pointer moves from
            // the poster onto it.
            if (hit.transform.gameObject == gameObject || hit.transform.gameObject == PopUpObj || hit.transform.gameObject == PopUpLink)
            {
                if(_uiLayerManager.CurrentUiLayerNum == 0)
                {
                    PopUpObj.SetActive(true);
                    return;
                }
            }
        }
        // Every path that does not return above ends here, so the pop-up closes.
        PopUpObj.SetActive(false);
    }
}
