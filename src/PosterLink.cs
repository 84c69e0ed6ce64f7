/*
 * Opens a fixed web page when the left mouse button is pressed while the pointer's 2D raycast
 * first hits this object.
 */
using UnityEngine;

public class PosterLink : MonoBehaviour
{
    private Camera _camera;

    void Awake()
    {
        _camera = Camera.main;
    }

    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
        // GetMouseButtonDown is true only on the press frame, so holding the button opens the page
        // once.
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction);
            if (hit)
            {
                if (hit.transform.gameObject == gameObject)
                {
                    Application.OpenURL("https://live-event.example/?utm_source=game&utm_medium=banner&utm_campaign=poster");
                }
            }
        }
    }
}
