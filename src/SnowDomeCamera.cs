/*
 * Lets the player pan and zoom a view by mouse drag, arrow keys, scroll wheel or a two-finger
 * pinch. Update applies this input to chaseTarget, clamping its local position around a saved
 * start point and its uniform scale between minScale and maxScale. LateUpdate then eases the
 * camera's own x, y and scale toward chaseTarget each frame, so the camera trails the input
 * instead of jumping. Init records chaseTarget's starting local position and wires the reset
 * button to ResetCamera, which puts chaseTarget back at that position with scale 1.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SnowDomeCamera : SingletonMonoBehaviour<SnowDomeCamera>
{
    [FormerlySerializedAs("Responsibility")][SerializeField] public float responsibility = 8.0f;
    [FormerlySerializedAs("chaseTarget")][SerializeField] public GameObject chaseTarget;
    [FormerlySerializedAs("maxZoomOutRetio")][SerializeField] public float maxScale = 1.8f;
    [FormerlySerializedAs("MaxZoomInRetio")][SerializeField] public float minScale = 0.8f;
    [FormerlySerializedAs("MaxMoveDistance")][SerializeField] public float maxDistance = 200f;
    [SerializeField] public Button ResetButton;

    private Vector3 _initialChaseTargetPos;
    private Vector3 previousPos;

    protected override void Init()
    {
        // Recorded once; the pan limits in Update and ResetCamera both measure from this position.
        _initialChaseTargetPos = chaseTarget.transform.localPosition;
        ResetButton.onClick.AddListener(ResetCamera);
    }

    // Update is called once per frame
    void Update()
    {

        // chaseTargetのスケール取得変数
        float localScale;
        // chaseTargetの位置取得変数
        Vector3 localPosition = this.chaseTarget.transform.localPosition;

        // クリック処理
        if (Input.GetMouseButtonDown(0)) // マウスが押された瞬間
        {
            // 押された地点の位置を保存
            this.previousPos = Input.mousePosition;
        }
        if (Input.GetMouseButton(0))  // マウスが押され続けている間
        {
            // 現在のマウスの位置を取得
            Vector3 retioPos = Input.mousePosition;
            // マウスが移動した量から移動割合を計算し、x、y成分の処理を行う(12これはアタッチしたカメラの移動速さに対する調整値)               
            var posX = (retioPos.x - this.previousPos.x) * 100f / Screen.width * 12f;     // スクリーンの幅と高さから、移動割合に変更
            var posY = (retioPos.y - this.previousPos.y) * 100f / Screen.height * 12f;

            // chaseTargetの移動先(移動元のposXやposY × xやyの移動量)
            var moveX = localPosition.x + posX;
            var moveY = localPosition.y + posY;

            // 移動限度制限付きの移動距離
            float clampX = Mathf.Clamp(moveX, _initialChaseTargetPos.x - maxDistance, _initialChaseTargetPos.x + maxDistance); // 移動限度制限付き
            float clampY = Mathf.Clamp(moveY, _initialChaseTargetPos.y - maxDistance, _initialChaseTargetPos.y + maxDistance);

            // 座標に値を入れる                                
            localPosition = new Vector3(clampX, clampY, localPosition.z);

            // 過去のマウスポジションを更新する
            this.previousPos = retioPos;
        }


        // Written back every frame; without a drag the value is unchanged.
        this.chaseTarget.transform.localPosition = localPosition;
        // Only the x component is read, so the scale is kept uniform by writing all three axes
        // from it at the end.
        localScale = this.chaseTarget.transform.localScale.x;

        if (Input.GetKey(KeyCode.UpArrow))
        {
            // With responsibility 8 at 60 fps this adds 8 * 0.4 / 60, about 0.053 per frame, while
            // the key is held.
            localScale = localScale + this.responsibility * Time.deltaTime * 0.4f;
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            localScale = localScale - this.responsibility * Time.deltaTime * 0.4f;
        }

        //マウススクロールでズーム
        if (Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            // Scrolling is much faster than the arrow keys: 8 * 6 / 60 = 0.8 per frame.
            localScale = localScale + this.responsibility * Time.deltaTime * 6f;
        }
        if (Input.GetAxis("Mouse ScrollWheel") < 0)
        {
            localScale = localScale - this.responsibility * Time.deltaTime * 6f;
        }

        if (Input.touchCount == 2)//指が二本タッチされていたら
        {
            var touchZero = Input.GetTouch(0);
            var touchOne = Input.GetTouch(1);
            // Subtracting deltaPosition gives each finger's position in the previous frame, so the
            // gap can be compared before and after.
            var curPos0 = touchZero.position - touchZero.deltaPosition;
            var curPos1 = touchOne.position - touchOne.deltaPosition;
            var old = Vector2.Distance(curPos0, curPos1);
            var now = Vector2.Distance(touchZero.position, touchOne.position);
            var diff = old - now;
            // Fingers spreading apart make diff negative and the scale grow, e.g. a gap widening
            // by 100 px adds 0.1.
            localScale = localScale - diff * 0.001f;
        }

        // Clamps after all input sources are summed, so the defaults keep the scale in 0.8..1.8.
        if (localScale > this.maxScale)
        {
            localScale = this.maxScale;
        }
        if (localScale < minScale)
        {
            localScale = minScale;
        }
        this.chaseTarget.transform.localScale = new Vector3(localScale, localScale, localScale);
    }



    private void LateUpdate()
    {
        // The same factor drives both easing steps, so position and size follow at the same rate.
        float dumping = this.responsibility;

        // カメラ移動
        AdjustCameraPositionSmooth(dumping);

        // カメラサイズ
        AdjustCameraSize(dumping);
    }

    /// <summary>カメラの位置をChaseTargetの位置へ追従させる</summary>
    private void AdjustCameraPositionSmooth(float responsibility)
    {
        // With t = 8 / 60, about 0.13, the camera covers roughly 13% of the remaining gap each
        // frame; Vector3.Lerp clamps t to 1, so a long frame snaps straight to the target.
        this.transform.position = Vector3.Lerp(this.transform.position, GetCameraPosition(),
            responsibility * Time.deltaTime);
    }

    /// <summary>chaseTargetPosition取得</summary>
    private Vector3 GetCameraPosition()
    {
        // 現在のカメラの位置を取得
        Vector3 position = this.transform.position;

        // chaseTargetが設定されていれば、chaseTargetのxとyをattachCameraの位置に変更する
        if (!chaseTarget.IsUnityNull())
        {
            // Only x and y follow chaseTarget; the camera keeps its own z.
            position.x = this.chaseTarget.transform.position.x;
            position.y = this.chaseTarget.transform.position.y;
        }
        return position;

    }
    /// <summary>カメラのサイズをChaseTargetに応じて追従させる</summary>
    private void AdjustCameraSize(float responsibility)
    {
        // Eases the camera's scale toward chaseTarget's scale, which Update has already clamped.
        this.transform.localScale = Vector3.Lerp(this.transform.localScale, chaseTarget.transform.localScale,
            responsibility * Time.deltaTime);
    }

    /// <summary>カメラの位置と大きさリセット</summary>
    public void ResetCamera()
    {
        // The camera is not moved here; LateUpdate eases it back over the following frames.
        this.chaseTarget.transform.localPosition = _initialChaseTargetPos;
        this.chaseTarget.transform.localScale = Vector3.one;
    }

    public void SetCameraScale(Vector3 scale)
    {
        // Not clamped here; the next Update reads the x component, clamps it and rewrites a
        // uniform scale.
        this.chaseTarget.transform.localScale = scale;
    }
}
