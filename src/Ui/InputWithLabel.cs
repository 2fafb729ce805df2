/*
 * Exposes a label's text and an input field's text, interactable flag and read-only flag as plain
 * properties, so callers need not reach the child components.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
public class InputWithLabel : MonoBehaviour
{
    [SerializeField]
    Text label;

    [SerializeField]
    InputField inputField;

    public string Label {
        get { return label.text; }
        set { label.text = value; }
    }

    public bool Interactable {
        get { return inputField.interactable; }
        set { inputField.interactable = value; }
    }

    /// <summary>
    /// ReadOnly blocks edits but leaves the field selectable, unlike Interactable.
    /// </summary>
    public bool ReadOnly {
        get { return inputField.readOnly; }
        set { inputField.readOnly = value; }
    }

    public string Value {
        get { return inputField.text; }
        set { inputField.text = value; }
    }
}

}
