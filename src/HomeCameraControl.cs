/*
 * A Unity camera controller that follows a target horizontally and lets the arrow keys pan and
 * zoom it. In Update, the left and right arrows move the chase target itself. In LateUpdate, the
 * camera eases its x toward that target and the up and down arrows change its orthographic size
 * within bounds. Those bounds are multiples of the size stored in Init, which AdjustCameraSize
 * relies on. A shake runs as a DOTween rotation sequence, and any previous shake is reset and
 * killed first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using Veldarex.Ixveto.Utility;

public class HomeCameraControl : SingletonMonoBehaviour<HomeCameraControl> {

    [SerializeField]
    public GameObject chaseTarget;

    [FormerlySerializedAs("Responsibility")]
    [SerializeField]
    public float responsibility = 8f;

    [FormerlySerializedAs("maxZoomOutRetio")]
    [SerializeField]
    public float maxZoomOutRatio = 1.25f;

    [FormerlySerializedAs("MaxZoomInRetio")]
    [SerializeField]
    public float maxZoomInRatio = 0.6f;

    [SerializeField]
    private float shakeDuration = 0.5f;

    [SerializeField]
    private float shakeStrength = 0.5f;

    private float _initialCameraSize;
    private float _initialCameraScale;
    private float _specificZoomRetio = 1f;

    //カメラ
    private Camera _cameraComponent;

    //シェイク
    Sequence _shakeSequence;

    [SerializeField]
    private void TestShake() {
        ShakeCamera(shakeDuration, shakeStrength);
    }

    protected override void Init() {
        _cameraComponent = GetComponent<Camera>();
        // Reference size for both zoom bounds. Later zooming never changes it.
        _initialCameraSize = _cameraComponent.orthographicSize;
        _initialCameraScale = transform.localScale.x;
    }

    void Update() {
        //カメラ追跡対象の位置更新
        if (Unity.VisualScripting.UnityObjectUtility.IsUnityNull(chaseTarget)) {
            return;
        }
        // Panning moves the target rather than the camera, so LateUpdate then pulls the camera
        // after it.
        var targetPos = chaseTarget.transform.position;
        if (Input.GetKey(KeyCode.LeftArrow)) {
            //カメラを左に移動
            targetPos.x -= (responsibility * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.RightArrow)) {
            //カメラを右に移動
            targetPos.x += (responsibility * Time.deltaTime);
        }
        chaseTarget.transform.position = targetPos;
    }

    void LateUpdate() {
        // LateUpdate runs after every Update in the frame, so the camera follows the target
        // position already moved this frame.
        var respon = responsibility;
        //カメラ位置を変更
        AdjustCameraPositionSmooth(respon);
        //カメラサイズを変更
        AdjustCameraSize(respon);
    }

    #region 位置変更関連
    private void AdjustCameraPosition(float responsibility)
    {
        var cameraPos = transform.position;

        if (Input.GetKey(KeyCode.LeftArrow)) {
            //カメラを左に移動
            cameraPos.x -= (responsibility * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.RightArrow)) {
            //カメラを右に移動
            cameraPos.x += (responsibility * Time.deltaTime);
        }

        transform.position = cameraPos;
    }

    /// <summary>
    /// Lerp clamps t to 1, so at a rate of 8 any frame longer than 1/8 s snaps the camera straight
    /// onto the target.
    /// </summary>
    private void AdjustCameraPositionSmooth(float responsibility)
    {
        //カメラの位置
        transform.position = Vector3.Lerp(transform.position, GetCameraPosition(), responsibility * Time.deltaTime);
    }

    /// <summary>
    /// Only x follows the target. The camera keeps its own y and z.
    /// </summary>
    private Vector3 GetCameraPosition()
    {
        //カメラの位置
        var cameraPos = transform.position;

        if (!Unity.VisualScripting.UnityObjectUtility.IsUnityNull(chaseTarget)) {
            cameraPos.x = chaseTarget.transform.position.x;
        }

        return cameraPos;
    }

    //カメラ位置を更新
    public void AdjustCameraPositionImmediately()
    {
        //カメラの位置
        transform.position = GetCameraPosition();
    }

    #endregion

    #region サイズ変更関連

    [SerializeField]
    private void AdjustCameraSize(float responsibility) {
        var cameraSize = _cameraComponent.orthographicSize;

        //Upキーでカメラズームイン
        if (Input.GetKey(KeyCode.UpArrow))
        {
            // At a rate of 8 the size shrinks by 3.2 units per second until it reaches the lower
            // bound.
            cameraSize -= (responsibility * Time.deltaTime * 0.4f);
            //最小値以下にしないい
            if (cameraSize < _initialCameraSize * maxZoomInRatio)
            {
                cameraSize = _initialCameraSize * maxZoomInRatio;
            }
        }

        //Downキーでカメラズームアウト
        if (Input.GetKey(KeyCode.DownArrow))
        {
            // Holding both keys applies the shrink and then the grow, so the size barely changes.
            cameraSize += (responsibility * Time.deltaTime * 0.4f);
            //最大値よりにしない
            if (cameraSize > _initialCameraSize * maxZoomOutRatio)
            {
                cameraSize = _initialCameraSize * maxZoomOutRatio;
            }
        }

        // カメラのサイズ変更反適
        _cameraComponent.orthographicSize = cameraSize;
    }

    #endregion

    /// <summary>
    /// Sets the specific chase target.
    /// </summary>
    /// <param name="targetObj">Target object.</param>
    /// <param name="duration">Duration.</param>
    public void SetSpecificChaseTarget (GameObject targetObj, float duration, float zoomRetio = 0.8f)
    {
        // The next LateUpdate starts easing toward this object's x.
        chaseTarget = targetObj;
        _specificZoomRetio = zoomRetio;
    }

    /// <summary>
    /// 画面を揺らす
    /// </summary>
    public void ShakeCamera(float duration = 0.5f, float strength = 1f)
    {
        //シェイク
        _shakeSequence.Goto(0, true);
        // Rewinding before the kill returns the camera to the rotation the previous shake started
        // from, so overlapping shakes don't leave it tilted.
        _shakeSequence.Kill();

        //シェイク
        _shakeSequence = DOTween.Sequence()
          .Append(gameObject.transform.DOShakeRotation(duration, strength, 10, 90, true, ShakeRandomnessMode.Full));
    }
}
