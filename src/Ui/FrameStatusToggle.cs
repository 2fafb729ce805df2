/*
 * A Toggle whose Enable sets interactability and fades its optional label and check mark to match.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{

public class FrameStatusToggle : Toggle
{
    [SerializeField]
    Text label;

    [SerializeField]
    Image checkMark;

    public void Enable(bool value) {
        interactable = value;

        if(label) {
            Color color = label.color;
            color.a = interactable ? Style.TextEnableAlpha : Style.TextDisableAlpha;
            label.color = color;
        }

        if(checkMark) {
            Color color = checkMark.color;
            // A disabled toggle hides its check mark completely, whatever its isOn state.
            color.a = interactable ? 1.0f : 0.0f;
            checkMark.color = color;
        }
    }
}

}
