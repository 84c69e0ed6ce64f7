/*
 * Turns this object's image slowly about the z axis on every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotateImage : MonoBehaviour
{
    private Transform _transform;

    void Awake()
    {
        _transform = GetComponent<Image>().transform;
    }


    void Start()
    {
    }

    void Update()
    {
        Vector3 angle = _transform.localEulerAngles;
        // The step is per frame and not scaled by deltaTime: at 60 fps it comes to 1.2 degrees per
        // second.
        angle.z += -0.02f;
        _transform.localEulerAngles = angle;
    }
}
