/*
 * Scrolls this object along x at Speed units per second and snaps it back to its start once
 * ObjLeft has moved past where ObjRight began, which makes the field loop.
 */
using UnityEngine;


public class TitleFieldLooper : MonoBehaviour
{
    
    [SerializeField] GameObject ObjRight;
    [SerializeField] GameObject ObjLeft;

    [SerializeField] float Speed;

    private Vector3 _initialPos;
    private Vector3 rightInitialPos;
    private Transform _transform;

    private void Awake()
    {
        rightInitialPos = ObjRight.transform.position;
        _transform = transform;
        _initialPos = _transform.position;
        
    }

    void Update()
    {
        Vector3 position = _transform.position;
        
        position.x += this.Speed * Time.deltaTime;

        _transform.position = position;
        
        
        // Compares against ObjRight's x saved in Awake: if that was 10, the reset fires as soon as
        // ObjLeft's x exceeds 10.
        if (rightInitialPos.x < ObjLeft.transform.position.x)
        {
            _transform.position = _initialPos;
        }
    }
}
