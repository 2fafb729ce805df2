using UnityEngine;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// Scrolls the field background: moves the field image by an offset from where it was placed.
    /// </summary>
    public class ScrollField : MonoBehaviour
    {
        [SerializeField] private Image field;

        private Vector3 _origin;

        private void Awake()
            => _origin = field.transform.localPosition;

        public void Scroll(float x, float y)
            => field.transform.localPosition = _origin + new Vector3(x, y, 0);
    }
}
