/*
 * Wraps a Toggle on the same object, shows onIcon or offIcon to match its state, and raises a
 * parameterless onValueChanged after user clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SELLEREN.VrmCC.Ui
{

public class IconToggle : MonoBehaviour
{
    [SerializeField]
    Text onIcon;

    [SerializeField]
    Text offIcon;

    public UnityEvent onValueChanged;

    Toggle _toggle;

    bool _on;

    public bool Interactable {
        get { return _toggle.interactable; }
        set { _toggle.interactable = value; }
    }

    public bool On {
        get { return _on; }
        set {
            _on = value;
            onIcon.gameObject.SetActive(value);
            offIcon.gameObject.SetActive(!value);
            // Setting On from code updates the Toggle without notification, so only user clicks
            // fire onValueChanged.
            _toggle.SetIsOnWithoutNotify(value);
        }
    }

    void Start() {
        // Interactable and On depend on _toggle, which is assigned only when Start runs.
        _toggle = GetComponent<Toggle>();

        _toggle.onValueChanged.AddListener((isOn) => {
            On = isOn;
            onValueChanged.Invoke();
        });
    }
}

}
