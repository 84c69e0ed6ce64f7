/*
 * Leapfrogs two field segments: once segment A's x exceeds the camera's x by at least the recorded
 * A–B gap, both segments move back by that gap.
 */
using UnityEngine;

public class RunMikoFieldLoop : MonoBehaviour
{
    public Transform FieldObjA;
    public Transform FieldObjB;

    private bool _awaketed;
    private float _diff;
    private float _defaultPosB;

    private Transform cameraTransform;

    void Awake()
    {
        _diff = Mathf.Abs( FieldObjB.position.x - FieldObjA.position.x );
        _defaultPosB = FieldObjB.position.x;

        cameraTransform = Camera.main.transform;

        _awaketed = true;
    }

    void Update()
    {
        if ( ! _awaketed ) { return; }

        // Example: with a gap of 20, the camera at -25 and A at 0, 25 ≥ 20, so A goes to -20 and B
        // moves by the same amount.
        if ( _diff <= FieldObjA.position.x - cameraTransform.position.x )
        {
            var posA = FieldObjA.position;
            var posB = FieldObjB.position;
            posA.x -= _diff;
            posB.x -= _diff;

            FieldObjA.position = posA;
            FieldObjB.position = posB;
        }
    }
}
