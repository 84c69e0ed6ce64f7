/*
 * Drives an orthographic camera through a separate chase target object. Update moves that target
 * by mouse drag and sets its X scale from the arrow keys, the scroll wheel or a two-finger pinch.
 * LateUpdate then eases the camera's position toward the target and its orthographic size toward
 * the target's scale, so the target's localScale.x stands for the wanted orthographic size. That
 * size is clamped between fixed ratios of the size cached in Init, so Init must run before Update.
 * ShakeCamera adds a DOTween rotation shake without touching position or size.
 */
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Serialization;

public class CameraControl : SingletonMonoBehaviour<CameraControl>
{

    [SerializeField] public GameObject chaseTarget;
    [SerializeField] float shakeDuration=0.5f;
    [SerializeField] float shakeStrength=0.5f;
    
    /// <summary>
    /// Serves as the per-second Lerp factor in LateUpdate and as the zoom speed in Update; at 8 and
    /// 60 fps the camera covers about 0.13 of the remaining distance each frame.
    /// </summary>
    [FormerlySerializedAs("Responsibility")]
    [SerializeField]
    public float responsibility = 8;

    /// <summary>
    /// Upper limit of the wanted size as a multiple of the initial size; with an initial size of 5
    /// the target scale stops at 6.25.
    /// </summary>
    [FormerlySerializedAs("maxZoomOutRetio")]
    [SerializeField]
    public float maxZoomOutRatio = 1.25f;

    /// <summary>
    /// Lower limit; with an initial size of 5 the target scale stops at 3.
    /// </summary>
    [FormerlySerializedAs("MaxZoomInRetio")]
    [SerializeField]
    public float maxZoomInRatio = 0.6f;

    float _initialCameraSize;
    float _initialCameraScale;
    Camera _cameraComponent;
    float _specificZoomRetio = 1.0f;

    Sequence _shakeSequence;

    Vector3 previousPos;
    /// <summary>
    /// Set only when Update sees the press itself, so a hold that began before this component ran
    /// is not treated as a drag.
    /// </summary>
    bool buttonDown;

    [SerializeField]
    void TestShake()
    {
        ShakeCamera(shakeDuration,shakeStrength);
    }

    public Camera GetCameraComponent() => _cameraComponent;

    public float InitialCameraSize() => _initialCameraSize;

    protected override void Init()
    {
        _cameraComponent = GetComponent<Camera>();
        _initialCameraSize = _cameraComponent.orthographicSize;
        _initialCameraScale = transform.localScale.x;    
    }

    void Update()
    {
        Vector3 cameraPosition = chaseTarget.transform.position;

        if (Input.GetMouseButtonDown(0))
        {
            previousPos = Input.mousePosition;
            buttonDown = true;
        }
        
        if (Input.GetMouseButton(0) && buttonDown)
        {
            Vector3  currentPos = Input.mousePosition;
            // Divides the pixel delta by the screen width, scales it by 12 and negates it so the
            // view follows the pointer: a 100 px drag to the right on a 1200 px wide screen moves
            // the target 1 unit left.
            Vector3 movedPos = (currentPos - previousPos) / (float)Screen.width*12*-1;
            
            cameraPosition += movedPos;
            previousPos = currentPos;
        }

        if (Input.GetMouseButtonUp(0))
        {
            buttonDown = false;
        }
        
        chaseTarget.transform.position = cameraPosition;

        // Starts from the current target scale, so each input below adds to it before the clamp.
        float calcCameraScale = chaseTarget.transform.localScale.x;

        if (Input.GetKey(KeyCode.UpArrow))
        {
            calcCameraScale -= responsibility * Time.deltaTime * 0.4f;
        }

        if (Input.GetKey(KeyCode.DownArrow))
        {
            calcCameraScale += responsibility * Time.deltaTime * 0.4f;
        }

        // Scrolling up lowers the scale, which LateUpdate turns into a smaller orthographic size,
        // that is, zooming in.
        if (Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            calcCameraScale -= responsibility * Time.deltaTime * 8.0f;
        }

        if (Input.GetAxis("Mouse ScrollWheel") < 0)
        {
            calcCameraScale += responsibility * Time.deltaTime * 8.0f;
        }

        if (Input.touchCount == 2)
        {

            var t1 = Input.GetTouch(0);
            var t2 = Input.GetTouch(1);

            // deltaPosition is this frame's movement, so subtracting it gives each finger's
            // position on the previous frame.
            var tPrevPosition1 = t1.position - t1.deltaPosition;
            var tPrevPosition2= t2.position - t2.deltaPosition;

            var prevMagnitude = Vector2.Distance(tPrevPosition1, tPrevPosition2);
            var curMagnitude = Vector2.Distance(t1.position, t2.position);
            // Positive when the fingers pinch together; spreading them by 50 px gives -50, which
            // lowers the scale by 0.05 and zooms in.
            var deltaMagnitude = prevMagnitude - curMagnitude;
            
            calcCameraScale += deltaMagnitude*0.001f;
            
        }
        
        
        
        // Clamps after all inputs are summed, so no mix of keys, scroll and pinch can leave the
        // range.
        if (calcCameraScale < _initialCameraSize * maxZoomInRatio)
        {
            calcCameraScale = _initialCameraSize * maxZoomInRatio;
        }
        if (calcCameraScale > _initialCameraSize * maxZoomOutRatio)
        {
            calcCameraScale = _initialCameraSize * maxZoomOutRatio;
        }
        
        chaseTarget.transform.localScale = new Vector2(calcCameraScale, calcCameraScale);

    }


    void LateUpdate()
    {
        float responsibility = this.responsibility;
        AdjustCameraPositionSmooth(responsibility);
        AdjustCameraSize(responsibility);
    }


    void AdjustCameraPosition(float responsibility)
    {
        Vector3 position = transform.position;

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            position.x -= responsibility * Time.deltaTime;
        }

        if (Input.GetKey(KeyCode.RightArrow))
        {
            position.x += responsibility * Time.deltaTime;
        }

        transform.position = position;


    }

    void AdjustCameraPositionSmooth(float responsibility)
    {
        // Moves a fixed fraction of the remaining gap each frame, so the camera slows as it nears
        // the target; a frame long enough to push the factor to 1 snaps straight onto it, because
        // Vector3.Lerp clamps the factor.
        transform.position = Vector3.Lerp(transform.position, GetCameraPosition(), responsibility * Time.deltaTime);
    }

    /// <summary>
    /// Copies only x and y from the target and keeps the camera's own z; if the target is missing,
    /// the current position is returned and the camera does not move.
    /// </summary>
    Vector3 GetCameraPosition()
    {
        Vector3 position = transform.position;

        if (!chaseTarget.IsUnityNull())
        {
            position.x = chaseTarget.transform.position.x;
            position.y = chaseTarget.transform.position.y;
        }

        return position;
    }

    /// <summary>
    /// Skips the easing so the view jumps onto the target in one step.
    /// </summary>
    public void AdjustCameraPositionImmediately()
    {
        transform.position = GetCameraPosition();
    }


    void AdjustCameraSize(float responsibility)
    {
        // Eases toward the target's X scale, so zoom changes made in Update or
        // SetSpecificChaseTarget take effect gradually.
        _cameraComponent.orthographicSize = Mathf.Lerp(_cameraComponent.orthographicSize,
            chaseTarget.transform.localScale.x,
            responsibility * Time.deltaTime);
    }


    /// <summary>
    /// Moves the target onto the given object and sets its scale to the initial size times
    /// zoomRetio (0.8 of 5 gives 4); the camera then eases there in LateUpdate, while Update keeps
    /// applying input and the clamp on top.
    /// </summary>
    public void SetSpecificChaseTarget(GameObject targetObj, float duration, float zoomRetio = 0.8f)
    {
        chaseTarget.transform.position = targetObj.transform.position;
        _specificZoomRetio = zoomRetio;
        chaseTarget.transform.localScale = Vector3.one * (_initialCameraSize * _specificZoomRetio);
    }


    public void ShakeCamera(float duration = 0.5f, float strength = 1.0f)
    {
        // Sends any running shake back to its start and kills it before a new one is built, so
        // overlapping shakes don't leave the camera rotated.
        _shakeSequence.Goto(0, true);
        _shakeSequence.Kill(false);
        _shakeSequence = DOTween.Sequence()
            .Append(ShortcutExtensions.DOShakeRotation(this.gameObject.transform,
                duration,
                strength,
                10,
                90.0f,
                true,
                ShakeRandomnessMode.Full));
    }
}
