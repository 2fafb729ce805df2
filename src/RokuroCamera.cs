using UnityEngine;

namespace SELLEREN.VrmCC
{
    /// <summary>
    /// Turntable ("rokuro") camera: keeps an attitude (pitch, yaw, pan shift and distance) and
    /// places its camera from it about the parent, the way PreviewCameraController converts
    /// attitudes and transforms. While enable is set, mouse drags change the attitude: left button
    /// rotates, right button pans, middle button and the wheel zoom.
    /// </summary>
    public class RokuroCamera : MonoBehaviour
    {
        [SerializeField] private float rotateSpeed = 3.0f;
        [SerializeField] private float panSpeed = 0.01f;
        [SerializeField] private float zoomSpeed = 0.5f;
        [SerializeField] private float minDistance = 0.1f;

        /// <summary>
        /// Mouse control is on only while this is set (the preview area is selected).
        /// </summary>
        public bool enable;

        private float _pitch;
        private float _yaw;
        private float _shiftX;
        private float _shiftY;
        private float _distance;

        /// <summary>
        /// The attitude starts from where the camera was placed, so the first drag does not jump.
        /// </summary>
        private void Awake()
        {
            var rotation = transform.rotation;
            var euler = rotation.eulerAngles;
            _pitch = euler.x > 90 ? euler.x - 360 : euler.x;
            _yaw = (euler.y + ParentYaw() + 360) % 360;
            var position = transform.position;
            position.y -= ParentHeight();
            var fv = Quaternion.Inverse(rotation) * position;
            _shiftX = -fv.x;
            _shiftY = -fv.y;
            _distance = -fv.z;
        }

        private void Update()
        {
            if (!enable)
            {
                return;
            }

            var dx = Input.GetAxis("Mouse X");
            var dy = Input.GetAxis("Mouse Y");
            var zoom = Input.GetAxis("Mouse ScrollWheel");
            var changed = false;

            if (Input.GetMouseButton(0))
            {
                _yaw = ((_yaw + dx * rotateSpeed) % 360 + 360) % 360;
                _pitch = Mathf.Clamp(_pitch - dy * rotateSpeed, -89, 89);
                changed = dx != 0 || dy != 0;
            }
            else if (Input.GetMouseButton(1))
            {
                // The pan follows the pointer and is scaled by the distance, so the model moves
                // about as far as the mouse at any zoom.
                var scale = panSpeed * Mathf.Max(Mathf.Abs(_distance), minDistance);
                _shiftX += dx * scale;
                _shiftY += dy * scale;
                changed = dx != 0 || dy != 0;
            }
            else if (Input.GetMouseButton(2))
            {
                zoom += dy * 0.1f;
            }

            if (zoom != 0)
            {
                // Scrolling up or dragging up comes closer; 0.1 (one wheel notch) is 5% at the
                // default speed. The distance never crosses the orbit centre.
                var d = _distance * Mathf.Max(0.1f, 1 - zoom * zoomSpeed);
                _distance = _distance > 0 ? Mathf.Max(minDistance, d) : d;
                changed = true;
            }

            if (changed)
            {
                Place();
            }
        }

        public (float pitch, float yaw, float shiftX, float shiftY, float distance) Attitude()
            => (_pitch, _yaw, _shiftX, _shiftY, _distance);

        public void SetAttitude(float pitch, float yaw, float shiftX, float shiftY, float distance)
        {
            _pitch = pitch;
            _yaw = yaw;
            _shiftX = shiftX;
            _shiftY = shiftY;
            _distance = distance;
            Place();
        }

        /// <summary>
        /// Same as PreviewCameraController.AttitudeToTransform: the yaw is taken relative to the
        /// parent's yaw, the camera sits distance behind the orbit centre in its own axes, moved by
        /// the pan shift, and the centre is at the parent's height.
        /// </summary>
        private void Place()
        {
            var q = Quaternion.Euler(_pitch, (_yaw - ParentYaw() + 360) % 360, 0);
            var position = q * new Vector3(-_shiftX, -_shiftY, -_distance);
            position.y += ParentHeight();
            transform.position = position;
            transform.rotation = q;
        }

        private float ParentYaw()
            => transform.parent != null ? transform.parent.rotation.eulerAngles.y : 0;

        private float ParentHeight()
            => transform.parent != null ? transform.parent.position.y : 0;
    }
}
