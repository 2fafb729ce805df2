/*
 * Places a preview camera in the left half of the screen, between the top bars and the bottom
 * bars, and sizes this object's RectTransform to match that area. It also sizes a finder frame to
 * match. The layout is recomputed when the screen size changes, and also when the finder aspect or
 * mode changes. Selecting the element turns the RokuroCamera orbit control on, and deselecting it
 * turns the control off. On pointer-up, an event fires if the camera moved since the last pose
 * snapshot. Two conversions map between a render camera's transform and the orbit attitude,
 * scaling distance by the finder ratio.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace SELLEREN.VrmCC
{
public class PreviewCameraController : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerUpHandler
{
    [SerializeField] private Camera previewCamera;
    [SerializeField] private GameObject commonFinder;
    [SerializeField] private GameObject toolBar;
    [SerializeField] private GameObject tabBar;
    [SerializeField] private GameObject timeline;
    [SerializeField] private GameObject navBar;
    [SerializeField] private GameObject statusBar;

    /// <summary>
    /// The finder is 0.75 of the viewport height, and the same factor scales orbit distance in both
    /// attitude conversions.
    /// </summary>
    private static readonly float FinderSizeRatio = 0.75f;

    /// <summary>
    /// プレビューカメラのパン変更時に発生するイベント
    /// </summary>
    public UnityEvent onPreview3DSelectorPointerUp;

    public float FinderAspect
    {
        get => _finderAspect;
        set
        {
            // The viewport is recomputed only when the value actually changes.
            if (!_finderAspect.Equals(value))
            {
                _finderAspect = value;
                UpdateViewport();
            }
        }
    }

    public int Mode
    {
        get => _mode;
        set
        {
            if (_mode != value)
            {
                _mode = value;
                UpdateViewport();
            }
        }
    }

    private int _mode;
    private float _finderAspect = 1.0f;


    private Vector2 _prevScreenSize;
    private Vector3 _prevPosition;
    private Quaternion _prevRotation;

    private void Start()
    {
        // A -1 size can never match the screen, so the first Update call always performs layout.
        _prevScreenSize = new Vector2(-1, -1);
        // Update is called directly so the layout is set before the first frame renders.
        Update();

        StartCoroutine(InitPrevPositionAndRotation());
    }

    void Update()
    {
        if ((int)_prevScreenSize.x != Screen.width || (int)_prevScreenSize.y != Screen.height)
        {
            _prevScreenSize.x = Screen.width;
            _prevScreenSize.y = Screen.height;
            UpdateViewport();
        }
    }

    public void UpdateViewport()
    {
        float w = Screen.width;
        float h = Screen.height;
        var toolBarHeight = toolBar.GetComponent<RectTransform>().rect.height;
        var tabBarHeight = tabBar.GetComponent<RectTransform>().rect.height;
        var timelineHeight = timeline.GetComponent<RectTransform>().rect.height;
        var navBarHeight = navBar.GetComponent<RectTransform>().rect.height;
        var statusBarHeight = statusBar.GetComponent<RectTransform>().rect.height;
        // Modes 3 and 4 ignore the timeline, so the view extends down to the nav bar.
        if (_mode == 3 || _mode == 4)
        {
            timelineHeight = 0;
        }

        var topPaneHeight = toolBarHeight + tabBarHeight;
        var bottomPaneHeight = timelineHeight + navBarHeight + statusBarHeight;

        var x = 0f;
        // For example, with h=1000, top bars of 100 and bottom bars of 200, y=0.2 and rh=0.7.
        var y = bottomPaneHeight / h;
        // This reduces to 0.5, so the camera always takes the left half of the screen width.
        var rw = w / 2f / w;
        var rh = (h - topPaneHeight - bottomPaneHeight) / h;
        previewCamera.rect = new Rect(x, y, rw, rh);
        // On a 1920x1000 screen with the bars above, this gives 960x700 pixels.
        var previewCameraSize = new Vector2(rw * w, rh * h);
        GetComponent<RectTransform>().sizeDelta = previewCameraSize;

        //WorkSpace
        var size = new Vector2(rh * h * _finderAspect * FinderSizeRatio, rh * h * FinderSizeRatio);
        // With a viewport height of 700, the finder is 525 high, and an aspect of 2 makes it 1050
        // wide.
        commonFinder.GetComponent<RectTransform>().sizeDelta = size;
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (previewCamera != null)
        {
            // Orbit control stays enabled only while this element is selected.
            previewCamera.GetComponent<RokuroCamera>().enable = true;
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (previewCamera != null)
        {
            previewCamera.GetComponent<RokuroCamera>().enable = false;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        var t = previewCamera.transform;
        // The current pose is compared with the last snapshot, so a click without movement fires
        // nothing.
        if (!_prevPosition.Equals(t.position) || !_prevRotation.Equals(t.rotation))
        {
            onPreview3DSelectorPointerUp.Invoke();
            // A new snapshot is taken so the next pointer-up fires only on further movement.
            StartCoroutine(InitPrevPositionAndRotation());
        }
    }

    public (Vector3 Position, Quaternion Rotation) CameraPositionAndRotation()
    {
        // Distance is scaled by 0.75, so an orbit distance of 4 gives 3; SetPreviewCameraAngle
        // reverses this.
        var att = previewCamera.GetComponent<RokuroCamera>().Attitude();
        return AttitudeToTransform(att.pitch, att.yaw, att.shiftX, att.shiftY,
            att.distance * FinderSizeRatio);
    }

    public void SetPreviewCameraAngle(Camera renderCamera)
    {
        var att = TransformToAttitude(renderCamera.transform);
        // Dividing by 0.75 turns a render distance of 3 back into 4.
        previewCamera.GetComponent<RokuroCamera>()
            .SetAttitude(att.pitch, att.yaw, att.shiftX, att.shiftY, att.distance / FinderSizeRatio);

        // A new snapshot is taken so this applied angle does not fire the pointer-up event.
        StartCoroutine(InitPrevPositionAndRotation());
    }

    /// <summary>
    /// 指定したカメラのTransformからPreviewCameraのAttitudeを設定する
    /// </summary>
    /// <param name="cameraTransform">RenderCameraのTransform</param>
    private (float pitch, float yaw, float shiftX, float shiftY, float distance) TransformToAttitude(
        Transform cameraTransform)
    {
        var position = cameraTransform.position;
        var rotation = cameraTransform.rotation;
        var euler = rotation.eulerAngles;
        var parent = previewCamera.transform.parent;

        // Euler x lies in 0 to 360, so a value of 350 becomes a pitch of -10.
        var pitch = euler.x > 90 ? euler.x - 360 : euler.x;
        var yaw = (euler.y + parent.rotation.eulerAngles.y) % 360;

        // Height is measured relative to the parent.
        position.y -= parent.position.y;
        // The position is rotated into camera axes, and the negated components give shift and
        // distance, which AttitudeToTransform reverses.
        var fv = Quaternion.Inverse(rotation) * position;
        var shiftX = -fv.x;
        var shiftY = -fv.y;
        var distance = -fv.z;
        return (pitch, yaw, shiftX, shiftY, distance);
    }

    private (Vector3 position, Quaternion rotation) AttitudeToTransform(float pitch, float yaw, float shiftX,
        float shiftY, float distance)
    {
        var parent = previewCamera.transform.parent;
        // Adding 360 keeps the result non-negative, so a yaw of 10 with a parent yaw of 30 gives
        // 340.
        yaw = (yaw - parent.rotation.eulerAngles.y + 360) % 360;
        var q = Quaternion.Euler(pitch, yaw, 0);
        // The camera is placed back along its own axes, offset by the shift and the distance.
        var position = q * new Vector3(-shiftX, -shiftY, -distance);
        position.y += parent.position.y;
        return (position, q);
    }

    /// <summary>
    /// カメラ位置差分判定に使用する情報を初期化
    /// </summary>
    private IEnumerator InitPrevPositionAndRotation()
    {
        // The code waits one frame before reading the pose.
        yield return null;
        var t = previewCamera.transform;
        _prevPosition = t.position;
        _prevRotation = t.rotation;
    }
}
}
