using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// Sits beside a Slider and reports when the pointer is released on it, so a drag is taken
    /// as one change.
    /// </summary>
    public class SliderPointerUpHelper : MonoBehaviour, IPointerUpHandler
    {
        public UnityEvent onEnabled = new UnityEvent();
        public UnityEvent onSliderPointerUp = new UnityEvent();

        private void OnEnable()
            => onEnabled.Invoke();

        public void OnPointerUp(PointerEventData eventData)
            => onSliderPointerUp.Invoke();
    }
}
