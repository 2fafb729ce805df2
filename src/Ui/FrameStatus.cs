/*
 * Shows a frame's index with an in-use toggle and a start-frame toggle, and checks user clicks
 * before passing them on. A rejected click is undone without notification and reported through
 * OnCheckWarning, while an accepted one raises OnSelectedChanged or onStartChanged. CurrentMotion
 * must be set first, because the check reads that motion's preset and in-use count.
 */
using SELLEREN.VrmCC.Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{

public class FrameStatus : DataManagerHolder
{
    [SerializeField]
    Text frameIndex;

    [SerializeField]
    FrameStatusToggle frameSelectedToggle;

    [SerializeField]
    FrameStatusToggle frameStartToggle;

    public UnityEvent onStartChanged;

    public Timeline.FrameCheckWarningEvent OnCheckWarning = new Timeline.FrameCheckWarningEvent();

    public SelectedChangedEvent OnSelectedChanged = new SelectedChangedEvent();

    public class SelectedChangedEvent : UnityEvent<bool>{}

    public string CurrentMotion {get; set;}

    void Start() {
        frameSelectedToggle.onValueChanged.AddListener(SelectedToggleChanged);
        frameStartToggle.onValueChanged.AddListener(StartToggleChanged);
    }

    void SelectedToggleChanged(bool isOn) {
        var preset = dataManager.Preset(CurrentMotion);
        // The cap depends on the preset's frame type: statusMax for "status" and attackMax for any
        // other type.
        int framesMax = preset.frame.type == "status" ?
            preset.frame.statusMax :
            preset.frame.attackMax;

        var numInUse = dataManager.NumFrameInUse(CurrentMotion);

        // Warning 0 keeps at least one frame in use, and warning 1 stops frames past the cap; with
        // framesMax 4 and 4 frames in use, checking a fifth frame is undone.
        if(!isOn && numInUse <= 1) {
            // 最後の一枚は外せない
            frameSelectedToggle.SetIsOnWithoutNotify(true);
            OnCheckWarning.Invoke(0);
        } else if(isOn && numInUse >= framesMax) {
            // もうこれ以上登録できない
            frameSelectedToggle.SetIsOnWithoutNotify(false);
            OnCheckWarning.Invoke(1);
        } else {
            OnSelectedChanged.Invoke(isOn);
        }
    }

    /// <summary>
    /// The start toggle can only be turned on, and turning it off is undone silently with no
    /// warning.
    /// </summary>
    void StartToggleChanged(bool isOn) {
        // 先頭フレームは外せない
        if(!isOn) {
            frameStartToggle.SetIsOnWithoutNotify(true);
        } else {
            onStartChanged.Invoke();
        }
    }

    public void Enable(bool value) {
        frameSelectedToggle.Enable(value);
        // The start toggle can be used only while this frame is in use.
        frameStartToggle.Enable(value && frameSelectedToggle.isOn);
    }

    public void UpdateStatus(int currentFrame, bool frameInUse, bool startFrame) {
        frameIndex.text = currentFrame.ToString();
        frameSelectedToggle.SetIsOnWithoutNotify(frameInUse);
        frameStartToggle.SetIsOnWithoutNotify(startFrame);
        frameStartToggle.Enable(frameInUse);
    }

    public void UpdateFrameIndex(int currentFrame) {
        frameIndex.text = currentFrame.ToString();
    }
}

}
