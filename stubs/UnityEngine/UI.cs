// Stand-in for UnityEngine.UI: graphics (Image, Text), selectables (Button, Toggle, Slider, Dropdown,
// InputField) with Unity's value and notification rules, and AspectRatioFitter. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = string.Empty;

        // Like Unity, null is stored as the empty string.
        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }
    }

    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        private bool m_Interactable = true;

        // Turning it off drops the selection if this object holds it.
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        /// <summary>
        /// Returns only the field, unlike Unity, where IsInteractable also needs every enclosing
        /// CanvasGroup to allow interaction; no CanvasGroup is consulted here.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        // A left press selects the object (Unity's default navigation); the other handlers only
        // drive Unity's colour transitions, which are not drawn here.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }

    /// <summary>
    /// Unlike Unity's Button, this stub has no submit handler, so only a pointer click can invoke
    /// onClick.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A left click invokes onClick while the button is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        /// <summary>
        /// No ToggleGroup is consulted here, unlike Unity, where turning a grouped toggle on can
        /// switch the other toggles in its group off.
        /// </summary>
        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        // A left click flips isOn (notifying) while the toggle is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    /// <summary>
    /// Unlike Unity's Slider, there are no drag handlers and no wholeNumbers rounding here, so the
    /// value changes only through these setters and OnEnable.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_MinValue = 0f;
        private float m_MaxValue = 1f;
        private float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        // Changing the range re-clamps the value, and notifies if that changes it.
        public float minValue
        {
            get => m_MinValue;
            set
            {
                if (m_MinValue != value)
                {
                    m_MinValue = value;
                    Set(m_Value, true);
                }
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                if (m_MaxValue != value)
                {
                    m_MaxValue = value;
                    Set(m_Value, true);
                }
            }
        }

        public virtual float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
        }

        private float ClampValue(float input)
        {
            // Mathf.Clamp's order of tests (no exception when min > max).
            float v = input < m_MinValue ? m_MinValue : input > m_MaxValue ? m_MaxValue : input;
            return v;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                onValueChanged.Invoke(newValue);
            }
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private Text m_CaptionText;
        private int m_Value;
        private List<OptionData> m_Options = new List<OptionData>();

        public Text captionText
        {
            get => m_CaptionText;
            set
            {
                m_CaptionText = value;
                RefreshShownValue();
            }
        }

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        // As in Unity (playing): the same value or an empty option list is ignored; else clamped.
        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = Math.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Value);
            }
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            var data = m_Options.Count > 0 ? m_Options[Math.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (m_CaptionText != null)
            {
                m_CaptionText.text = data != null && data.text != null ? data.text : "";
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (var s in options)
            {
                m_Options.Add(new OptionData(s));
            }
            RefreshShownValue();
        }

        // The option list popup is not simulated; the host picks an option by setting value.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string m_Text = string.Empty;

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public bool readOnly { get; set; }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>
        /// Nothing in this stub invokes onEndEdit, unlike Unity, where it fires when editing ends.
        /// </summary>
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        /// <summary>
        /// Only null and NUL characters are handled here, unlike Unity's InputField, which also
        /// strips newlines and tabs in single-line mode and applies its character limit and
        /// validator.
        /// </summary>
        protected virtual void SetText(string input, bool sendCallback)
        {
            if (m_Text == input)
            {
                return;
            }
            m_Text = (input ?? string.Empty).Replace("\0", string.Empty);
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Text);
            }
        }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        private AspectMode m_AspectMode = AspectMode.None;
        private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get => m_AspectMode;
            set
            {
                if (m_AspectMode != value)
                {
                    m_AspectMode = value;
                    UpdateRect();
                }
            }
        }

        public float aspectRatio
        {
            get => m_AspectRatio;
            set
            {
                if (m_AspectRatio != value)
                {
                    m_AspectRatio = value;
                    UpdateRect();
                }
            }
        }

        /// <summary>
        /// The rect is fitted only here and when the mode or ratio changes, unlike Unity, which
        /// also refits when this RectTransform's dimensions change.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateRect();
        }

        // Resizes the RectTransform to the ratio; sizeDelta moves by the size difference, which is
        // right whatever the anchors (Unity also re-anchors for the parent modes; not done here).
        private void UpdateRect()
        {
            var rt = transform as RectTransform;
            if (!IsActive() || rt == null || m_AspectRatio <= 0f)
            {
                return;
            }
            float w = rt.rect.width;
            float h = rt.rect.height;
            var parent = rt.parent as RectTransform;
            float pw = parent != null ? parent.rect.width : w;
            float ph = parent != null ? parent.rect.height : h;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    h = w / m_AspectRatio;
                    break;
                case AspectMode.HeightControlsWidth:
                    w = h * m_AspectRatio;
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    if ((ph * m_AspectRatio < pw) ^ (m_AspectMode == AspectMode.FitInParent))
                    {
                        w = pw;
                        h = pw / m_AspectRatio;
                    }
                    else
                    {
                        w = ph * m_AspectRatio;
                        h = ph;
                    }
                    break;
                default:
                    return;
            }
            var d = rt.sizeDelta;
            rt.sizeDelta = new Vector2(d.x + w - rt.rect.width, d.y + h - rt.rect.height);
        }
    }
}
